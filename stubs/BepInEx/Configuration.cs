// Stand-in for BepInEx.Configuration: a real .cfg file of sections and "Key = value" lines.
// Values in the file that no entry has bound yet are kept and written back until bound or removed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
        public bool Equals(ConfigDefinition other) { return other != null && Section == other.Section && Key == other.Key; }
        public override bool Equals(object obj) { return Equals(obj as ConfigDefinition); }
        public override int GetHashCode() { return (Section + "\n" + Key).GetHashCode(); }
        public override string ToString() { return Section + "." + Key; }
    }

    public abstract class AcceptableValueBase { }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// Only the bounds are stored. BepInEx clamps every value given to an entry into this
        /// range, and nothing in this stub does.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public T MinValue { get; }
        public T MaxValue { get; }
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        /// <summary>
        /// A value outside the list is kept here, whereas BepInEx replaces it with the first
        /// acceptable value.
        /// </summary>
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }
        public T[] AcceptableValues { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public abstract Type SettingType { get; }
        public object DefaultValue { get; internal set; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() { return TomlTypeConverter.ConvertToString(BoxedValue, SettingType); }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        public event EventHandler SettingChanged;

        public override Type SettingType { get { return typeof(T); } }

        public T Value
        {
            get { return _value; }
            set
            {
                if (Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.Save();
            }
        }

        public override object BoxedValue { get { return Value; } set { Value = (T)value; } }

        internal void Init(T value) { _value = value; }
    }

    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin _owner;

        public ConfigFile(string configPath, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = configPath;
            _owner = ownerMetadata;
            if (File.Exists(configPath)) Read();
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            // Any type is accepted here. BepInEx throws ArgumentException from Bind for a type it
            // has no converter for, while this stub stores the entry and the
            // InvalidOperationException comes out of the Save below.
            if (_entries.TryGetValue(configDefinition, out ConfigEntryBase known)) return (ConfigEntry<T>)known;
            var entry = new ConfigEntry<T> { ConfigFile = this, Description = configDescription, DefaultValue = defaultValue };
            entry.Init(defaultValue);
            if (_orphans.TryGetValue(configDefinition, out string raw))
            {
                _orphans.Remove(configDefinition);
                try { entry.Init((T)TomlTypeConverter.ConvertToValue(raw, typeof(T))); }
                catch (Exception) { /* unreadable: the default stands */ }
            }
            _entries[configDefinition] = entry;
            Save();
            return entry;
        }

        public bool Remove(ConfigDefinition key)
        {
            bool removed = _entries.Remove(key) | _orphans.Remove(key);
            if (removed) Save();
            return removed;
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() { return _entries.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private void Read()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                _orphans[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public void Save()
        {
            var text = new StringBuilder();
            if (_owner != null)
                text.Append("## Settings file was created by plugin ").Append(_owner.Name).Append(" v").Append(_owner.Version)
                    .Append("\n## Plugin GUID: ").Append(_owner.GUID).Append("\n\n");
            var lines = _entries.Select(e => new { e.Key, Value = e.Value.GetSerializedValue(), Entry = e.Value })
                .Concat(_orphans.Select(o => new { o.Key, o.Value, Entry = (ConfigEntryBase)null }));
            foreach (var group in lines.GroupBy(l => l.Key.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.Append('[').Append(group.Key).Append("]\n\n");
                foreach (var line in group)
                {
                    if (line.Entry != null)
                    {
                        if (!string.IsNullOrEmpty(line.Entry.Description?.Description))
                            text.Append("## ").Append(line.Entry.Description.Description.Replace("\n", "\n## ")).Append('\n');
                        // No line for the acceptable values is written, where BepInEx adds one for
                        // a range or a list.
                        text.Append("# Setting type: ").Append(line.Entry.SettingType.Name).Append('\n')
                            .Append("# Default value: ").Append(TomlTypeConverter.ConvertToString(line.Entry.DefaultValue, line.Entry.SettingType)).Append('\n');
                    }
                    text.Append(line.Key.Key).Append(" = ").Append(line.Value).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }

    public static class TomlTypeConverter
    {
        public static bool CanConvert(Type type)
        {
            // This stub converts fewer types than BepInEx, which also handles the other integer
            // types and decimal. Any other type throws InvalidOperationException here.
            return type == typeof(bool) || type == typeof(int) || type == typeof(float) || type == typeof(double)
                || type == typeof(string) || type.IsEnum || type == typeof(KeyboardShortcut);
        }

        public static string ConvertToString(object value, Type valueType)
        {
            if (!CanConvert(valueType)) throw new InvalidOperationException("Cannot convert " + valueType.Name);
            if (value is bool b) return b ? "true" : "false";
            if (value is IFormattable f && !valueType.IsEnum) return f.ToString(null, CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            string text = (value ?? "").Trim();
            // Strings pass through unescaped, whereas BepInEx escapes and unescapes backslashes,
            // quotes and line breaks.
            if (valueType == typeof(string)) return value ?? "";
            if (valueType == typeof(bool)) return bool.Parse(text);
            if (valueType == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
            if (valueType == typeof(float)) return float.Parse(text, CultureInfo.InvariantCulture);
            if (valueType == typeof(double)) return double.Parse(text, CultureInfo.InvariantCulture);
            if (valueType.IsEnum) return Enum.Parse(valueType, text, true);
            if (valueType == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
            throw new InvalidOperationException("Cannot convert " + valueType.Name);
        }
    }

    /// <summary>A main key and the modifiers held with it, written as "LeftControl + A".</summary>
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = modifiers ?? new KeyCode[0];
        }

        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers { get { return _modifiers ?? new KeyCode[0]; } }

        public static KeyboardShortcut Deserialize(string text)
        {
            // An unknown key name throws here, whereas BepInEx's Deserialize catches the failure,
            // logs it and returns Empty.
            KeyCode[] keys = text.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
            return keys.Length == 0 ? Empty : new KeyboardShortcut(keys[keys.Length - 1], keys.Take(keys.Length - 1).ToArray());
        }

        public override string ToString()
        {
            return MainKey == KeyCode.None ? "" : string.Join(" + ", Modifiers.Concat(new[] { MainKey }));
        }
    }
}
