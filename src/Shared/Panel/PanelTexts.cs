/*
 * Provides the panel's chrome strings in German or English. Each property checks the game's
 * Localization instance on every read, so a language change shows the next time the panel draws.
 * MenuEntry and Title are the same in both languages, and Footer combines a settings count with a
 * version string.
 */
namespace Pelderia.Shared.Panel
{
    /// <summary>The few strings the panel's own chrome needs, in English and German.</summary>
    internal static class PanelTexts
    {
        /// <summary>
        /// These are const, so they are compiled into each caller and do not change with the
        /// language.
        /// </summary>
        public const string MenuEntry = "Allfather's";
        public const string Title = "Allfather's";

        /// <summary>
        /// Expression-bodied properties are evaluated on each read, not cached.
        /// </summary>
        public static string Close => German ? "Schliessen" : "Close";
        public static string NoMods => German
            ? "Keine Allfather's-Mod geladen."
            : "No Allfather's mod is loaded.";
        public static string NothingFound => German ? "Nichts gefunden." : "Nothing found.";
        public static string Search => German ? "Suchen …" : "Search …";
        public static string ShowAdvanced => German ? "Erweiterte anzeigen" : "Show advanced";
        public static string Default => German ? "Standard" : "Default";
        public static string DefaultTip => German
            ? "Zurück auf den Standardwert"
            : "Back to the default value";
        public static string On => German ? "an" : "on";
        public static string Off => German ? "aus" : "off";
        public static string NoKey => German ? "keine" : "none";
        public static string PressKey => German ? "Taste drücken …" : "Press a key …";
        public static string PressKeyTip => German
            ? "Die nächste Taste wird übernommen, mit Strg, Umschalt oder Alt dazu. Entf leert, Esc bricht ab."
            : "The next key is taken, with Ctrl, Shift or Alt held alongside. Delete clears, Esc cancels.";
        public static string ShowLog => German ? "Log-Datei zeigen" : "Show log file";

        public static string ShowLogTip => German
            ? "Öffnet den Ordner mit LogOutput.log, die Datei ist markiert - die schickst du, wenn etwas " +
              "nicht klappt. Sie wird bei jedem Spielstart ersetzt: kopieren, bevor du neu startest."
            : "Opens the folder with LogOutput.log, the file selected - that is the one to send when " +
              "something goes wrong. It is replaced every time the game starts: copy it before restarting.";

        /// <summary>
        /// For example, a count of 12 in English gives "12 settings · version " followed by the
        /// version string as passed in.
        /// </summary>
        public static string Footer(int settings, string version)
        {
            return German
                ? settings + " Einstellungen · Version " + version
                : settings + " settings · version " + version;
        }

        /// <summary>
        /// This is true only when a Localization instance exists and its selected language equals
        /// "German" exactly. With no instance, every string falls back to English.
        /// </summary>
        private static bool German
        {
            get
            {
                Localization localization = Localization.instance;
                return localization != null && localization.GetSelectedLanguage() == "German";
            }
        }
    }
}
