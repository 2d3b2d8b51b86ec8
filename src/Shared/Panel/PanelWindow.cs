using System;
using System.Collections.Generic;
using Pelderia.Shared.Ui;
using UnityEngine;

namespace Pelderia.Shared.Panel
{
    /*
     * The settings window, drawn in code - no asset needed. While it is open it
     * takes the place of the game's menu dialog, which is hidden and shown again
     * when the window closes.
     * Everything is drawn at a fixed height and centred, so it looks the same at
     * 1080p and at 4K.
     */
    internal sealed class PanelWindow : MonoBehaviour
    {
        // Everything in this class is laid down for this height and scaled from
        // it, so the window looks the same on a 1080p screen and on a 4K one.
        private const float DesignHeight = 1080f;

        private const float KeyWidth = 300f;
        private const float CellWidth = 112f;
        private const string SearchControl = "afp:search";

        /// <summary>
        /// -1 matches no frame, so HoldsMenu stays false until the first Close.
        /// </summary>
        private static int _closedOnFrame = -1;

        private static PanelWindow _instance;

        private readonly List<Tab> _tabs = new List<Tab>();

        // What the player typed into the search box. One box for all mods.
        private string _search = "";

        private int _selected;
        private Vector2 _scroll;
        private bool _showAdvanced;
        private bool _anyAdvanced;
        private PanelSkin _look;
        private PanelControls _controls;
        private bool _drawFailed;

        public static bool IsOpen { get; private set; }

        /// <summary>True while the window is open, and on the frame it was closed in.</summary>
        public static bool HoldsMenu => IsOpen || _closedOnFrame == Time.frameCount;

        /// <summary>
        /// Creates the window once; it survives scene loads.
        /// </summary>
        public static void Ensure()
        {
            if (_instance != null)
            {
                return;
            }

            GameObject host = new GameObject("Pelderia_Panel");
            DontDestroyOnLoad(host);
            _instance = host.AddComponent<PanelWindow>();
        }

        /*
         * Opens the window over the game's menu. Without Menu.instance and its
         * dialog nothing happens, and neither after drawing has failed once.
         */
        public static void Open()
        {
            if (_instance == null || _instance._drawFailed)
            {
                return;
            }

            Menu menu = Menu.instance;
            if (menu == null || menu.m_menuDialog == null)
            {
                return;
            }

            // Tabs are rebuilt on every open, so entries added since the last open show up.
            _instance.Refresh();

            // The game's own dialog is hidden while the window is up and shown
            // again when it closes.
            menu.m_menuDialog.gameObject.SetActive(false);
            IsOpen = true;
        }

        public static void Close()
        {
            if (!IsOpen)
            {
                return;
            }

            // A number that is still being typed is committed, whichever way we
            // leave.
            if (_instance != null)
            {
                _instance._controls?.Commit();
                _instance._controls?.DropFocus();
            }

            IsOpen = false;
            // HoldsMenu stays true for the rest of this frame, the frame the closing press was
            // made in.
            _closedOnFrame = Time.frameCount;

            // Give the dialog back, if the menu is still there.
            Menu menu = Menu.instance;
            if (menu != null && menu.m_menuDialog != null)
            {
                menu.m_menuDialog.gameObject.SetActive(true);
            }
        }

        /**
         * Leaves without giving the menu dialog back - for when the menu itself
         * is gone. What was being typed is still committed.
         */
        public static void Abandon()
        {
            if (IsOpen && _instance != null)
            {
                _instance._controls?.Commit();
            }

            // Unlike Close, this sets no _closedOnFrame, so HoldsMenu turns false at once, and
            // focus is not dropped.
            IsOpen = false;
        }

        /**
         * Escape or the pad's B button first cancels an edit in progress, then
         * closes the window. If the game's menu goes away underneath, the window
         * leaves with it.
         */
        private void Update()
        {
            if (!IsOpen)
            {
                return;
            }

            Menu menu = Menu.instance;
            // An inactive menu root counts the same as the menu being gone.
            if (menu == null || menu.m_root == null || !menu.m_root.gameObject.activeSelf)
            {
                Abandon();
                return;
            }

            // The backdrop is prepared every frame the window is up.
            PanelBackdrop.Prepare();

            if (ZInput.GetKeyDown(KeyCode.Escape, true) || ZInput.GetButtonDown("JoyButtonB"))
            {
                // Any IMGUI field holding keyboard focus, the search box included, counts as an
                // edit.
                bool edit = _controls != null && (_controls.Busy || GUIUtility.keyboardControl != 0);
                if (edit && _controls != null)
                {
                    // First press gives the edit back, second goes to the
                    // window.
                    _controls.RequestCancel();
                    // The window stays open; only the next press closes it.
                    return;
                }

                Close();
            }
        }

        private void OnGUI()
        {
            if (!IsOpen || _drawFailed)
            {
                return;
            }

            // Drawing changes the matrix and the skin; both are put back
            // afterwards.
            Matrix4x4 matrix = GUI.matrix;
            GUISkin skin = GUI.skin;
            try
            {
                Draw();
            }
            catch (Exception ex)
            {
                // If drawing ever broke every single frame there would be no way
                // left to close the window either. Close it, once, and keep the
                // reason.
                _drawFailed = true;
                PanelLog.Error("The panel could not be drawn and has been closed: " + ex);
                // Nothing here clears _drawFailed, so Open stays refused after this.
                Close();
            }
            finally
            {
                GUI.matrix = matrix;
                GUI.skin = skin;
            }
        }

        /**
         * One tab per loaded mod of ours, taken from the chain loader and sorted
         * by name.
         */
        private void Refresh()
        {
            _tabs.Clear();
            _anyAdvanced = false;

            List<BepInEx.PluginInfo> mods = new List<BepInEx.PluginInfo>();
            foreach (BepInEx.PluginInfo info in BepInEx.Bootstrap.Chainloader.PluginInfos.Values)
            {
                // Without metadata or a live instance there is no Config to read.
                if (info == null || info.Metadata == null || info.Instance == null)
                {
                    continue;
                }

                // Only our own mods, by their GUID prefix.
                if ((info.Metadata.GUID ?? "").StartsWith(PanelHost.GuidPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    mods.Add(info);
                }
            }

            // Case-insensitive by name. List.Sort is not stable, so two mods with the same name
            // have no fixed order.
            mods.Sort((a, b) =>
                string.Compare(a.Metadata.Name, b.Metadata.Name, StringComparison.OrdinalIgnoreCase));

            for (int m = 0; m < mods.Count; m++)
            {
                BepInEx.PluginInfo info = mods[m];
                Tab tab = new Tab { Name = info.Metadata.Name, Version = info.Metadata.Version.ToString() };

                List<LayoutInput> inputs = new List<LayoutInput>();
                foreach (KeyValuePair<BepInEx.Configuration.ConfigDefinition, BepInEx.Configuration.ConfigEntryBase> pair
                         in info.Instance.Config)
                {
                    BepInEx.Configuration.ConfigDefinition definition = pair.Key;
                    BepInEx.Configuration.ConfigEntryBase value = pair.Value;

                    PanelEntry entry = PanelEntry.From(
                        definition, value, "afp:" + m + ":" + tab.Entries.Count);

                    tab.Entries.Add(entry);
                    // Kept in step with Entries: the indices PanelLayout returns in Plain and
                    // Cells address tab.Entries.
                    inputs.Add(new LayoutInput { Section = entry.Section, Key = entry.Key, Order = entry.Order });

                    // Hidden advanced entries do not count, so the toggle appears only when it
                    // would reveal something.
                    if (entry.Advanced && !entry.Hidden)
                    {
                        _anyAdvanced = true;
                    }
                }

                tab.Sections = PanelLayout.Build(inputs);
                _tabs.Add(tab);
            }

            // The selection survives a refresh while it is still in range. With no tabs it becomes
            // 0, and Draw checks the count before indexing.
            if (_selected >= _tabs.Count)
            {
                _selected = 0;
            }

            _scroll = Vector2.zero;
        }

        /**
         * What the window shows right now. With a search, every row that contains
         * it wins - including the advanced ones, or the toggle would have to be
         * switched on before the control could even be looked at. The toggle only
         * decides what is shown when there is no search.
         */
        private bool Shows(PanelEntry entry, string needle)
        {
            if (entry == null || entry.Hidden)
            {
                return false;
            }

            // needle arrives trimmed and lowercased, and Contains is ordinal, so a match needs
            // Searchable to be lowercase as well.
            if (needle.Length > 0)
            {
                return entry.Searchable.Contains(needle);
            }

            return _showAdvanced || !entry.Advanced;
        }

        /// <summary>Rows a tab currently shows, for its label while a search is running.</summary>
        private int CountShown(Tab tab, string needle)
        {
            int shown = 0;
            for (int i = 0; i < tab.Entries.Count; i++)
            {
                if (Shows(tab.Entries[i], needle))
                {
                    shown++;
                }
            }

            return shown;
        }

        private void Draw()
        {
            if (_look == null)
            {
                _look = PanelSkin.Build();
                _controls = new PanelControls(_look);
            }

            // Everything below is laid down for a 1080p screen and scaled from
            // there, so that the window looks the same at 4K as at 1080p.
            float scale = Mathf.Max(1f, Screen.height / DesignHeight);
            float screenWidth = Screen.width / scale;
            float screenHeight = Screen.height / scale;

            // At 1920x1080: width = min(1840, 960) = 960, height = min(1000, 907.2) = 907.2. The
            // 80-unit margin only wins below a height of 500.
            float width = Mathf.Min(screenWidth - 80f, 960f);
            float height = Mathf.Min(screenHeight - 80f, screenHeight * 0.84f);
            Rect window = new Rect(
                (screenWidth - width) / 2f,
                (screenHeight - height) / 2f,
                width,
                height);

            // The backdrop behind the window, in screen pixels: drawn before the
            // matrix is scaled.
            GUI.depth = -100;
            // Scaling by hand turns the design-unit rect back into screen pixels, since the matrix
            // is not set yet.
            PanelBackdrop.Draw(PanelBackdrop.Snap(
                new Rect(window.x * scale, window.y * scale, window.width * scale, window.height * scale)));

            // From here on every GUI call is in design units.
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            GUI.skin = _look.Skin;

            _controls.Begin();

            // Worked out once per frame; an empty needle means no search.
            string needle = (_search ?? "").Trim().ToLowerInvariant();

            GUILayout.BeginArea(
                new Rect(window.x + 34f, window.y + 26f, window.width - 68f, window.height - 50f));

            Header();
            Tabs(needle);

            GUILayout.Space(6f);

            Tab tab = _tabs.Count > 0 ? _tabs[_selected] : null;
            if (tab == null)
            {
                GUILayout.Label(PanelTexts.NoMods, _look.Footnote);
                GUILayout.FlexibleSpace();
            }
            else
            {
                Body(tab, needle);
            }

            GUILayout.Space(10f);
            GUILayout.BeginHorizontal();
            if (tab != null)
            {
                GUILayout.Label(PanelTexts.Footer(tab.Entries.Count, tab.Version), _look.Footnote);
            }

            GUILayout.FlexibleSpace();
            // Shows the log file, so it can be sent along.
            if (GUILayout.Button(
                    new GUIContent(PanelTexts.ShowLog, PanelTexts.ShowLogTip),
                    _look.Small,
                    GUILayout.Height(36f)))
            {
                PanelLogFile.Show();
            }

            GUILayout.Space(10f);
            if (GUILayout.Button(PanelTexts.Close, GUILayout.Width(170f), GUILayout.Height(36f)))
            {
                Close();
            }

            GUILayout.EndHorizontal();
            GUILayout.EndArea();

            _controls.End();
            Tooltip(screenWidth, screenHeight);
        }

        private void Header()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(PanelTexts.Title, _look.Title);
            GUILayout.FlexibleSpace();

            GUILayout.BeginVertical();
            GUILayout.Space(8f);

            GUILayout.BeginHorizontal();
            if (_anyAdvanced)
            {
                if (GUILayout.Button(PanelTexts.ShowAdvanced, _showAdvanced ? _look.SwitchOn : _look.SwitchOff))
                {
                    _showAdvanced = !_showAdvanced;
                }

                GUILayout.Space(10f);
            }

            GUI.SetNextControlName(SearchControl);
            _search = GUILayout.TextField(_search ?? "", GUILayout.Width(260f));
            // The placeholder shows only while the box is empty and unfocused, so it disappears
            // once the player clicks in.
            if (_search.Length == 0 && GUI.GetNameOfFocusedControl() != SearchControl)
            {
                GUI.Label(GUILayoutUtility.GetLastRect(), PanelTexts.Search, _look.Placeholder);
            }

            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }

        private void Tabs(string needle)
        {
            GUILayout.BeginHorizontal();
            for (int i = 0; i < _tabs.Count; i++)
            {
                string caption = _tabs[i].Name;
                if (needle.Length > 0)
                {
                    // What is left under this tab once the search is applied -
                    // zero is how you learn a mod was not meant by the search.
                    caption += " (" + CountShown(_tabs[i], needle) + ")";
                }

                // Clicking the tab already selected changes nothing, so its scroll position is
                // kept.
                if (GUILayout.Button(caption, i == _selected ? _look.TabSelected : _look.Tab) && i != _selected)
                {
                    _selected = i;
                    _scroll = Vector2.zero;
                }

                GUILayout.Space(22f);
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        private void Body(Tab tab, string needle)
        {
            _scroll = GUILayout.BeginScrollView(_scroll, GUILayout.ExpandHeight(true));

            bool any = false;
            for (int s = 0; s < tab.Sections.Count; s++)
            {
                // Only sections after the first one shown get the wider gap above them.
                if (Section(tab, tab.Sections[s], needle, any))
                {
                    any = true;
                }
            }

            if (!any)
            {
                GUILayout.Label(PanelTexts.NothingFound, _look.Footnote);
            }

            GUILayout.EndScrollView();
        }

        /**
         * One section, if it still shows anything. Rows first - a table that has
         * nothing left to come gets no heading and no space around it either, so a
         * search does not leave empty columns floating on their own.
         */
        private bool Section(Tab tab, LayoutSection section, string needle, bool spaceBefore)
        {
            List<PanelEntry> plain = new List<PanelEntry>();
            for (int i = 0; i < section.Plain.Count; i++)
            {
                // Plain holds indices into tab.Entries.
                PanelEntry entry = tab.Entries[section.Plain[i]];
                if (Shows(entry, needle))
                {
                    plain.Add(entry);
                }
            }

            List<LayoutLine> lines = new List<LayoutLine>();
            for (int i = 0; i < section.Table.Lines.Count; i++)
            {
                LayoutLine line = section.Table.Lines[i];
                if (LineShows(tab, line, needle))
                {
                    lines.Add(line);
                }
            }

            if (plain.Count == 0 && lines.Count == 0)
            {
                return false;
            }

            GUILayout.Space(spaceBefore ? 16f : 2f);
            GUILayout.Label(section.Name, _look.Section);

            for (int i = 0; i < plain.Count; i++)
            {
                _controls.Row(plain[i], KeyWidth);
            }

            if (lines.Count > 0)
            {
                Table(tab, section.Table, lines);
            }

            return true;
        }

        /**
         * A table line the search cleared. Naming the line shows all of it: the
         * row is the whole point of it, and hiding half the cells would leave
         * exactly the blanks the search was supposed to be filtering.
         */
        private bool LineShows(Tab tab, LayoutLine line, string needle)
        {
            // A name match needs a search; with no search only the cells decide.
            if (needle.Length > 0 && line.Name.ToLowerInvariant().Contains(needle))
            {
                return true;
            }

            for (int i = 0; i < line.Cells.Length; i++)
            {
                // A negative index marks an empty cell; Table draws it as a null cell.
                if (line.Cells[i] >= 0 && Shows(tab.Entries[line.Cells[i]], needle))
                {
                    return true;
                }
            }

            return false;
        }

        private void Table(Tab tab, LayoutTable table, List<LayoutLine> lines)
        {
            GUILayout.Space(4f);

            GUILayout.BeginHorizontal();
            GUILayout.Label("", _look.Column, GUILayout.Width(KeyWidth));
            for (int c = 0; c < table.Columns.Count; c++)
            {
                GUILayout.Label(table.Columns[c], _look.Column, GUILayout.Width(CellWidth));
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            for (int i = 0; i < lines.Count; i++)
            {
                LayoutLine line = lines[i];

                // Stripes follow the position among the lines still shown, so a filtered table
                // still alternates evenly.
                GUILayout.BeginHorizontal(i % 2 == 0 ? _look.Stripe : GUIStyle.none);
                GUILayout.Label(line.Name, _look.Key, GUILayout.Width(KeyWidth));
                for (int c = 0; c < line.Cells.Length; c++)
                {
                    int index = line.Cells[c];
                    _controls.Cell(index < 0 ? null : tab.Entries[index], CellWidth);
                }

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
        }

        /// <summary>
        /// The tooltip of whatever control the mouse is over. Drawn last, so it is
        /// always on top, and moved so that it stays on the screen.
        /// </summary>
        private void Tooltip(float screenWidth, float screenHeight)
        {
            string text = GUI.tooltip;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            GUIContent content = new GUIContent(text);
            // 440 is the tooltip's fixed width, used both to measure its height and to draw it.
            float height = _look.Tooltip.CalcHeight(content, 440f);

            Vector2 mouse = Event.current.mousePosition;
            // The box ends at least 8 units inside the right edge: with screenWidth 1920 and
            // mouse.x 1800, x = min(1818, 1472) = 1472.
            float x = Mathf.Min(mouse.x + 18f, screenWidth - 440f - 8f);
            float y = mouse.y + 22f;
            if (y + height > screenHeight - 8f)
            {
                // Not room below the pointer - above it, so nothing of the
                // tooltip is cut off at the foot of the screen.
                y = mouse.y - height - 10f;
            }

            GUI.Box(new Rect(x, y, 440f, height), content, _look.Tooltip);
        }

        /// <summary>One mod's page: its entries and how they are grouped.</summary>
        private sealed class Tab
        {
            public string Name;
            public string Version;
            public readonly List<PanelEntry> Entries = new List<PanelEntry>();

            /// <summary>The group order of this tab's rows, computed against its entries.</summary>
            public List<LayoutSection> Sections;
        }
    }
}
