// Stand-in for Unity's IMGUI (GUI, GUILayout, GUIStyle, GUISkin, Event): draws nothing. Each GUI
// pass records the text of every label, button and field, and every texture drawn, so the host
// can print what a window shows; a button the host clicked returns true, a field the host typed
// into returns the typed text and takes the keyboard focus.
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
    public static class Gui
    {
        public struct Drawing { public Texture Texture; public Rect Coords; public Color Tint; }

        /// <summary>What the last GUI pass showed, in order: "Label: ...", "Button: ...", "Field: ...".</summary>
        public static readonly List<string> Shown = new List<string>();

        /// <summary>The textures the last GUI pass drew, with their texture coordinates and tint.</summary>
        public static readonly List<Drawing> Drawn = new List<Drawing>();

        private static string _click, _clickAfter, _typeAfter, _typed;
        private static bool _seenClickAfter, _seenTypeAfter;
        internal static string Focused, NextName;

        /// <summary>In the next pass, clicks the button with this caption, the first one drawn after
        /// a control whose text is <paramref name="after"/> when that is given.</summary>
        public static void Click(string caption, string after = null) { _click = caption; _clickAfter = after; }

        /// <summary>In the next pass, types into the first field drawn after a control whose text (or
        /// whose control name) is <paramref name="after"/>.</summary>
        public static void Type(string after, string text) { _typeAfter = after; _typed = text; }

        internal static void BeginPass(KeyCode key)
        {
            Shown.Clear();
            Drawn.Clear();
            _seenClickAfter = _clickAfter == null;
            _seenTypeAfter = false;
            Event.current = new Event { type = key == KeyCode.None ? EventType.Repaint : EventType.KeyDown, keyCode = key };
            // Nothing in this stub sets the tooltip after this reset, whereas Unity sets
            // GUI.tooltip to the tooltip of the control under the mouse.
            GUI.tooltip = "";
        }

        internal static void EndPass() { _click = null; _typed = null; Event.current = new Event(); }

        internal static void Record(string kind, string text)
        {
            Shown.Add(kind + ": " + text);
            if (text == _clickAfter) _seenClickAfter = true;
            if (text == _typeAfter) _seenTypeAfter = true;
        }

        internal static bool Button(string caption)
        {
            NextName = null;
            Record("Button", caption);
            if (_click == null || caption != _click || !_seenClickAfter) return false;
            _click = null;
            return true;
        }

        internal static string Field(string text)
        {
            string name = NextName;
            NextName = null;
            if (_typed != null && (_seenTypeAfter || name == _typeAfter))
            {
                text = _typed;
                _typed = null;
                Focused = name;
            }
            Record("Field", text);
            return text;
        }
    }
}

namespace UnityEngine
{
    public enum KeyCode
    {
        /// <summary>
        /// Only these key codes exist. Unity's KeyCode also has letters, digits, function keys and
        /// more, so parsing a name such as A fails here.
        /// </summary>
        None = 0, Backspace = 8, Return = 13, Escape = 27, Delete = 127, KeypadEnter = 271,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, LeftCommand = 310, AltGr = 313,
    }

    public enum EventType { MouseDown = 0, KeyDown = 4, Repaint = 7, Layout = 8, Used = 12 }
    public enum TextAnchor { UpperLeft = 0, MiddleCenter = 4 }
    public enum TextClipping { Overflow = 0, Clip = 1 }
    public enum ScaleMode { StretchToFill = 0 }

    public class Event
    {
        public static Event current { get; set; } = new Event();
        public EventType type { get; set; } = EventType.Layout;
        public KeyCode keyCode { get; set; }
        public bool control { get; set; }
        public bool shift { get; set; }
        public bool alt { get; set; }
        public Vector2 mousePosition { get; set; }
        public void Use() { type = EventType.Used; }
    }

    public class GUIContent
    {
        public string text;
        public string tooltip;
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        /// <summary>
        /// A new style is made on every call, whereas Unity hands back one shared instance.
        /// </summary>
        public static GUIStyle none { get { return new GUIStyle(); } }

        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(),
            focused = new GUIStyleState(), onNormal = new GUIStyleState();
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset();
        public Font font;
        public int fontSize;
        public bool wordWrap, richText = true;
        public TextClipping clipping;
        public TextAnchor alignment;
        public float fixedWidth, fixedHeight;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active);
            focused = Copy(other.focused); onNormal = Copy(other.onNormal);
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
            font = other.font; fontSize = other.fontSize; wordWrap = other.wordWrap; richText = other.richText;
            clipping = other.clipping; alignment = other.alignment; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
        }

        private static GUIStyleState Copy(GUIStyleState s) { return new GUIStyleState { background = s.background, textColor = s.textColor }; }

        /// <summary>A line of text per 60 pixels of width, at the style's font size.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            // Unity measures the text with the style's font and wrapping instead.
            int lines = 1 + (content.text ?? "").Length * 8 / (int)System.Math.Max(60f, width);
            return lines * System.Math.Max(fontSize, 13) * 1.3f + padding.top + padding.bottom;
        }
    }

    public class GUISettings
    {
        public Color cursorColor;
        public Color selectionColor;
    }

    public sealed class GUISkin : ScriptableObject
    {
        public Font font;
        public GUIStyle label = new GUIStyle(), button = new GUIStyle(), textField = new GUIStyle(), toggle = new GUIStyle(),
            horizontalSlider = new GUIStyle(), horizontalSliderThumb = new GUIStyle(), verticalScrollbar = new GUIStyle(),
            verticalScrollbarThumb = new GUIStyle(), box = new GUIStyle();
        public GUISettings settings = new GUISettings();

        internal override Object CloneObject()
        {
            // The clone gets default GUISettings, whereas Unity's Instantiate copies the cursor
            // and selection colours too.
            return new GUISkin
            {
                font = font, label = new GUIStyle(label), button = new GUIStyle(button), textField = new GUIStyle(textField),
                toggle = new GUIStyle(toggle), horizontalSlider = new GUIStyle(horizontalSlider),
                horizontalSliderThumb = new GUIStyle(horizontalSliderThumb), verticalScrollbar = new GUIStyle(verticalScrollbar),
                verticalScrollbarThumb = new GUIStyle(verticalScrollbarThumb), box = new GUIStyle(box),
            };
        }
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static Matrix4x4 matrix { get; set; }
        public static int depth { get; set; }
        public static Color color { get; set; } = Color.white;
        public static string tooltip { get; set; } = "";

        public static void Label(Rect position, string text, GUIStyle style) { StandIn.Gui.Record("Label", text); }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { StandIn.Gui.Record("Box", content.text); }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
            StandIn.Gui.Drawn.Add(new StandIn.Gui.Drawing { Texture = image, Coords = new Rect(0f, 0f, 1f, 1f), Tint = color });
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
            StandIn.Gui.Drawn.Add(new StandIn.Gui.Drawing { Texture = image, Coords = texCoords, Tint = color });
        }

        public static void SetNextControlName(string name) { StandIn.Gui.NextName = name; }
        public static string GetNameOfFocusedControl() { return StandIn.Gui.Focused ?? ""; }
        public static void FocusControl(string name) { StandIn.Gui.Focused = string.IsNullOrEmpty(name) ? null : name; }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// Any focused field gives 1 and none gives 0, whereas Unity returns the control ID of the
        /// focused control.
        /// </summary>
        public static int keyboardControl { get { return StandIn.Gui.Focused != null ? 1 : 0; } }
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// This is always an empty rectangle, where Unity gives the area the last layout control
        /// took.
        /// </summary>
        public static Rect GetLastRect() { return new Rect(); }
    }

    public static class GUILayout
    {
        /// <summary>
        /// Layout options are empty and ignored, since nothing is laid out or drawn.
        /// </summary>
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
        public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(); }

        public static void Label(string text, params GUILayoutOption[] options) { StandIn.Gui.Record("Label", text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { StandIn.Gui.Record("Label", text); }
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { StandIn.Gui.Record("Label", content.text); }

        public static bool Button(string text, params GUILayoutOption[] options) { return StandIn.Gui.Button(text); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return StandIn.Gui.Button(text); }

        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            return StandIn.Gui.Button(content.text);
        }

        public static string TextField(string text, params GUILayoutOption[] options) { return StandIn.Gui.Field(text); }

        /// <summary>
        /// The value comes back unchanged and the host has no way to drag it. Only its number is
        /// recorded.
        /// </summary>
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            StandIn.Gui.Record("Slider", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return value;
        }

        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }
}
