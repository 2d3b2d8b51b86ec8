/*
 * Binds every setting of the chest to the BepInEx config file and keeps each entry in a public
 * static field, so other code reads the current value through .Value. Bind is the only place the
 * fields are assigned, and the plugin's Awake calls it once at start-up. Until then every field is
 * null. Along the way Bind moves a logging switch from an old section over to DetailedLog and
 * deletes the old entry. It also pushes the chosen language into Texts, both now and on every
 * later change.
 */
using BepInEx.Configuration;

namespace TallaTro
{
    /// <summary>Own config file sections, watched by our own settings panel.</summary>
    public static class ModConfig
    {
        /// <summary>
        /// Each field stays null until Bind assigns it, so any read that runs before Bind would
        /// fail.
        /// </summary>
        public static ConfigEntry<bool> Enabled;
        /// <summary>
        /// Of these entries only Language gets a SettingChanged handler in this file.
        /// </summary>
        public static ConfigEntry<ModLanguage> Language;
        public static ConfigEntry<string> BasePrefab;
        public static ConfigEntry<int> Width;
        public static ConfigEntry<int> Height;
        public static ConfigEntry<int> Cost;
        public static ConfigEntry<bool> AutoSort;
        /// <summary>
        /// The plugin's Update waits Mathf.Max(1, this) seconds between upkeep passes, so 0 or a
        /// negative value behaves as one second.
        /// </summary>
        public static ConfigEntry<float> UpkeepSeconds;
        public static ConfigEntry<float> Radius;
        public static ConfigEntry<bool> ShowCounter;
        public static ConfigEntry<bool> ShowRange;
        public static ConfigEntry<bool> GroundPickup;
        public static ConfigEntry<float> GroundGraceSeconds;
        public static ConfigEntry<bool> TakeHomeless;
        public static ConfigEntry<int> KeepFreeSlots;
        public static ConfigEntry<bool> DetailedLog;

        public static void Bind(ConfigFile cfg)
        {
            // The section and key together name the entry in the file; changing either makes Bind
            // look up a different entry, and the player's saved value is no longer read.
            Enabled = cfg.Bind(
                "1 - General", "Enabled", true,
                "Master switch. Off, the chest is still there and still opens - the button simply does nothing. / "
                + "Hauptschalter. Aus heisst: die Truhe steht und oeffnet weiterhin, der Knopf tut nur nichts mehr.");

            Language = cfg.Bind(
                "1 - General", "Language", ModLanguage.Game,
                "Which language the chest speaks. Game follows Valheim. / "
                + "Welche Sprache die Truhe spricht. Game folgt Valheim.");

            BasePrefab = cfg.Bind(
                "2 - Chest", "BasePrefab", "piece_chest",
                "The game piece the chest is copied from - its looks, nothing else. piece_chest is the reinforced one. "
                + "Change it if you would rather have a different chest standing there. / "
                + "Das Spielbauteil, von dem die Truhe kopiert wird - nur das Aussehen. piece_chest ist die verstaerkte Truhe. "
                + "Aendern, wenn dort lieber eine andere stehen soll.");
            // No entry here is given an AcceptableValueRange, so whatever number of the right type
            // the file holds comes through unchanged.
            Width = cfg.Bind(
                "2 - Chest", "Width", 8,
                "Slots across. Eight by four is twice a reinforced chest, which is about one trip home. / "
                + "Plaetze in der Breite. Acht mal vier ist doppelt so viel wie eine verstaerkte Truhe, also ungefaehr ein Heimweg.");
            Height = cfg.Bind(
                "2 - Chest", "Height", 4, "Slots down. / Plaetze in der Hoehe.");
            Cost = cfg.Bind(
                "2 - Chest", "Cost", 20, "Wood to build one. / Holz zum Bauen.");

            AutoSort = cfg.Bind(
                "3 - Sorting", "AutoSort", true,
                "Look after the chest without being asked: sweep the ground if that is on, and hand everything out. "
                + "Off, nothing moves until somebody presses the button. / "
                + "Sich ungefragt um die Truhe kuemmern: den Boden einsammeln, falls eingeschaltet, und alles verteilen. "
                + "Aus heisst: es bewegt sich nichts, bis jemand den Knopf drueckt.");
            UpkeepSeconds = cfg.Bind(
                "3 - Sorting", "UpkeepSeconds", 5f,
                "Seconds between two unattended passes, for both halves. / "
                + "Sekunden zwischen zwei unbeaufsichtigten Durchgaengen, fuer beide Haelften.");
            Radius = cfg.Bind(
                "3 - Sorting", "Radius", 20f,
                "How far the chest reaches, in metres, as a sphere - so a cellar two floors down counts. / "
                + "Wie weit die Truhe reicht, in Metern, als Kugel - ein Keller zwei Etagen tiefer zaehlt also dazu.");
            ShowCounter = cfg.Bind(
                "3 - Sorting", "ShowCounter", true,
                "Show on the chest how much it has sorted and how much found no home. / "
                + "Auf der Truhe anzeigen, wie viel sie sortiert hat und wie viel keine Kiste fand.");
            ShowRange = cfg.Bind(
                "3 - Sorting", "ShowRange", false,
                "Draw the chest's reach as a wireframe sphere while you stand near it. "
                + "Three circles, not one: the reach is a sphere, so a cellar below counts and the shape has to say so. "
                + "For setting up; off the rest of the time. / "
                + "Die Reichweite als Drahtkugel zeichnen, solange du in der Naehe stehst. "
                + "Drei Kreise, nicht einer: die Reichweite ist eine Kugel, ein Keller darunter zaehlt also dazu, und die Form soll das sagen. "
                + "Zum Einrichten; sonst aus.");

            // The key in the file differs from the field name: PickUpFromGround in the file,
            // GroundPickup in code.
            GroundPickup = cfg.Bind(
                "4 - Ground", "PickUpFromGround", false,
                "When the button is pressed, also pick up what is lying on the ground within "
                + "reach, whoever dropped it. Off by default: a chest that empties the floor "
                + "is a surprise the first time it happens. / "
                + "Beim Druecken des Knopfes auch aufheben, was in Reichweite auf dem Boden liegt, egal wer es fallen liess. "
                + "Standardmaessig aus: eine Truhe, die den Boden leerraeumt, ueberrascht beim ersten Mal.");
            // Stored under the key GraceSeconds, not GroundGraceSeconds.
            GroundGraceSeconds = cfg.Bind(
                "4 - Ground", "GraceSeconds", 8f,
                "How long a thing must have lain there before the chest will take it. "
                + "Somebody putting something down for somebody else should have a moment to do it. / "
                + "Wie lange etwas gelegen haben muss, bevor die Truhe es nimmt. "
                + "Wer etwas fuer jemanden hinlegt, soll einen Moment dafuer haben.");
            TakeHomeless = cfg.Bind(
                "4 - Ground", "TakeHomeless", true,
                "Take in things from the ground that no chest keeps, instead of leaving them "
                + "lying there. They wait in the sorting chest, in plain sight, and move on by "
                + "themselves the moment you store one of their kind somewhere. / "
                + "Sachen vom Boden, die keine Kiste fuehrt, hereinnehmen, statt sie liegen zu lassen. "
                + "Sie warten sichtbar in der Sammeltruhe und wandern von selbst weiter, "
                + "sobald du von der Sorte irgendwo etwas einlagerst.");
            KeepFreeSlots = cfg.Bind(
                "4 - Ground", "KeepFreeSlots", 8,
                "Slots the chest never fills with homeless things, so there is always room to "
                + "empty your pack into it. A full sorting chest can take nothing at all - "
                + "not even wood with an empty wood chest beside it. / "
                + "Plaetze, die die Truhe nie mit Heimatlosem belegt, damit immer Raum bleibt, den Rucksack auszukippen. "
                + "Eine volle Sammeltruhe kann gar nichts mehr aufnehmen -- auch kein Holz, fuer das nebenan eine leere Holzkiste steht.");

            // The old switch has to be read and removed before DetailedLog is bound, and its value
            // is applied after that Bind so it overrides whatever the new entry loaded from the
            // file.
            bool? oldVerbose = TakeOldSwitch(cfg, "5 - Debug", "Verbose");
            DetailedLog = cfg.Bind(
                "5 - Log", "DetailedLog", false,
                "Writes everything the chest does into the log file: what it picked up, what it left lying and why. "
                + "Turn it on when something does not go where it should and you want to send the log; leave it off otherwise, it writes a lot. "
                + "Problems are written either way. The button at the bottom of the Allfather's window shows where the file is. / "
                + "Schreibt alles, was die Truhe tut, in die Log-Datei: was sie aufgesammelt hat, was liegen blieb und warum. "
                + "Einschalten, wenn etwas nicht dort landet, wo es soll, und du das Log schicken willst; sonst aus lassen, es schreibt viel. "
                + "Probleme werden so oder so geschrieben. Der Knopf unten im Allfather's-Fenster zeigt, wo die Datei liegt.");
            // Null when the old entry was absent or held text that bool.TryParse rejects;
            // DetailedLog then keeps its own value. For example, an old "True" turns detailed
            // logging on even if DetailedLog was saved as false.
            if (oldVerbose.HasValue)
            {
                DetailedLog.Value = oldVerbose.Value;
            }

            // The handler keeps Texts following later changes, for example from the settings
            // panel. It is attached after the value was loaded, so it has not run for that value,
            // which is why the next line sets it by hand. Calling Bind twice would add a second
            // handler.
            Language.SettingChanged += (sender, args) => Texts.Setting = Language.Value;
            Texts.Setting = Language.Value;
        }

        /// <summary>
        /// Reads a switch left behind by an older version and removes its
        /// definition from the file again. Returns what the old entry said, or
        /// nothing if it could not be parsed.
        /// </summary>
        private static bool? TakeOldSwitch(ConfigFile cfg, string section, string key)
        {
            ConfigDefinition definition = new ConfigDefinition(section, key);
            // Bind with an empty default finds the stored text if the file has the key. If not, it
            // creates the entry with "", which TryParse then rejects. The ?? and Trim cover a null
            // value and surrounding spaces, so " true " still reads as true.
            ConfigEntry<string> old = cfg.Bind(definition, "");
            string text = (old.Value ?? "").Trim();
            // Remove drops the temporary string entry straight away, so only DetailedLog is left
            // carrying this setting.
            cfg.Remove(definition);

            // bool.TryParse ignores case, so "True" and "false" parse, while "1" or "yes" give
            // null.
            return bool.TryParse(text, out bool parsed) ? parsed : null;
        }
    }
}
