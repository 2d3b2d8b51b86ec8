using UnityEngine;

namespace Pelderia.Shared.Ui
{
    /// <summary>
    /// The colours, lettering and flat textures the windows are drawn with, with colours put right for the
    /// colour space the renderer draws in.
    /// </summary>
    public static class PanelText
    {
        /// <summary>
        /// The warm yellow window names are written in.
        /// </summary>
        public static readonly Color WindowName = new Color(1f, 0.718f, 0.357f); // #FFB75B

        /// <summary>
        /// Full yellow, for headings.
        /// </summary>
        public static readonly Color Heading = new Color(1f, 0.808f, 0f);

        /// <summary>
        /// White, for body text.
        /// </summary>
        public static readonly Color Reading = new Color(1f, 1f, 1f);

        /// <summary>
        /// A light warm grey, for text that should sit back behind the reading text.
        /// </summary>
        public static readonly Color Quiet = new Color(0.78f, 0.76f, 0.72f);

        /// <summary>
        /// A colour as it should be handed to the GUI: converted to gamma when the renderer draws in linear space,
        /// unchanged otherwise.
        /// </summary>
        public static Color Ui(Color colour)
        {
            // Color.gamma raises middle values: 0.5 comes out at about 0.74. Black, white and
            // alpha are unchanged.
            return QualitySettings.activeColorSpace == ColorSpace.Linear ? colour.gamma : colour;
        }

        /// <summary>Lettering with a dark outline around it.</summary>
        public static void Label(Rect where, string text, GUIStyle style)
        {
            if (string.IsNullOrEmpty(text) || style == null)
            {
                return;
            }

            // The outline grows with the lettering: 1 pixel up to size 16, 2 at 32.
            float offset = Mathf.Max(1f, style.fontSize / 16f);
            // The style belongs to the caller, so its colour is changed only for the four outline
            // passes and put back before the text itself is drawn on top.
            Color was = style.normal.textColor;
            // The outline fades with the text, at nine tenths of its alpha.
            style.normal.textColor = Ui(new Color(0f, 0f, 0f, was.a * 0.9f));
            GUI.Label(new Rect(where.x - offset, where.y, where.width, where.height), text, style);
            GUI.Label(new Rect(where.x + offset, where.y, where.width, where.height), text, style);
            GUI.Label(new Rect(where.x, where.y - offset, where.width, where.height), text, style);
            GUI.Label(new Rect(where.x, where.y + offset, where.width, where.height), text, style);
            style.normal.textColor = was;
            GUI.Label(where, text, style);
        }

        /// <summary>
        /// A label style at the size and colour given, without rich text or wrapping, without a background.
        /// </summary>
        /// <param name="font">The game's own font, or null for IMGUI's own one.</param>
        public static GUIStyle Styled(Font font, int size, Color colour)
        {
            GUIStyle look = new GUIStyle(GUI.skin.label)
            {
                fontSize = size,
                richText = false,
                wordWrap = false,
                alignment = TextAnchor.UpperLeft,
            };
            look.normal.textColor = colour;
            look.normal.background = null;
            // With no font the skin's own font stays.
            if (font != null)
            {
                look.font = font;
            }

            return look;
        }

        /// <summary>A flat texture of one colour, for painting the window's panels out of it.</summary>
        public static Texture2D Solid(Color colour)
        {
            Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            texture.SetPixel(0, 0, colour);
            texture.Apply();
            // A new texture on each call, not unloaded with scenes; the caller keeps and destroys
            // it.
            texture.hideFlags = HideFlags.HideAndDontSave;
            return texture;
        }
    }
}
