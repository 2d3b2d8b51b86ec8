using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace TallaTro
{
    /// <summary>
    /// Every string the mod shows comes from a JSON file embedded in the DLL
    /// as TallaTro.Localization.{code}.json and is looked up by key -
    /// e.g. "message.sorted" holds a template with a {count} placeholder.
    ///
    /// The files are flat: every value is a string, or an array of strings
    /// where a key has more than one variant. A key missing from the active
    /// language falls back to English.
    /// </summary>
    public static class Texts
    {
        public const string Fallback = "en";

        /// <summary>The language files this build looks for.</summary>
        public static readonly string[] Available = new string[] { "en", "de" };

        // Every file is read once, up front, so a lookup never reads or
        // parses anything.
        private static readonly Dictionary<string, Dictionary<string, string[]>> Tables
            = new Dictionary<string, Dictionary<string, string[]>>(StringComparer.OrdinalIgnoreCase);

        // Each problem is reported once, not once per frame.
        private static readonly HashSet<string> Reported = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>Where problems are reported; until it is set they are
        /// swallowed.</summary>
        public static Action<string> Log;

        /// <summary>The game's own language name, asked when the Setting
        /// follows the game.</summary>
        public static Func<string> GameLanguage;

        /// <summary>The player's Language setting.</summary>
        public static ModLanguage Setting = ModLanguage.Game;

        /// <summary>Read every embedded localisation file. A file that cannot
        /// be read is left out and reported.</summary>
        public static void Load()
        {
            // Clearing both means a second Load starts over: files are read again and their
            // problems reported again.
            Tables.Clear();
            Reported.Clear();
            for (int i = 0; i < Available.Length; i++)
            {
                string code = Available[i];
                var table = ReadEmbedded(code);
                if (table != null) Tables[code] = table;
            }
        }

        /// <summary>The text for a key in the active language, with its
        /// placeholders filled in from name/value pairs.</summary>
        public static string Get(string key, params string[] values)
        {
            // Like GetIn, this returns only the first variant; the others are reachable only
            // through VariantsOf.
            return Fill(Pick(ActiveCode(), key), values);
        }

        /// <summary>The first text for a key in a named language, filled in,
        /// through the same lookup and fallback as Get.</summary>
        public static string GetIn(string code, string key, params string[] values)
        {
            return Fill(Pick(code, key), values);
        }

        /// <summary>Every key a table holds.</summary>
        public static ICollection<string> KeysOf(string code)
        {
            Dictionary<string, string[]> table;
            // A null code becomes "", which names no table, so the result is empty instead of an
            // exception. Codes match ignoring case.
            return Tables.TryGetValue(code ?? "", out table)
                ? table.Keys
                : new string[0];
        }

        /// <summary>How many variants a key has in a language; 0 when the
        /// language or the key is missing.</summary>
        public static int VariantCount(string code, string key)
        {
            return VariantsOf(code, key).Length;
        }

        /// <summary>Every text a key carries in a language, in order; an empty
        /// array when the language or the key is missing.</summary>
        public static string[] VariantsOf(string code, string key)
        {
            Dictionary<string, string[]> table;
            return Tables.TryGetValue(code ?? "", out table) && table.TryGetValue(key ?? "", out string[] v)
                ? v
                : new string[0];
        }

        public static string ActiveCode()
        {
            switch (Setting)
            {
                case ModLanguage.English: return Fallback;
                case ModLanguage.Deutsch: return "de";
                default:
                    {
                        string game = "";
                        // Any exception or null answer counts as not German, so the text is
                        // English.
                        try { if (GameLanguage != null) game = GameLanguage() ?? ""; }
                        catch { /* asking before the game is ready */ }
                        // Only the name "German" selects de; every other game language gets
                        // English.
                        return string.Equals(game, "German", StringComparison.OrdinalIgnoreCase)
                            ? "de" : Fallback;
                    }
            }
        }

        /// <summary>Whether a file was readable this run.</summary>
        public static bool Has(string code)
        {
            return code != null && Tables.ContainsKey(code);
        }

        // A key that not even English has is echoed back as itself.
        private static string Pick(string code, string key)
        {
            string[] texts = Lookup(code, key);
            // A null key yields an empty string.
            return (texts != null && texts.Length > 0) ? texts[0] : (key ?? "");
        }

        // A key missing from the requested language falls back to English;
        // the report says which file lacks it.
        private static string[] Lookup(string code, string key)
        {
            // An empty or null key fails here with no report.
            if (string.IsNullOrEmpty(key)) return null;

            Dictionary<string, string[]> table;
            if (Tables.TryGetValue(code ?? "", out table) && table.TryGetValue(key, out string[] texts))
                return texts;

            // When English itself is asked for, this step is skipped, so a key missing from
            // en.json is reported only as missing everywhere. Any other code, known or not, falls
            // back with a report.
            if (!string.Equals(code, Fallback, StringComparison.OrdinalIgnoreCase)
                && Tables.TryGetValue(Fallback, out table) && table.TryGetValue(key, out texts))
            {
                Report("Text '" + key + "' is missing from " + code + ".json, using en.");
                return texts;
            }

            Report("Text '" + key + "' is missing from every language file.");
            return null;
        }

        // {name} placeholders, filled from name/value pairs.
        private static string Fill(string template, string[] values)
        {
            // With no values, placeholders stay in the text as written.
            if (string.IsNullOrEmpty(template) || values == null || values.Length == 0)
                return template ?? "";

            var sb = new StringBuilder(template);
            // Values come as name/value pairs: ("count", "12") turns "{count}" into "12", and a
            // trailing name without a value is ignored. Pairs are applied in order, so a value
            // that contains a later pair's placeholder gets filled as well.
            for (int i = 0; i + 1 < values.Length; i += 2)
                sb.Replace("{" + values[i] + "}", values[i + 1] ?? "");
            return sb.ToString();
        }

        private static Dictionary<string, string[]> ReadEmbedded(string code)
        {
            string resource = "TallaTro.Localization." + code + ".json";
            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                using (Stream stream = asm.GetManifestResourceStream(resource))
                {
                    if (stream == null)
                    {
                        Report("Language file " + resource + " is not embedded in this build.");
                        return null;
                    }
                    // With byte order mark detection on, a leading mark is consumed here, so Parse
                    // sees '{' as the first character instead of failing on it.
                    using (var reader = new StreamReader(stream, new UTF8Encoding(false), true))
                    {
                        var table = Parse(reader.ReadToEnd());
                        // A file with no usable string at all is treated like an unreadable one
                        // and left out.
                        if (table == null || table.Count == 0)
                        {
                            Report("Language file " + resource + " could not be read.");
                            return null;
                        }
                        return table;
                    }
                }
            }
            catch (Exception ex)
            {
                Report("Language file " + resource + " could not be read: " + ex.GetType().Name + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>Read a flat JSON object: string values, and string arrays
        /// for keys with more than one variant. Any other value is skipped, so
        /// a mistake in a file shows up as a missing key.</summary>
        public static Dictionary<string, string[]> Parse(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Keys are case-sensitive, unlike language codes. A key given twice keeps its last
            // value.
            var result = new Dictionary<string, string[]>(StringComparer.Ordinal);
            var collected = new List<string>();
            int i = 0;

            SkipSpace(json, ref i);
            if (i >= json.Length || json[i] != '{') return null;
            i++;

            while (i < json.Length)
            {
                SkipSpace(json, ref i);
                // Parsing stops at the first closing brace. Every break below on malformed input
                // returns the keys read so far rather than null, so a syntax error drops only the
                // keys after it.
                if (i >= json.Length || json[i] == '}') break;
                // Stray or repeated commas between entries are skipped.
                if (json[i] == ',') { i++; continue; }

                string key = ReadString(json, ref i);
                if (key == null) break;

                SkipSpace(json, ref i);
                if (i >= json.Length || json[i] != ':') break;
                i++;

                SkipSpace(json, ref i);
                if (i >= json.Length) break;

                collected.Clear();
                if (json[i] == '[')
                {
                    // An array of strings - one entry per variant of this key.
                    i++;
                    while (true)
                    {
                        SkipSpace(json, ref i);
                        if (i >= json.Length) break;
                        if (json[i] == ']') { i++; break; }
                        if (json[i] == ',') { i++; continue; }
                        // Non-string entries in an array are skipped and the remaining variants
                        // are kept.
                        if (json[i] != '"') { SkipValue(json, ref i); continue; }
                        string line = ReadString(json, ref i);
                        if (line == null) break;
                        collected.Add(line);
                    }
                }
                else if (json[i] == '"')
                {
                    string text = ReadString(json, ref i);
                    if (text == null) break;
                    collected.Add(text);
                }
                else
                {
                    // Not text at all (a number, a nested object) - skip to
                    // the next key rather than failing the whole file.
                    SkipValue(json, ref i);
                    continue;
                }

                // An empty array, or one holding no strings, stores nothing. The key then counts
                // as missing and falls back to English.
                if (collected.Count > 0) result[key] = collected.ToArray();
            }
            return result;
        }

        private static void SkipSpace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        // Skips one value, nested objects and arrays whole, and leaves the
        // index on the comma or bracket that ends it.
        private static void SkipValue(string s, ref int i)
        {
            int depth = 0;
            // At depth 0 the comma or bracket that ends the value is left for the caller; brackets
            // inside a nested value only change the depth.
            while (i < s.Length && (depth > 0 || (s[i] != ',' && s[i] != '}' && s[i] != ']')))
            {
                // Strings are skipped whole, so brackets and commas inside quotes do not count.
                if (s[i] == '"') { ReadString(s, ref i); continue; }
                if (s[i] == '{' || s[i] == '[') depth++;
                else if (s[i] == '}' || s[i] == ']') depth--;
                i++;
            }
        }

        // Reads a JSON string and leaves the index after the closing quote.
        private static string ReadString(string s, ref int i)
        {
            SkipSpace(s, ref i);
            if (i >= s.Length || s[i] != '"') return null;
            i++;

            var sb = new StringBuilder();
            while (i < s.Length)
            {
                char c = s[i++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (i >= s.Length) break;
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    // Each escape gives one UTF-16 char, so a character outside the Basic
                    // Multilingual Plane needs two escapes forming a surrogate pair. Digits that
                    // are not hex add nothing, but all four are still consumed.
                    case 'u':
                        if (i + 4 > s.Length) break;
                        if (int.TryParse(s.Substring(i, 4),
                                System.Globalization.NumberStyles.HexNumber,
                                System.Globalization.CultureInfo.InvariantCulture, out int code))
                        {
                            sb.Append((char)code);
                        }
                        i += 4;
                        break;
                    // This covers \" \\ and \/, and keeps the bare character of any other escape.
                    default: sb.Append(e); break;
                }
            }
            return null; // unterminated
        }

        private static void Report(string message)
        {
            // Reports are deduplicated by their exact text until the next Load. A message raised
            // while Log is null is still marked as reported, so it is never shown once Log is set
            // later.
            if (!Reported.Add(message)) return;
            if (Log != null) Log(message);
        }
    }
}
