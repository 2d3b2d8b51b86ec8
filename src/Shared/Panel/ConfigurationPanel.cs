/*
 * Lets players edit BepInEx configuration entries in Unity's immediate-mode GUI, and decides which
 * of several loaded plugins draws the shared panel. PanelEntry flattens one config entry, reading
 * ConfigurationManagerAttributes tags and acceptable-value limits by reflection. PanelControls
 * draws each entry as a row or a table cell and picks an editor by setting type. Text edits live
 * in a buffer that is parsed and written back only on commit, so Begin must run before the
 * controls of a GUI pass and End after them. PanelHost gathers plugins with its GUID prefix, and
 * PanelElection picks the one with the highest panel Version; the choice is cached after the first
 * ask.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using BepInEx.Bootstrap;
using System.Globalization;
namespace Pelderia.Shared.Panel
{
    /// <summary>
    /// Keeps edit state across GUI passes: at most one entry edited as text (_editing with _buffer)
    /// and at most one shortcut waiting for a key (_capturing).
    /// </summary>
    internal sealed class PanelControls
    {
        /// <summary>
        /// Fixed pixel widths for full rows; compact table cells use the width handed to Cell
        /// instead.
        /// </summary>
        private const float SwitchWidth = 74f;
        private const float NumberWidth = 96f;
        private const float SliderWidth = 220f;
        private const float TextWidth = 380f;
        private const float ChoiceLabelWidth = 190f;
        private const float DefaultWidth = 100f;

        private readonly PanelSkin _look;
        /// <summary>
        /// Holds the Control names of entries whose custom drawer threw; such an entry shows a dash
        /// for the life of this object, so the failure is logged once rather than on every pass.
        /// </summary>
        private readonly HashSet<string> _failedDrawers = new HashSet<string>();

        private PanelEntry _editing;
        private PanelEntry _capturing;
        /// <summary>
        /// Set from outside and acted on only at the start of the next Begin, not at the moment of
        /// the request.
        /// </summary>
        private bool _cancelRequested;
        private bool _dropFocus;
        private string _buffer = "";

        public PanelControls(PanelSkin look) { _look = look; }

        public bool Busy { get { return _editing != null || _capturing != null; } }
        public void RequestCancel() { _cancelRequested = true; }
        public void DropFocus() { _dropFocus = true; }

        /// <summary>
        /// A cancel throws the buffer away without committing. Beyond that, only KeyDown events
        /// matter: while a shortcut is captured every real key goes to Capture and is used up so no
        /// control sees it, and Enter in an edited field commits and drops focus.
        /// </summary>
        public void Begin()
        {
            var input = Event.current;
            if (_cancelRequested)
            {
                _cancelRequested = false;
                _editing = null;
                _buffer = "";
                _capturing = null;
                GUI.FocusControl(null);
            }
            if (_dropFocus)
            {
                _dropFocus = false;
                GUI.FocusControl(null);
            }
            if (input.type != EventType.KeyDown) { return; }
            var key = input.keyCode;
            if (_capturing != null)
            {
                // KeyDown events with KeyCode.None are ignored, but the method still returns, so
                // Enter can never commit a text field while a capture is pending.
                if (key != KeyCode.None) { Capture(input); input.Use(); }
                return;
            }
            if (_editing == null) { return; }
            if (key == KeyCode.Return || key == KeyCode.KeypadEnter)
            {
                Commit();
                GUI.FocusControl(null);
                input.Use();
            }
        }

        /// <summary>
        /// Runs after the controls are drawn: once the edited field no longer holds focus, its
        /// buffer is committed.
        /// </summary>
        public void End()
        {
            if (_editing == null) { return; }
            if (GUI.GetNameOfFocusedControl() != _editing.Control) { Commit(); }
        }

        // A field keeps its own text while it has the keyboard, and that text is tried only when the field gives it up.
        public void Commit()
        {
            var entry = _editing;
            var text = _buffer;
            // Edit state is cleared before parsing, so a failed parse or a throwing setter still
            // ends the edit.
            _editing = null;
            _buffer = "";
            if (entry == null || entry.ReadOnly) { return; }

            // Text equal to the formatted current value writes nothing, so focusing a field and
            // leaving it does not set the entry again.
            if (string.Equals(text, Format(entry), StringComparison.Ordinal)) { return; }

            object value;
            if (!TryParse(entry, text, out value))
            {
                // The entry keeps its value, and since the edit is over the field shows that value
                // again on the next pass.
                PanelLog.Info("'" + text + "' is not a value " + entry.Section + " / " + entry.Key + " can take; it keeps " + Format(entry) + ".");
                return;
            }
            Set(entry, value);
        }

        public void Row(PanelEntry entry, float keyWidth)
        {
            GUILayout.BeginHorizontal();
            // The description becomes the tooltip of the key label; a custom drawer fully replaces
            // the built-in editor.
            if (!entry.HideName) { GUILayout.Label(new GUIContent(entry.Key, entry.Description), _look.Key, GUILayout.Width(keyWidth)); }
            if (entry.Drawer != null) { Drawn(entry); } else { Editor(entry, false, 0f); }
            GUILayout.FlexibleSpace();
            if (!entry.HideDefaultButton && !entry.ReadOnly && !IsDefault(entry)
                && GUILayout.Button(new GUIContent(PanelTexts.Default, PanelTexts.DefaultTip), _look.Small, GUILayout.Width(DefaultWidth)))
            {
                // A field being edited is dropped without commit here, or its old buffer would
                // overwrite the default once focus leaves.
                if (_editing == entry) { _editing = null; GUI.FocusControl(null); }
                Set(entry, entry.Entry.DefaultValue);
            }
            GUILayout.EndHorizontal();
        }

        public void Cell(PanelEntry entry, float width)
        {
            GUILayout.BeginHorizontal(GUILayout.Width(width));
            // An empty table cell still gets a label, so the later cells of the line stay under
            // their columns.
            if (entry == null) { GUILayout.Label(""); }
            else if (entry.Drawer != null) { Drawn(entry); }
            else { Editor(entry, true, width - 8f); }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// The order of checks decides the editor: read-only first, then bool, then choices, so an
        /// enum or listed int shows choices, not a field. Next come shortcuts, then numbers, which
        /// get a slider only in full rows with a range and always a field beside it. Strings and
        /// other TomlTypeConverter types get a text field; anything else is plain text.
        /// </summary>
        private void Editor(PanelEntry entry, bool compact, float width)
        {
            var type = entry.Entry.SettingType;
            if (entry.ReadOnly) { GUILayout.Label(Format(entry), _look.Value); return; }
            if (type == typeof(bool)) { Switch(entry, compact ? width : SwitchWidth); return; }
            if (entry.Choices != null && entry.Choices.Length > 0) { Choices(entry, compact, width); return; }
            if (type == typeof(KeyboardShortcut)) { Shortcut(entry); return; }
            if (IsNumber(type))
            {
                if (!compact && entry.HasRange) { Slider(entry); }
                Field(entry, compact ? width : NumberWidth);
                return;
            }
            if (type == typeof(string) || TomlTypeConverter.CanConvert(type)) { Field(entry, compact ? width : TextWidth); return; }
            GUILayout.Label(Format(entry), _look.Value);
        }

        private void Switch(PanelEntry entry, float width)
        {
            // A boxed value that is not a bool reads as off.
            var value = entry.Entry.BoxedValue is bool && (bool)entry.Entry.BoxedValue;
            if (GUILayout.Button(value ? PanelTexts.On : PanelTexts.Off, value ? _look.SwitchOn : _look.SwitchOff, GUILayout.Width(width)))
            {
                Set(entry, !value);
            }
        }

        private void Choices(PanelEntry entry, bool compact, float width)
        {
            var choices = entry.Choices;
            var value = entry.Entry.BoxedValue;
            // Full rows with at most four choices get one button each; more choices, or a compact
            // cell, get wrapping < and > buttons.
            if (!compact && choices.Length <= 4)
            {
                for (int i = 0; i < choices.Length; i++)
                {
                    var raw = choices.GetValue(i);
                    var selected = Equals(raw, value);
                    // Clicking the choice already selected writes nothing.
                    if (GUILayout.Button(Name(raw), selected ? _look.ChoiceSelected : _look.Choice) && !selected) { Set(entry, raw); }
                }
                return;
            }
            // A value missing from the list gives -1, clamped to 0. With five choices at index 0,
            // < picks (0 - 1 + 5) % 5 = 4, the last, and > picks index 1.
            int index = Math.Max(0, Array.IndexOf(choices, value));
            if (GUILayout.Button("<", _look.Choice, GUILayout.Width(30f))) { Set(entry, choices.GetValue((index - 1 + choices.Length) % choices.Length)); }
            // In a compact cell the label gets the cell width less 68, for the two 30-pixel
            // buttons, and at least 20; a 112-pixel cell leaves 44.
            GUILayout.Label(Name(value), _look.Value, GUILayout.Width(compact ? Math.Max(20f, width - 68f) : ChoiceLabelWidth));
            if (GUILayout.Button(">", _look.Choice, GUILayout.Width(30f))) { Set(entry, choices.GetValue((index + 1) % choices.Length)); }
        }

        /// <summary>
        /// The slider always works on a float copy of the value. Moving it ends a text edit of the
        /// same entry without commit, so that buffer cannot overwrite the slid value later.
        /// </summary>
        private void Slider(PanelEntry entry)
        {
            float current = Convert.ToSingle(entry.Entry.BoxedValue, CultureInfo.InvariantCulture);
            float next = GUILayout.HorizontalSlider(current, entry.Min, entry.Max, GUILayout.Width(SliderWidth));
            if (next == current) { return; }
            if (_editing == entry) { _editing = null; GUI.FocusControl(null); }
            var type = entry.Entry.SettingType;
            if (type == typeof(int))
            {
                // Ints are written only when the rounded value changes: from 3, a slider at 3.4
                // rounds to 3 and writes nothing, while 3.6 writes 4.
                int whole = Mathf.RoundToInt(next);
                if (whole != Mathf.RoundToInt(current)) { Set(entry, whole); }
            }
            else if (type == typeof(float))
            {
                float value = PanelNumbers.FromSlider(next, entry.Min, entry.Max);
                if (value != current) { Set(entry, value); }
            }
            else if (type == typeof(double))
            {
                double value = PanelNumbers.FromSlider(next, entry.Min, entry.Max);
                if (value != current) { Set(entry, value); }
            }
        }

        /// <summary>
        /// While capturing, the button only shows the prompt. A click first commits any pending
        /// text edit and clears focus, and from then on Begin sends the next key press to Capture.
        /// </summary>
        private void Shortcut(PanelEntry entry)
        {
            if (_capturing == entry)
            {
                GUILayout.Button(new GUIContent(PanelTexts.PressKey, PanelTexts.PressKeyTip), _look.ChoiceSelected, GUILayout.Width(ChoiceLabelWidth));
                return;
            }
            if (GUILayout.Button(new GUIContent(Format(entry), PanelTexts.PressKeyTip), _look.Choice, GUILayout.Width(ChoiceLabelWidth)))
            {
                Commit();
                GUI.FocusControl(null);
                _capturing = entry;
            }
        }

        /// <summary>
        /// Escape leaves the shortcut unchanged, a lone modifier keeps waiting, and Delete or
        /// Backspace clear it. Any other key becomes the main key, and held modifiers are always
        /// stored as their left-hand keys: Ctrl+Shift+F with the right-hand keys is saved as F with
        /// LeftControl and LeftShift.
        /// </summary>
        private void Capture(Event key)
        {
            var entry = _capturing;
            if (key.keyCode == KeyCode.Escape) { _capturing = null; return; }
            if (IsModifier(key.keyCode)) { return; }
            _capturing = null;
            if (key.keyCode == KeyCode.Delete || key.keyCode == KeyCode.Backspace)
            {
                Set(entry, KeyboardShortcut.Empty);
                return;
            }
            var held = new List<KeyCode>();
            if (key.control) { held.Add(KeyCode.LeftControl); }
            if (key.shift) { held.Add(KeyCode.LeftShift); }
            if (key.alt) { held.Add(KeyCode.LeftAlt); }
            Set(entry, new KeyboardShortcut(key.keyCode, held.ToArray()));
        }

        /// <summary>
        /// The named control lets End and this method find the field's focus by name. While the
        /// entry owns the edit, the buffer is shown and updated. When an unowned field gains focus,
        /// any other edit is committed first, and this entry takes over with the text as drawn.
        /// </summary>
        private void Field(PanelEntry entry, float width)
        {
            bool own = _editing == entry;
            string shown = own ? _buffer : Format(entry);
            GUI.SetNextControlName(entry.Control);
            string next = GUILayout.TextField(shown, GUILayout.Width(width));
            if (own) { _buffer = next; return; }
            if (GUI.GetNameOfFocusedControl() == entry.Control)
            {
                if (_editing != null) { Commit(); }
                _editing = entry;
                _buffer = next;
            }
        }

        private void Drawn(PanelEntry entry)
        {
            if (_failedDrawers.Contains(entry.Control)) { GUILayout.Label("—", _look.Value); return; }
            try { entry.Drawer(entry.Entry); }
            catch (Exception e)
            {
                _failedDrawers.Add(entry.Control);
                PanelLog.Error("The control for " + entry.Section + " / " + entry.Key + " could not be drawn: " + e);
            }
        }

        /// <summary>
        /// Gives the text the editors show and Commit compares against. Doubles are narrowed to
        /// float before formatting, so they show float precision. Types not handled here go through
        /// TomlTypeConverter, and plain invariant ToString is used if that throws.
        /// </summary>
        public static string Format(PanelEntry entry)
        {
            var value = entry.Entry.BoxedValue;
            if (value == null) { return ""; }
            if (value is float) { return PanelNumbers.Format((float)value); }
            if (value is double) { return PanelNumbers.Format((float)(double)value); }
            if (value is string) { return (string)value; }
            if (value is bool) { return (bool)value ? PanelTexts.On : PanelTexts.Off; }
            if (value is KeyboardShortcut)
            {
                var shortcut = (KeyboardShortcut)value;
                return shortcut.MainKey != KeyCode.None ? shortcut.ToString() : PanelTexts.NoKey;
            }
            try { return TomlTypeConverter.ConvertToString(value, entry.Entry.SettingType); }
            catch { return Convert.ToString(value, CultureInfo.InvariantCulture) ?? ""; }
        }

        /// <summary>
        /// Int and float text go through PanelNumbers. For a double the text must first pass the
        /// float check, then it is parsed again from the trimmed text with commas turned into dots,
        /// in the invariant culture, to keep double precision. Enums match names
        /// case-insensitively; other types use TomlTypeConverter, where a null result counts as
        /// failure.
        /// </summary>
        private static bool TryParse(PanelEntry entry, string text, out object value)
        {
            value = null;
            var type = entry.Entry.SettingType;
            if (type == typeof(string)) { value = text ?? ""; return true; }
            if (type == typeof(int)) { int number; if (!PanelNumbers.TryParseInt(text, out number)) { return false; } value = number; return true; }
            if (type == typeof(float) || type == typeof(double))
            {
                float number;
                if (!PanelNumbers.TryParseFloat(text, out number)) { return false; }
                value = type == typeof(float) ? (object)number : double.Parse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
                return true;
            }
            if (type.IsEnum)
            {
                try { value = Enum.Parse(type, (text ?? "").Trim(), true); return true; }
                catch { return false; }
            }
            try
            {
                if (!TomlTypeConverter.CanConvert(type)) { return false; }
                value = TomlTypeConverter.ConvertToValue(text ?? "", type);
                return value != null;
            }
            catch { return false; }
        }

        /// <summary>
        /// Every write goes through here; an exception from the entry is logged as a warning and
        /// the GUI pass carries on.
        /// </summary>
        private static void Set(PanelEntry entry, object value)
        {
            try { entry.Entry.BoxedValue = value; }
            catch (Exception e) { PanelLog.Warning("Could not change " + entry.Section + " / " + entry.Key + ": " + e.Message); }
        }

        private static bool IsDefault(PanelEntry entry)
        {
            // Uses object.Equals on the boxed values, so values of the same type compare by value.
            return Equals(entry.Entry.BoxedValue, entry.Entry.DefaultValue);
        }

        private static bool IsNumber(Type type)
        {
            return type == typeof(int) || type == typeof(float) || type == typeof(double);
        }

        /// <summary>
        /// Command and AltGr count as modifiers too, so capture keeps waiting until a non-modifier
        /// key comes.
        /// </summary>
        private static bool IsModifier(KeyCode key)
        {
            return key == KeyCode.LeftShift || key == KeyCode.RightShift || key == KeyCode.LeftControl || key == KeyCode.RightControl
                || key == KeyCode.LeftAlt || key == KeyCode.RightAlt || key == KeyCode.AltGr || key == KeyCode.LeftCommand || key == KeyCode.RightCommand;
        }

        private static string Name(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }
    }

    public static class PanelElection
    {
        /// <summary>
        /// The highest Version wins, and among equal versions the ordinally smallest GUID, so the
        /// result does not depend on list order: (b, 5), (a, 5), (c, 4) gives "a". A null or empty
        /// list gives "".
        /// </summary>
        public static string Winner(IList<PanelCandidate> candidates)
        {
            if (candidates == null || candidates.Count == 0) { return ""; }
            var best = candidates[0];
            for (int i = 1; i < candidates.Count; i++)
            {
                var found = candidates[i];
                if (found.Version > best.Version || (found.Version == best.Version && String.CompareOrdinal(found.Guid, best.Guid) < 0)) { best = found; }
            }
            return best.Guid ?? "";
        }
    }

    internal sealed class PanelEntry
    {
        public ConfigEntryBase Entry;
        /// <summary>
        /// Names the entry's GUI control for focus checks and the failed-drawer set, so two entries
        /// with the same Control would be mixed up.
        /// </summary>
        public string Control;
        public string Section;
        public string Key;
        public string Description;
        public int Order;
        public bool Advanced;
        public bool HideDefaultButton;
        public bool HideName;
        public bool ReadOnly;
        /// <summary>
        /// Set when a tag has Browsable false.
        /// </summary>
        public bool Hidden;
        public Action<ConfigEntryBase> Drawer;
        // Null except for an enumeration or an AcceptableValueList, where it lists what can be chosen.
        public Array Choices;
        public bool HasRange;
        public float Min;
        public float Max;
        /// <summary>
        /// Built once in From from the lowercased section, key, description and, for strings, the
        /// value at that time.
        /// </summary>
        public string Searchable;

        /// <summary>
        /// Tags are applied in array order, so a later ConfigurationManagerAttributes tag overrides
        /// the fields an earlier one set.
        /// </summary>
        public static PanelEntry From(ConfigDefinition definition, ConfigEntryBase entry, string control)
        {
            var result = new PanelEntry { Entry = entry, Control = control };
            result.Section = definition.Section ?? "";
            result.Key = definition.Key ?? "";
            result.Description = entry.Description != null ? (entry.Description.Description ?? "") : "";
            // ConfigurationManagerAttributes is matched by name, so that the mod does not have to carry its source.
            var tags = entry.Description != null ? entry.Description.Tags : null;
            if (tags != null)
            {
                for (int i = 0; i < tags.Length; i++)
                {
                    var tag = tags[i];
                    if (tag == null || tag.GetType().Name != "ConfigurationManagerAttributes") { continue; }
                    result.Read(tag);
                }
            }
            result.ReadLimits();
            var text = entry.BoxedValue as string;
            result.Searchable = (result.Section + "\n" + result.Key + "\n" + result.Description + (text != null ? "\n" + text : "")).ToLowerInvariant();
            return result;
        }

        // The ranges and the option lists are generic classes, so their bounds and values are read on the runtime type.
        private void ReadLimits()
        {
            var type = Entry.SettingType;
            // Enum values come first; an AcceptableValueList with values then replaces them.
            if (type.IsEnum) { Choices = Enum.GetValues(type); }
            var acceptable = Entry.Description != null ? Entry.Description.AcceptableValues : null;
            if (acceptable == null) { return; }
            var runtime = acceptable.GetType();
            if (!runtime.IsGenericType) { return; }
            try
            {
                var definition = runtime.GetGenericTypeDefinition();
                if (definition == typeof(AcceptableValueRange<>))
                {
                    float minimum = Convert.ToSingle(runtime.GetProperty("MinValue").GetValue(acceptable, null), CultureInfo.InvariantCulture);
                    float maximum = Convert.ToSingle(runtime.GetProperty("MaxValue").GetValue(acceptable, null), CultureInfo.InvariantCulture);
                    // Bounds are taken as floats, and only a range whose maximum exceeds its
                    // minimum counts; equal bounds give no slider.
                    if (maximum > minimum) { HasRange = true; Min = minimum; Max = maximum; }
                }
                else if (definition == typeof(AcceptableValueList<>))
                {
                    var values = runtime.GetProperty("AcceptableValues").GetValue(acceptable, null) as Array;
                    if (values != null && values.Length > 0) { Choices = values; }
                }
            }
            catch (Exception e) { PanelLog.Warning("Could not read the limits of " + Section + " / " + Key + ": " + e.Message); }
        }

        /// <summary>
        /// A property is only overwritten when the tag has a field of that name and type. Missing
        /// or mismatched fields come back null and keep the earlier value.
        /// </summary>
        private void Read(object tag)
        {
            var type = tag.GetType();
            var order = Field<int?>(type, tag, "Order");
            if (order != null) { Order = order.Value; }
            Advanced = Field<bool?>(type, tag, "IsAdvanced") ?? Advanced;
            HideDefaultButton = Field<bool?>(type, tag, "HideDefaultButton") ?? HideDefaultButton;
            HideName = Field<bool?>(type, tag, "HideSettingName") ?? HideName;
            ReadOnly = Field<bool?>(type, tag, "ReadOnly") ?? ReadOnly;
            bool? browsable = Field<bool?>(type, tag, "Browsable");
            if (browsable != null) { Hidden = !browsable.Value; }
            Action<ConfigEntryBase> drawer = Field<Action<ConfigEntryBase>>(type, tag, "CustomDrawer");
            if (drawer != null) { Drawer = drawer; }
        }

        /// <summary>
        /// Reads a public instance field by name. A missing field, or a value of another type,
        /// gives default(T), which is null for the nullable and delegate types asked for here.
        /// </summary>
        private static T Field<T>(Type type, object tag, string name)
        {
            var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public);
            if (field == null) { return default(T); }
            var value = field.GetValue(tag);
            return value is T ? (T)value : default(T);
        }
    }

    internal static class PanelHost
    {
        /// <summary>
        /// The panel version of this copy of the code, read by reflection from each plugin during
        /// the election.
        /// </summary>
        public const int Version = 5;
        public const string GuidPrefix = "quabevan.";

        // The panel assembly of every plugin is found by where this type was loaded from; its version is
        // compared by its Version field, not by the assembly's version.
        private const string HostTypeName = "Pelderia.Shared.Panel.PanelHost";

        /// <summary>
        /// The election runs on the first IsMine read and its result is kept, so plugins loaded
        /// after that do not take part.
        /// </summary>
        private static bool _decided;
        private static bool _mine;

        public static bool IsMine
        {
            get
            {
                if (_decided) { return _mine; }
                _decided = true;
                _mine = Elect();
                return _mine;
            }
        }

        /// <summary>
        /// Plugins lacking metadata or an instance, or whose GUID lacks the prefix (any case), are
        /// skipped, as are those without a readable version. This plugin's GUID is the one whose
        /// assembly is this assembly. If no listed plugin comes from it, myGuid stays empty and
        /// this copy never draws.
        /// </summary>
        private static bool Elect()
        {
            var mine = typeof(PanelHost).Assembly;
            string myGuid = "";
            var candidates = new List<PanelCandidate>();
            foreach (var info in Chainloader.PluginInfos.Values)
            {
                if (info == null || info.Metadata == null || info.Instance == null) { continue; }
                string guid = info.Metadata.GUID ?? "";
                if (!guid.StartsWith(GuidPrefix, StringComparison.OrdinalIgnoreCase)) { continue; }
                var assembly = info.Instance.GetType().Assembly;
                int version;
                if (!TryReadVersion(assembly, out version)) { continue; }
                candidates.Add(new PanelCandidate { Guid = guid, Version = version });
                if (assembly == mine) { myGuid = guid; }
            }
            var winner = PanelElection.Winner(candidates);
            bool decided = myGuid.Length > 0 && String.Equals(winner, myGuid, StringComparison.Ordinal);
            if (decided) { PanelLog.Info("Drawing the panel (version " + Version + ", " + candidates.Count + " Allfather's mod(s) carry it)."); }
            return decided;
        }

        /// <summary>
        /// Finds the host type by full name in the plugin's assembly and reads its public static
        /// int Version. Any failure logs a warning and returns false, which leaves that plugin out
        /// of the election.
        /// </summary>
        private static bool TryReadVersion(Assembly assembly, out int version)
        {
            version = 0;
            try
            {
                var type = assembly.GetType(HostTypeName, false);
                if (type == null) { return false; }
                var field = type.GetField("Version", BindingFlags.Public | BindingFlags.Static);
                if (field == null) { return false; }
                var value = field.GetValue(null);
                if (!(value is int)) { return false; }
                version = (int)value;
                return true;
            }
            catch (Exception e)
            {
                PanelLog.Warning("Could not read the panel version of " + assembly.GetName().Name + ": " + e.Message);
                return false;
            }
        }
    }
}
