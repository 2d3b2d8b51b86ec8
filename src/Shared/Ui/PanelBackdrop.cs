using System.Collections.Generic;
using System.Text;
using Pelderia.Shared.Panel;
using UnityEngine;
using UnityEngine.UI;

namespace Pelderia.Shared.Ui
{
    /// <summary>
    /// The background of the windows that belong on the inventory: the dark wood panel Valheim's own menus are made of.
    ///
    /// The picture is borrowed from an image on the game's inventory. It is copied into a texture of its own, its
    /// colour is taken down, and it is drawn with its border kept whole. When nothing can be borrowed, a flat dark
    /// panel is drawn instead.
    /// </summary>
    public static class PanelBackdrop
    {
        /// <summary>On, the game's painted frame; off (or nothing to copy), the dark flat one.</summary>
        public static System.Func<bool> UseGameBackground = () => true;

        /// <summary>How much colour the frame keeps, 0 to 1.</summary>
        public static System.Func<float> Saturation = () => 0.25f;

        /// <summary>How much black is laid across the frame, 0 to 1.</summary>
        public static System.Func<float> Darkness = () => 0.63f;

        /// <summary>Which sprite to copy, by its name, ignoring capital letters. Empty picks the one that scores best.</summary>
        public static System.Func<string> WantedSprite = () => "";

        /// <summary>Appended to the line logged once a sprite has been chosen.</summary>
        public static string AlternativesHint = "";

        /// <summary>Appended to the warning that fires when no sprite answers to the wanted name.</summary>
        public static string SpriteListHint = "";

        /// <summary>Where information lines go.</summary>
        public static System.Action<string> LogInfo = PanelLog.Info;

        /// <summary>Where warnings go.</summary>
        public static System.Action<string> LogWarning = PanelLog.Warning;

        /// <summary>
        /// Made on first use and kept for the rest of the session; HideAndDontSave keeps a scene
        /// change from unloading it.
        /// </summary>
        private static Texture2D _plain;

        /// <summary>One dark pixel. Used until the game's frame is found, and whenever it is not drawn.</summary>
        private static Texture2D Plain
        {
            get
            {
                // Unity's equality also counts a destroyed texture as null, so one that has been
                // destroyed is made again here.
                if (_plain != null)
                {
                    return _plain;
                }

                _plain = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                // Nearly black, and slightly see-through at 0.92 alpha so what lies behind shows
                // faintly.
                _plain.SetPixel(0, 0, new Color(0.04f, 0.04f, 0.05f, 0.92f));
                // Apply uploads the pixel that was set; without it the texture would not show the
                // colour.
                _plain.Apply();
                _plain.hideFlags = HideFlags.HideAndDontSave;
                return _plain;
            }
        }

        /// <summary>The texture drawn: the copy with its colour taken down, or the sprite's own texture.</summary>
        private static Texture _backdrop;

        /// <summary>The sprite the frame was copied from, kept so it can be copied again at another saturation.</summary>
        private static Sprite _sprite;

        /// <summary>The frame with its colour taken down, when <see cref="Saturation"/> is below one.</summary>
        private static Texture2D _owned;

        /// <summary>Where the frame sits in its texture, from 0 to 1. Given to GUI.DrawTextureWithTexCoords.</summary>
        private static Rect _backdropCoords;

        /// <summary>Set once the search has run, so it runs only once.</summary>
        private static bool _backdropSearched;

        /// <summary>The sprite's own border, in its pixels: left, bottom, right, top.</summary>
        private static Vector4 _backdropBorder;

        /// <summary>The frame, inside the texture, in pixels: the whole copy, or the sprite's rectangle in its own texture.</summary>
        private static Rect _backdropRect;

        /// <summary>The tint of the image the sprite was found on, which the frame is drawn with.</summary>
        private static Color _backdropTint = Color.white;

        /// <summary>The saturation the current <see cref="_owned"/> was made at, or a value that cannot be asked for, so
        /// the first call rebuilds it at the share that has been asked for.</summary>
        private static float _saturatedFor = -1f;

        /// <summary>Picks the game's image up once the inventory exists, and keeps the texture being drawn at the
        /// saturation asked for.</summary>
        public static void Prepare()
        {
            // Off, nothing is searched or copied. Draw checks the same switch itself, so a frame
            // already prepared is simply not drawn.
            if (!UseGameBackground())
            {
                return;
            }

            // Returns at once after its first full search; before the inventory exists it tries
            // again on every call.
            FindBackdrop();
            if (_sprite == null)
            {
                return;
            }

            // The clamped value is compared, so an asked-for 1.4 matches a copy made at 1 and
            // nothing is rebuilt each frame. Only a real change pays for another copy through the
            // GPU.
            if (Mathf.Approximately(_saturatedFor, Mathf.Clamp01(Saturation())))
            {
                return;
            }

            ApplySaturation();
        }

        /// <summary>Puts the background down: the game's frame when there is one to give, otherwise a flat
        /// panel of this mod's own.</summary>
        public static void Draw(Rect panel)
        {
            // The switch is read on every draw, so turning it off takes effect at once even with a
            // frame loaded.
            if (!UseGameBackground())
            {
                GUI.DrawTexture(panel, Plain, ScaleMode.StretchToFill);
                return;
            }

            if (_backdrop == null)
            {
                GUI.DrawTexture(panel, Plain, ScaleMode.StretchToFill);
                return;
            }

            // GUI.color applies to everything drawn after this; it is put back at the end so later
            // controls are not tinted or blackened.
            Color was = GUI.color;

            // The frame in its own tint, then drawn again in black over itself at the darkness asked for.
            GUI.color = _backdropTint;
            DrawSliced(panel);

            // Black at alpha a over the frame leaves (1 - a) of its brightness: the default 0.63
            // keeps 37%. At 0 the second pass is skipped.
            float paint = Mathf.Clamp01(Darkness());
            if (paint > 0f)
            {
                GUI.color = new Color(0f, 0f, 0f, paint);
                DrawSliced(panel);
            }

            GUI.color = was;
        }

        /// <summary>A hint with a space before it, or nothing when there is no hint.</summary>
        private static string Suffix(string hint)
        {
            return string.IsNullOrEmpty(hint) ? "" : " " + hint;
        }

        /// <summary>
        /// Rounds a rectangle's edges to whole pixels.
        /// </summary>
        public static Rect Snap(Rect rect)
        {
            float x = Mathf.Round(rect.x);
            float y = Mathf.Round(rect.y);
            // Both edges are rounded rather than the width, so two rectangles sharing an edge
            // round it to the same pixel and no gap or overlap opens between patches. Example: x
            // 10.4 and width 20.3 give x 10 and width 21, the right edge at 31.
            return new Rect(x, y, Mathf.Round(rect.xMax) - x, Mathf.Round(rect.yMax) - y);
        }

        /// <summary>
        /// Draws the panel with its frame's border kept whole - the wood at the ends the same thickness wherever the
        /// window is, instead of being stretched or squashed with the window - and the middle of the frame
        /// stretched to fill what is left. A panel too small for two borders falls back to the
        /// whole image, because at that size there is nothing left of it to keep.
        /// </summary>
        private static void DrawSliced(Rect panel)
        {
            Vector4 b = _backdropBorder;

            // The border grows with the screen, measured against one 1080 pixels tall, up to two and a half times.
            float scale = Mathf.Clamp(Screen.height / 1080f, 1f, 2.5f);
            panel = Snap(panel);
            // Example: at 1440 pixels tall the scale is 1.33 and a 12-pixel border is drawn 16
            // wide. Below 1080 it stays 1, so the border is never drawn thinner than the sprite's
            // own; from 2700 up it is 2.5.
            float left = Mathf.Round(b.x * scale);
            float bottom = Mathf.Round(b.y * scale);
            float right = Mathf.Round(b.z * scale);
            float top = Mathf.Round(b.w * scale);
            // A border missing on either axis, or borders that take up the whole panel or more,
            // leave no middle to stretch, so the whole frame is stretched instead.
            if (left + right <= 0f || bottom + top <= 0f || left + right >= panel.width || bottom + top >= panel.height)
            {
                GUI.DrawTextureWithTexCoords(Snap(panel), _backdrop, _backdropCoords);
                return;
            }

            // Nine patches, each drawn from its own part of the frame; the frame's rows are counted up from its
            // bottom edge, the screen's down from its top.
            Rect r = _backdropRect;
            // Sizes on the screen use the scaled border, sizes in the frame the sprite's own.
            // Example: a 64 by 64 frame with 16 all round has a 32 by 32 middle, and its top row
            // is taken from 48 to 64 up.
            float bl = b.x, bb = b.y, br = b.z, bt = b.w;
            float cw = panel.width - left - right;
            float ch = panel.height - top - bottom;
            // When the sprite's borders are larger than its rectangle the middle comes out zero or
            // less, and Patch draws nothing for it.
            float iw = r.width - bl - br;
            float ih = r.height - bt - bb;

            float x0 = panel.x, x1 = panel.x + left, x2 = panel.xMax - right;
            float y0 = panel.y, y1 = panel.y + top, y2 = panel.yMax - bottom;

            // Top row.
            Patch(new Rect(x0, y0, left, top), 0f, ih + bb, bl, bt);
            Patch(new Rect(x1, y0, cw, top), bl, ih + bb, iw, bt);
            Patch(new Rect(x2, y0, right, top), bl + iw, ih + bb, br, bt);

            // Middle.
            Patch(new Rect(x0, y1, left, ch), 0f, bb, bl, ih);
            Patch(new Rect(x1, y1, cw, ch), bl, bb, iw, ih);
            Patch(new Rect(x2, y1, right, ch), bl + iw, bb, br, ih);

            // Bottom row.
            Patch(new Rect(x0, y2, left, bottom), 0f, 0f, bl, bb);
            Patch(new Rect(x1, y2, cw, bottom), bl, 0f, iw, bb);
            Patch(new Rect(x2, y2, right, bottom), bl + iw, 0f, br, bb);
        }

        /// <summary>One patch: a rectangle of the frame, in pixels up from its lower left corner, drawn into <paramref name="dest"/>.</summary>
        private static void Patch(Rect dest, float sx, float sy, float sw, float sh)
        {
            // A patch empty or negative either on the screen or in the frame is skipped.
            if (dest.width <= 0f || dest.height <= 0f || sw <= 0f || sh <= 0f)
            {
                return;
            }

            // Half a pixel in from each edge of what is taken, so a patch cannot pull a pixel of its neighbour in.
            float inset = Mathf.Min(0.5f, sw * 0.25f);
            // The inset is held to a quarter of the piece, so a 1-pixel piece loses 0.25 off each
            // side and keeps its middle half. Without it, bilinear filtering blends in the pixel
            // just outside, which in a shared texture can belong to another sprite.
            float inseth = Mathf.Min(0.5f, sh * 0.25f);
            float tw = _backdrop.width;
            float th = _backdrop.height;

            // The frame's offset inside its texture: the sprite's place in the texture it shares,
            // or zero for the cut copy. Texture coordinates run from 0 to 1, bottom up, as the
            // frame's rows do.
            float u = (_backdropRect.x + sx + inset) / tw;
            float v = (_backdropRect.y + sy + inseth) / th;
            float uw = (sw - inset * 2f) / tw;
            float vh = (sh - inseth * 2f) / th;

            GUI.DrawTextureWithTexCoords(Snap(dest), _backdrop, new Rect(u, v, uw, vh));
        }

        /// <summary>
        /// Searches the inventory's images for the game's frame, once: the one named by <see cref="WantedSprite"/>,
        /// or else the one that scores best. The sprite found is copied at the saturation asked for, and what was
        /// taken is logged.
        /// </summary>
        private static void FindBackdrop()
        {
            if (_backdropSearched)
            {
                return;
            }

            // Nothing to look in until the inventory exists.
            InventoryGui gui = InventoryGui.instance;
            // Before the inventory exists the search is not marked as done, so it runs again on
            // the next call.
            if (gui == null)
            {
                return;
            }

            // Marked before the search, so a search that finds nothing or throws is not repeated,
            // and its warning is logged once.
            _backdropSearched = true;

            try
            {
                List<Image> candidates = Candidates();

                // A wanted name picks that sprite alone; otherwise the best score wins.
                Image best = null;
                // Any score, however low, beats this, so without a wanted name nothing is chosen
                // only when there are no candidates.
                int bestScore = int.MinValue;
                // A null from the setting counts as no name.
                string wanted = (WantedSprite() ?? "").Trim();

                for (int i = 0; i < candidates.Count; i++)
                {
                    Sprite sprite = candidates[i].sprite;
                    // A wanted name replaces scoring: the first image carrying it, in the order
                    // Candidates gives, is taken, and no match leaves nothing chosen.
                    if (wanted.Length > 0)
                    {
                        if (string.Equals(sprite.name, wanted, System.StringComparison.OrdinalIgnoreCase))
                        {
                            best = candidates[i];
                            break;
                        }

                        continue;
                    }

                    int score = Score(sprite);
                    if (score > bestScore)
                    {
                        bestScore = score;
                        best = candidates[i];
                    }
                }

                if (best == null)
                {
                    PanelBackdrop.LogWarning(wanted.Length > 0
                        ? "No game sprite named '" + wanted + "'." + Suffix(SpriteListHint)
                        : "Found no usable panel sprite; using a plain one.");
                    return;
                }

                Sprite chosen = best.sprite;
                Rect rect = chosen.textureRect;
                _sprite = chosen;
                // The image's own colour, kept so the frame is drawn as the game tints it.
                _backdropTint = best.color;

                // Kept in the sprite's pixels; DrawSliced scales it to the screen.
                _backdropBorder = chosen.border;
                // This also records the saturation, so the next Prepare does not copy again.
                ApplySaturation();
                PanelBackdrop.LogInfo("Panel backdrop: using the game's '" + chosen.name + "' (" + (int)rect.width + "x" + (int)rect.height + ") from " + PathOf(best.transform) + ", tinted " + best.color + ", border " + chosen.border + ", drawn in " + QualitySettings.activeColorSpace + " colour." + Suffix(AlternativesHint));
            }
            catch (System.Exception ex)
            {
                PanelBackdrop.LogWarning("Could not borrow the game's panel image (" + ex.Message + "); using a plain one.");
            }
        }

        /// <summary>
        /// Puts <see cref="_backdrop"/> at the saturation <see cref="Saturation"/> asks for: the sprite's own texture at 1,
        /// a copy with its colour taken down below that. The copy is always made afresh from the sprite, so the
        /// full colour can come back.
        /// </summary>
        private static void ApplySaturation()
        {
            float s = Mathf.Clamp01(Saturation());
            _saturatedFor = s;

            // The previous copy is given up before a new one is made; it is never drawn again,
            // because _backdrop is set anew below.
            if (_owned != null)
            {
                Object.Destroy(_owned);
                _owned = null;
            }

            if (_sprite == null)
            {
                return;
            }

            // At 1 the sprite's own texture is drawn as it is.
            if (s < 0.999f)
            {
                // From 0.999 up the sprite's own texture is drawn, and a failed copy leads there
                // too: the frame then shows at full colour.
                _owned = Grab(_sprite);
                if (_owned != null)
                {
                    Desaturate(_owned, s);
                }
            }

            if (_owned != null)
            {
                _backdrop = _owned;
                // The copy is cut to the sprite, so the frame is all of it.
                _backdropRect = new Rect(0f, 0f, _owned.width, _owned.height);
            }
            else
            {
                _backdrop = _sprite.texture;
                _backdropRect = _sprite.textureRect;
            }

            // Example: a 64 by 64 sprite at (128, 256) in a 512 by 512 texture gives (0.25, 0.5,
            // 0.125, 0.125); the copy always gives (0, 0, 1, 1).
            _backdropCoords = new Rect(_backdropRect.x / _backdrop.width, _backdropRect.y / _backdrop.height, _backdropRect.width / _backdrop.width, _backdropRect.height / _backdrop.height);
        }

        /// <summary>Moves every pixel a share of the way back from its grey: 0 is a grey of the same lightness, 1 leaves the colour it had. Alpha untouched.</summary>
        private static void Desaturate(Texture2D texture, float keep)
        {
            Color32[] pixels = texture.GetPixels32();
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 p = pixels[i];
                // The weights add to 256, so the shift divides by it and white stays 255: about
                // 0.30 red, 0.59 green and 0.11 blue.
                int luma = (p.r * 77 + p.g * 150 + p.b * 29) >> 8;
                pixels[i] = new Color32(Mix(luma, p.r, keep), Mix(luma, p.g, keep), Mix(luma, p.b, keep), p.a);
            }

            texture.SetPixels32(pixels);
            texture.Apply();
        }

        /// <summary>One channel, a share of the way from its own grey back to it: 0 lands on the grey, 1 returns the channel untouched.</summary>
        private static byte Mix(int grey, byte channel, float keep)
        {
            // Example: grey 100, channel 200, keep 0.25 gives 125. With keep between 0 and 1 the
            // result lies between the grey and the channel.
            return (byte)Mathf.Clamp(Mathf.RoundToInt(grey + (channel - grey) * keep), 0, 255);
        }

        /// <summary>Reads the sprite out of its texture as a readable <see cref="Texture2D" /> of its own, through a
        /// render texture, cut to the sprite's own rectangle. Null when that fails.</summary>
        private static Texture2D Grab(Sprite sprite)
        {
            RenderTexture temp = null;
            RenderTexture was = RenderTexture.active;

            try
            {
                Texture source = sprite.texture;
                Rect rect = sprite.textureRect;

                // The rectangle is held inside the texture and to at least one pixel each way, so
                // the read never leaves the render texture.
                int x = Mathf.Clamp(Mathf.FloorToInt(rect.x), 0, source.width - 1);
                int y = Mathf.Clamp(Mathf.FloorToInt(rect.y), 0, source.height - 1);
                int width = Mathf.Clamp(Mathf.FloorToInt(rect.width), 1, source.width - x);
                int height = Mathf.Clamp(Mathf.FloorToInt(rect.height), 1, source.height - y);

                // The texture is drawn into a render texture and read back from there, so the
                // sprite's own texture need not be readable from the CPU.
                temp = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
                Graphics.Blit(source, temp);
                // ReadPixels reads from the active render texture; the one that was active before
                // is put back in finally, even after a failure.
                RenderTexture.active = temp;

                Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false, false);
                result.ReadPixels(new Rect(x, y, width, height), 0, 0);
                result.Apply();

                // Clamp keeps the edges from blending with the opposite side when filtered.
                result.wrapMode = TextureWrapMode.Clamp;
                result.filterMode = FilterMode.Bilinear;
                // Not unloaded with scenes, so whoever holds it destroys it: ApplySaturation and
                // Average both do.
                result.hideFlags = HideFlags.HideAndDontSave;
                return result;
            }
            catch (System.Exception ex)
            {
                PanelBackdrop.LogWarning("Could not copy the panel sprite (" + ex.Message + "); using it as it is.");
                return null;
            }
            finally
            {
                RenderTexture.active = was;
                if (temp != null)
                {
                    RenderTexture.ReleaseTemporary(temp);
                }
            }
        }

        /// <summary>
        /// How likely a sprite on the inventory looks to be its panel: named as one, framed as one - Unity's
        /// nine-slice border - and big enough; masks, separators, buttons and checkboxes count against it.
        /// </summary>
        private static int Score(Sprite sprite)
        {
            // Lowercased once, so every test below ignores capitals; a sprite without a name
            // scores as unnamed.
            string n = sprite.name != null ? sprite.name.ToLowerInvariant() : "";

            int score = 0;
            if (n.IndexOf("woodpanel", System.StringComparison.Ordinal) >= 0)
            {
                // Worked score: a "woodpanel" with a border at 128 by 128 gives 100000 + 20000 +
                // 819 = 120819. The positive terms together reach at most 158000.
                score += 100000;
            }
            else if (n.IndexOf("panel", System.StringComparison.Ordinal) >= 0)
            {
                score += 50000;
            }

            // A mask is never the frame.
            if (n.IndexOf("mask", System.StringComparison.Ordinal) >= 0)
            {
                // Outweighs every possible gain together, so a mask is never chosen by score.
                score -= 500000;
            }

            if (n.IndexOf("crafting", System.StringComparison.Ordinal) >= 0)
            {
                score += 8000;
            }

            Vector4 border = sprite.border;
            if (border.x + border.y + border.z + border.w > 0f)
            {
                score += 20000;
            }

            if (n.IndexOf("separator", System.StringComparison.Ordinal) >= 0)
            {
                // Each of these three outweighs a plain "panel" name but not "woodpanel".
                score -= 80000;
            }

            if (n.IndexOf("button", System.StringComparison.Ordinal) >= 0)
            {
                score -= 80000;
            }

            if (n.IndexOf("checkbox", System.StringComparison.Ordinal) >= 0)
            {
                score -= 80000;
            }

            float width = sprite.textureRect.width;
            float height = sprite.textureRect.height;
            if (width < 24f || height < 24f)
            {
                score -= 60000;
            }

            // The size term is the pixel count over 20, capped at 30000, which is reached at
            // 600000 pixels, about 775 by 775.
            return score + (int)Mathf.Min(width * height / 20f, 30000f);
        }

        /// <summary>
        /// Adds every image under root, inactive ones too, that has a sprite with a texture,
        /// leaving out those already in the list. A null root adds nothing.
        /// </summary>
        private static void Collect(Transform root, List<Image> into)
        {
            if (root == null)
            {
                return;
            }

            Image[] images = root.GetComponentsInChildren<Image>(true);
            for (int i = 0; i < images.Length; i++)
            {
                if (images[i] == null || images[i].sprite == null || images[i].sprite.texture == null)
                {
                    continue;
                }

                // The same image can be reached from the inventory and from a panel under it; it
                // is kept once.
                if (into.Contains(images[i]))
                {
                    continue;
                }

                into.Add(images[i]);
            }
        }

        /// <summary>What to look through for one: every image with a sprite under the inventory and under its
        /// crafting, player, container and information panels, each once. Empty while there is no inventory.</summary>
        private static List<Image> Candidates()
        {
            List<Image> candidates = new List<Image>();

            InventoryGui gui = InventoryGui.instance;
            if (gui == null)
            {
                return candidates;
            }

            // The whole inventory comes first, so its order decides which image a wanted name
            // finds first.
            Collect(gui.transform, candidates);

            Collect(gui.m_crafting, candidates);
            Collect(gui.m_player, candidates);
            Collect(gui.m_container, candidates);
            Collect(gui.m_info, candidates);

            return candidates;
        }

        /// <summary>
        /// The node's name with up to six ancestors above it, joined by '/'; anything higher is
        /// left off. "?" for no node.
        /// </summary>
        private static string PathOf(Transform node)
        {
            if (node == null)
            {
                return "?";
            }

            string path = node.name;
            Transform up = node.parent;
            for (int depth = 0; up != null && depth < 6; up = up.parent, depth++)
            {
                path = up.name + "/" + path;
            }

            return path;
        }

        /// <summary>
        /// The names of the sprites there are to copy from, each once, best score first and at most
        /// <paramref name="limit"/> of them, separated by commas.
        /// </summary>
        public static string ListSprites(int limit)
        {
            List<Image> candidates = Candidates();
            if (candidates.Count == 0)
            {
                return "The inventory does not exist yet - load into a world first.";
            }

            List<string> names = new List<string>();
            List<int> scores = new List<int>();
            // Sprites are kept once by name, with the score of the first image that carries it.
            for (int i = 0; i < candidates.Count; i++)
            {
                string name = candidates[i].sprite.name;
                if (names.Contains(name))
                {
                    continue;
                }

                names.Add(name);
                scores.Add(Score(candidates[i].sprite));
            }

            if (names.Count == 0)
            {
                return "No sprites found.";
            }

            StringBuilder ranking = new StringBuilder();
            // Each round takes the highest remaining score; a tie goes to the earlier one. A limit
            // of zero or less gives an empty string.
            for (int round = 0; round < limit && names.Count > 0; round++)
            {
                int best = 0;
                for (int i = 1; i < scores.Count; i++)
                {
                    if (scores[i] > scores[best])
                    {
                        best = i;
                    }
                }

                if (ranking.Length > 0)
                {
                    ranking.Append(", ");
                }

                ranking.Append(names[best]);
                names.RemoveAt(best);
                scores.RemoveAt(best);
            }

            return ranking.ToString();
        }

        /// <summary>
        /// A report of the images on the inventory, best guess first and at most <paramref name="limit"/> distinct
        /// sprites: each one's size, border, tint, average colour and where it sits.
        /// </summary>
        public static string DumpPanel(int limit)
        {
            List<Image> candidates = Candidates();
            if (candidates.Count == 0)
            {
                return "The inventory does not exist yet - load into a world first.";
            }

            List<Image> ranked = new List<Image>(candidates);
            // Best score first; List.Sort is not stable, so equal scores may come in any order.
            ranked.Sort(delegate (Image a, Image b)
            {
                return Score(b.sprite).CompareTo(Score(a.sprite));
            });

            StringBuilder top = new StringBuilder();
            // The count is of images, repeats of one sprite included; the lines below show each
            // sprite name once.
            top.Append(candidates.Count).Append(" image(s) under the inventory, drawn in ")
                .Append(QualitySettings.activeColorSpace)
                .Append(" colour. Best guess first:");

            List<string> shown = new List<string>();
            for (int listed = 0, i = 0; i < ranked.Count && listed < limit; i++)
            {
                Sprite sprite = ranked[i].sprite;
                if (shown.Contains(sprite.name))
                {
                    continue;
                }

                shown.Add(sprite.name);
                listed++;
                // Each line copies its sprite through a render texture to average it, so a larger
                // limit costs as many copies.
                Rect rect = sprite.textureRect;
                top.Append("\n").Append(listed).Append(". ").Append(sprite.name)
                    .Append("  ").Append((int)rect.width).Append("x").Append((int)rect.height)
                    .Append("  border ").Append(sprite.border)
                    .Append("  tint ").Append(Hex(ranked[i].color))
                    .Append("  pixels ").Append(Hex(Average(sprite)))
                    .Append("  at ").Append(PathOf(ranked[i].transform));
            }

            return top.ToString();
        }

        /// <summary>
        /// A colour as '#' and eight hex digits, red, green, blue and alpha.
        /// </summary>
        private static string Hex(Color colour)
        {
            return "#" + ColorUtility.ToHtmlStringRGBA(colour);
        }

        /// <summary>The visible part of one picture, averaged: colour weighted by how much of each pixel is there at
        /// all, with nearly transparent pixels left out. Fully transparent black when nothing could be read.</summary>
        private static Color Average(Sprite sprite)
        {
            Texture2D readable = Grab(sprite);
            if (readable == null)
            {
                return new Color(0f, 0f, 0f, 0f);
            }

            try
            {
                Color32[] pixels = readable.GetPixels32();
                double red = 0;
                double green = 0;
                double blue = 0;
                double weight = 0;
                for (int i = 0; i < pixels.Length; i++)
                {
                    double a = pixels[i].a / 255.0;
                    // An alpha of 5 out of 255 or less counts as nothing.
                    if (a <= 0.02)
                    {
                        continue;
                    }

                    // Weighted by alpha, so a half-transparent pixel counts half.
                    red += pixels[i].r * a;
                    green += pixels[i].g * a;
                    blue += pixels[i].b * a;
                    weight += a;
                }

                if (weight <= 0)
                {
                    return new Color(0f, 0f, 0f, 0f);
                }

                // The average is given fully opaque.
                return new Color((float)(red / weight / 255.0), (float)(green / weight / 255.0), (float)(blue / weight / 255.0), 1f);
            }
            finally
            {
                // The copy is not unloaded with scenes, so it is destroyed here whatever happens.
                Object.Destroy(readable);
            }
        }
    }
}
