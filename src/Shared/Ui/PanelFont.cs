using UnityEngine;

namespace Pelderia.Shared.Ui
{
    /// <summary>
    /// The game's own fonts, found among those Unity has loaded and kept for every window that asks.
    ///
    /// IMGUI's own stock font reads as out of place in Valheim, so the windows use these instead - a serif
    /// for text, and a heavier one for headings and the banner.
    /// </summary>
    public static class PanelFont
    {
        /// <summary>How often a missing font is looked for again, while it stays missing.</summary>
        private const float RetrySeconds = 2f;

        /// <summary>
        /// Serif, for text: an upright Averia, the bold one when there is one, otherwise a font named
        /// after Valheim.
        /// </summary>
        private static Font _body;

        /// <summary>
        /// Heavier, for headings and the banner: an upright Norse, the bold one when there is one.
        /// Null when it is not found, and <see cref="Title"/> falls back to the body font.
        /// </summary>
        private static Font _title;

        /// <summary>Set once a body font has been found.</summary>
        private static bool _found;

        /// <summary>When the next look is allowed, in unscaled seconds.</summary>
        private static float _nextLook;

        /// <summary>
        /// Serif for the body, or null while none has been found: IMGUI's own
        /// font is used then, which changes what the labels look like but never makes
        /// them draw nothing.
        /// </summary>
        public static Font Body
        {
            get
            {
                // Cheap once a body font is found; until then it looks again at most every
                // RetrySeconds.
                Look();
                return _body;
            }
        }

        /// <summary>
        /// The heavier font for headings and the banner, or the body font where the game does not hold it.
        /// </summary>
        public static Font Title
        {
            get
            {
                Look();
                // The title font is only looked for along with the body, so one missing when the
                // body is found stays missing until Forget.
                return _title ?? _body;
            }
        }

        /// <summary>
        /// Drops what was found, so the next use looks again.
        /// </summary>
        public static void Forget()
        {
            _body = null;
            _title = null;
            _found = false;
            // Zero lets the next use look at once, without waiting out the retry.
            _nextLook = 0f;
        }

        /// <summary>
        /// Every font Unity has loaded right now that has a name, for naming what is there to pick from.
        /// </summary>
        public static Font[] Available()
        {
            // This includes fonts that are loaded but used by nothing in the scene.
            Font[] found = Resources.FindObjectsOfTypeAll<Font>();
            System.Collections.Generic.List<Font> shown = new System.Collections.Generic.List<Font>(found.Length);
            for (int i = 0; i < found.Length; i++)
            {
                if (found[i] == null || string.IsNullOrEmpty(found[i].name))
                {
                    continue;
                }

                shown.Add(found[i]);
            }

            return shown.ToArray();
        }

        /// <summary>
        /// Looks for the fonts, at most once every <see cref="RetrySeconds"/>,
        /// until a body font has been found.
        /// </summary>
        private static void Look()
        {
            if (_found)
            {
                return;
            }

            // Unscaled time, so the wait also runs out while the game's time is stopped.
            if (Time.unscaledTime < _nextLook)
            {
                return;
            }

            // Set before the search, so one that throws also waits before the next try.
            _nextLook = Time.unscaledTime + RetrySeconds;

            try
            {
                Font[] found = Available();
                // Preference runs bold Averia, any upright Averia, then anything named Valheim.
                _body = Find(found, "Averia", "Bold") ?? Find(found, "Averia", "") ?? Find(found, "Valheim", "");
                _title = Find(found, "Norse", "Bold") ?? Find(found, "Norse", "");
                _found = _body != null;
            }
            catch (System.Exception ex)
            {
                Pelderia.Shared.Panel.PanelLog.Warning("Could not look for the game's fonts: " + ex.Message);
            }
        }

        /// <summary>
        /// First upright font whose name holds the family and, when one is given, the cut.
        /// </summary>
        private static Font Find(Font[] fonts, string family, string cut)
        {
            for (int i = 0; i < fonts.Length; i++)
            {
                string name = fonts[i].name ?? "";
                if (name.IndexOf(family, System.StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                if (name.IndexOf("Italic", System.StringComparison.OrdinalIgnoreCase) >= 0
                    || name.IndexOf("Oblique", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    continue;
                }

                // An empty cut accepts any upright font of the family; the first in the list wins.
                if (cut.Length > 0 && name.IndexOf(cut, System.StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                return fonts[i];
            }

            return null;
        }
    }
}
