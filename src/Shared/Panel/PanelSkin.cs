/*
 * Builds the panel's whole IMGUI look in a single call. Build clones Unity's current GUI.skin and
 * restyles the clone's built-in label, button, field, toggle, slider, scrollbar and box styles. It
 * then derives the named GUIStyle fields from those restyled styles, so each one inherits their
 * font, size and padding unless it sets its own. Solid makes the one-pixel textures used as
 * backgrounds, and Fill sets a state's background and text colour together.
 */
using Pelderia.Shared.Ui;
using UnityEngine;

namespace Pelderia.Shared.Panel
{
    /// <summary>The panel's look, built in one place.</summary>
    internal sealed class PanelSkin
    {
        /// <summary>
        /// The cloned skin with its built-in styles restyled. The style fields below are separate
        /// copies taken from it during Build.
        /// </summary>
        public GUISkin Skin;
        public GUIStyle Title;
        public GUIStyle Tab;
        public GUIStyle TabSelected;
        public GUIStyle Section;
        public GUIStyle Key;
        public GUIStyle Value;
        public GUIStyle Column;
        public GUIStyle Footnote;
        public GUIStyle Placeholder;
        public GUIStyle Stripe;
        public GUIStyle SwitchOn;
        public GUIStyle SwitchOff;
        public GUIStyle Choice;
        public GUIStyle ChoiceSelected;
        public GUIStyle Small;
        public GUIStyle Tooltip;

        /// <summary>The three colours the whole menu is built from.</summary>
        public static readonly Color Gold = PanelText.Heading;
        public static readonly Color Text = PanelText.Reading;
        public static readonly Color Muted = PanelText.Quiet;

        /// <summary>
        /// Each call creates a fresh GUISkin clone and fresh textures, and returns them in a new
        /// PanelSkin.
        /// </summary>
        public static PanelSkin Build()
        {
            var skin = new PanelSkin();

            Font body = PanelFont.Body;
            Font script = PanelFont.Title;

            // Working on a clone leaves Unity's shared GUI.skin, which other IMGUI code draws
            // with, unchanged.
            GUISkin gui = UnityEngine.Object.Instantiate(GUI.skin);
            // HideAndDontSave keeps the clone out of the hierarchy and out of scene saving and
            // unloading, so it outlives scene changes.
            gui.hideFlags = HideFlags.HideAndDontSave;
            // A missing font keeps the default one.
            if (body != null) gui.font = body;

            // These five textures are shared by several button and field states, so one colour
            // change here reaches every state that uses it.
            Texture2D idle = Solid(new Color(0.22f, 0.16f, 0.10f, 0.95f));
            Texture2D lifted = Solid(new Color(0.32f, 0.23f, 0.13f, 0.98f));
            Texture2D pressed = Solid(new Color(0.45f, 0.32f, 0.16f, 1f));
            Texture2D field = Solid(new Color(0f, 0f, 0f, 0.45f));
            Texture2D fieldLive = Solid(new Color(0.05f, 0.04f, 0.03f, 0.8f));

            // The label is configured before any style is copied from it. Title, Tab, Section,
            // Key, Value, Column and Footnote then pick up this 15 size, wrapping and padding
            // unless they override them.
            gui.label.fontSize = 15;
            gui.label.wordWrap = true;
            gui.label.clipping = TextClipping.Overflow;
            gui.label.padding = new RectOffset(2, 2, 2, 6);
            gui.label.normal.textColor = PanelText.Ui(Text);

            gui.button.fontSize = 15;
            gui.button.alignment = TextAnchor.MiddleCenter;
            gui.button.padding = new RectOffset(10, 10, 5, 5);
            // A zero border makes the one-pixel texture stretch over the whole button, with no
            // nine-slice edges.
            gui.button.border = new RectOffset(0, 0, 0, 0);
            Fill(gui.button.normal, idle, Text);
            Fill(gui.button.hover, lifted, Color.white);
            Fill(gui.button.active, pressed, Color.white);
            // The focused state repeats idle, so a focused button looks the same as an unfocused
            // one.
            Fill(gui.button.focused, idle, Text);

            gui.textField.fontSize = 15;
            gui.textField.padding = new RectOffset(7, 7, 5, 5);
            gui.textField.border = new RectOffset(0, 0, 0, 0);
            Fill(gui.textField.normal, field, Text);
            Fill(gui.textField.hover, field, Color.white);
            Fill(gui.textField.focused, fieldLive, Color.white);
            Fill(gui.textField.active, fieldLive, Color.white);

            gui.toggle.fontSize = 15;
            gui.toggle.normal.textColor = PanelText.Ui(Text);
            gui.toggle.onNormal.textColor = PanelText.Ui(Gold);

            // The track and thumb share the same 10 pixel height, so the thumb sits flush in the
            // track.
            gui.horizontalSlider.normal.background = Solid(new Color(1f, 1f, 1f, 0.14f));
            gui.horizontalSlider.fixedHeight = 10f;
            gui.horizontalSlider.border = new RectOffset(0, 0, 0, 0);
            gui.horizontalSlider.margin = new RectOffset(4, 8, 11, 0);
            gui.horizontalSliderThumb.normal.background = Solid(Gold);
            gui.horizontalSliderThumb.hover.background = Solid(Color.white);
            gui.horizontalSliderThumb.active.background = Solid(Color.white);
            gui.horizontalSliderThumb.fixedWidth = 12f;
            gui.horizontalSliderThumb.fixedHeight = 10f;
            gui.horizontalSliderThumb.border = new RectOffset(0, 0, 0, 0);

            gui.verticalScrollbar.normal.background = Solid(new Color(1f, 1f, 1f, 0.05f));
            gui.verticalScrollbar.fixedWidth = 8f;
            gui.verticalScrollbar.border = new RectOffset(0, 0, 0, 0);
            gui.verticalScrollbarThumb.normal.background = Solid(new Color(Muted.r, Muted.g, Muted.b, 0.55f));
            gui.verticalScrollbarThumb.fixedWidth = 8f;
            gui.verticalScrollbarThumb.border = new RectOffset(0, 0, 0, 0);

            gui.box.normal.background = Solid(new Color(0f, 0f, 0f, 0.85f));
            gui.box.normal.textColor = PanelText.Ui(Text);
            gui.box.fontSize = 14;
            gui.box.wordWrap = true;
            gui.box.alignment = TextAnchor.UpperLeft;
            gui.box.padding = new RectOffset(10, 10, 8, 8);

            // These apply to text fields drawn while this skin is active.
            gui.settings.cursorColor = PanelText.Ui(Gold);
            gui.settings.selectionColor = new Color(Gold.r, Gold.g, Gold.b, 0.35f);

            skin.Skin = gui;

            // The title font is swapped only when PanelFont.Title exists. Otherwise the body font
            // set on the skin stays.
            skin.Title = new GUIStyle(gui.label) { fontSize = 32, wordWrap = false };
            if (script != null) skin.Title.font = script;
            skin.Title.normal.textColor = PanelText.Ui(PanelText.WindowName);

            skin.Tab = new GUIStyle(gui.label) { fontSize = 18, wordWrap = false,
                padding = new RectOffset(0, 0, 4, 6) };
            if (script != null) skin.Tab.font = script;
            skin.Tab.normal.textColor = PanelText.Ui(Muted);
            skin.Tab.hover.textColor = PanelText.Ui(Text);
            // Copied after Tab is finished, so the two differ only in their gold text colours.
            skin.TabSelected = new GUIStyle(skin.Tab);
            skin.TabSelected.normal.textColor = PanelText.Ui(Gold);
            skin.TabSelected.hover.textColor = PanelText.Ui(Gold);

            skin.Section = new GUIStyle(gui.label) { fontSize = 18, wordWrap = false };
            if (script != null) skin.Section.font = script;
            skin.Section.normal.textColor = PanelText.Ui(Gold);

            skin.Key = new GUIStyle(gui.label) { wordWrap = false };
            skin.Key.normal.textColor = PanelText.Ui(Muted);
            skin.Key.padding = new RectOffset(0, 0, 6, 6);
            skin.Value = new GUIStyle(gui.label);
            skin.Value.padding = new RectOffset(0, 0, 6, 6);
            skin.Column = new GUIStyle(gui.label) { fontSize = 13, wordWrap = false };
            skin.Column.normal.textColor = PanelText.Ui(Muted);
            skin.Footnote = new GUIStyle(gui.label) { fontSize = 13, wordWrap = false };
            skin.Footnote.normal.textColor = PanelText.Ui(Muted);

            // A text field without its own background, in the quiet colour.
            skin.Placeholder = new GUIStyle(gui.textField);
            // With no background, only the muted text is drawn over whatever lies beneath.
            skin.Placeholder.normal.background = null;
            skin.Placeholder.normal.textColor = PanelText.Ui(Muted);

            // A bare GUIStyle, not copied from the skin, so it carries nothing but the faint fill.
            skin.Stripe = new GUIStyle();
            skin.Stripe.normal.background = Solid(new Color(1f, 1f, 1f, 0.04f));

            // Only some states are refilled. For example, SwitchOff's hover still uses the lifted
            // texture and white text copied from gui.button.
            skin.SwitchOn = new GUIStyle(gui.button);
            Fill(skin.SwitchOn.normal, Solid(new Color(0.45f, 0.31f, 0.10f, 1f)), Gold);
            Fill(skin.SwitchOn.hover, Solid(new Color(0.55f, 0.38f, 0.12f, 1f)), Color.white);
            skin.SwitchOff = new GUIStyle(gui.button);
            Fill(skin.SwitchOff.normal, Solid(new Color(0.12f, 0.10f, 0.08f, 0.95f)), Muted);

            skin.Choice = new GUIStyle(gui.button) { fontSize = 14,
                padding = new RectOffset(8, 8, 4, 4) };
            // Copied from SwitchOn so a selected choice keeps the on fill, sized to match Choice.
            skin.ChoiceSelected = new GUIStyle(skin.SwitchOn) { fontSize = 14,
                padding = new RectOffset(8, 8, 4, 4) };
            skin.Small = new GUIStyle(gui.button) { fontSize = 13,
                padding = new RectOffset(8, 8, 3, 3) };
            Fill(skin.Small.normal, Solid(new Color(0.16f, 0.12f, 0.08f, 0.9f)), Muted);

            // Inherits the box's 14 size, wrapping, padding and dark fill.
            skin.Tooltip = new GUIStyle(gui.box);

            return skin;
        }

        /// <summary>
        /// Every text colour set through Fill passes through PanelText.Ui, the same as the directly
        /// set colours above.
        /// </summary>
        private static void Fill(GUIStyleState state, Texture2D background, Color text)
        {
            state.background = background;
            state.textColor = PanelText.Ui(text);
        }

        /// <summary>
        /// Makes a 1×1 RGBA32 texture with no mipmaps. Apply uploads the pixel, and without it the
        /// SetPixel change would not be drawn.
        /// </summary>
        public static Texture2D Solid(Color colour)
        {
            var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            texture.SetPixel(0, 0, colour);
            texture.Apply();
            texture.hideFlags = HideFlags.HideAndDontSave;
            return texture;
        }
    }
}
