/*
 * Runs each job of the plugin end to end on a booted game world. The WorldTest base boots the game
 * before every fact, and Boot can restart it with a given config text. Each fact places a sorting
 * chest (the hub) and plain chests, changes ModConfig values, presses GUI buttons through Press or
 * World.Click, and moves time on with Engine.Frame. It then checks chest contents, the last
 * on-screen message, the log file and the config file. Some facts read the ZDO integer under
 * StateKey directly to see what a chest publishes about being open.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using HarmonyLib;
using Pelderia.Shared.Ui;
using StandIn;
using TallaTro.Chest;
using UnityEngine;
using Xunit;

namespace TallaTro.Tests
{
    /// <summary>Each job of the mod, through the plugin as the stand-in chainloader loads it.</summary>
    public class JobTests : WorldTest
    {
        /// <summary>
        /// The tests read and write this ZDO key directly. Upkeep leaves 1 on a plain chest after a
        /// tick and after the chest is closed, and 2 while it is shown in the inventory GUI. When
        /// another owner has written 2, the chest counts as in use.
        /// </summary>
        private const string StateKey = "quabevan_ac_state";

        /// <summary>
        /// The Hammer item prefab's build-piece table, read again on each access so that it
        /// reflects whatever the latest Boot registered.
        /// </summary>
        private static PieceTable HammerTable
        {
            get { return ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces; }
        }

        [Fact]
        public void Load_WritesTheSections_MovesTheOldVerboseSwitch_AndPatchesUntilDestroyed()
        {
            // Boots with an old config whose [5 - Debug] Verbose switch must come back as
            // DetailedLog = true, with every Verbose key gone from the file.
            Boot("[5 - Debug]\nVerbose = true\n");

            string config = File.ReadAllText(ConfigPath);
            foreach (string section in new[] { "[1 - General]", "[2 - Chest]", "[3 - Sorting]", "[4 - Ground]", "[5 - Log]" })
                Assert.Contains(section, config);
            Assert.Contains("DetailedLog = true", config);
            Assert.DoesNotContain("Verbose", config);
            // While the plugin is loaded, its GUID must be among the Harmony owners of the
            // Container.Awake patch.
            MethodBase awake = AccessTools.Method(typeof(Container), nameof(Container.Awake));
            Assert.Contains(TallaTroPlugin.ModGuid, Harmony.GetPatchInfo(awake).Owners);

            // Placing a hub registers it; leaving the world and running one frame must empty the
            // registry again.
            Hub(Vector3.zero);
            Assert.Equal(1, ContainerRegistry.Count);
            World.Leave();
            Engine.Frame();
            Assert.Equal(0, ContainerRegistry.Count);

            // After Engine.Reset the plugin's GUID must be gone from the owners. GetPatchInfo can
            // return null once no patch is left, so the ?. and the empty array keep the assert
            // from throwing.
            Engine.Reset();
            Assert.DoesNotContain(TallaTroPlugin.ModGuid, (IEnumerable<string>)Harmony.GetPatchInfo(awake)?.Owners ?? new string[0]);
        }

        [Fact]
        public void Build_TheHammerOffersThePieceOnce_AndOnlyItIsOurs()
        {
            // After 2.5 seconds of frames the table must hold exactly one piece, costing 20 wood
            // and named Allfather's Chest.
            Engine.Frame(2.5f);

            GameObject offered = Assert.Single(HammerTable.m_pieces);
            Piece piece = offered.GetComponent<Piece>();
            Assert.Equal("Allfather's Chest", piece.m_name);
            Piece.Requirement cost = Assert.Single(piece.m_resources);
            Assert.Equal("$item_wood", cost.m_resItem.m_itemData.m_shared.m_name);
            Assert.Equal(20, cost.m_amount);

            // The placed piece must give a container with 8 * 4 = 32 empty slots. IsOurs must
            // accept it and reject a plain chest and null.
            Container hub = World.Place(offered.name, Vector3.zero).GetComponent<Container>();
            Assert.Equal(8 * 4, hub.GetInventory().GetEmptySlots());
            Assert.True(SortingChestPiece.IsOurs(hub));
            Assert.False(SortingChestPiece.IsOurs(Chest(Vector3.zero, null, 0)));
            Assert.False(SortingChestPiece.IsOurs(null));
        }

        [Fact]
        public void Build_AnUnknownBasePrefabIsLoggedOnce_AndNothingIsBuilt()
        {
            // With a base prefab name that does not exist, the Hammer offers nothing, and exactly
            // one log line quotes the name across 2.5 s of frames.
            Boot("[2 - Chest]\nBasePrefab = piece_nowhere\n");
            Engine.Frame(2.5f);

            Assert.Empty(HammerTable.m_pieces);
            Assert.Single(Log.Split('\n').Where(line => line.Contains("'piece_nowhere'")));
        }

        [Fact]
        public void Sort_TopsUpAndAddsStacksInChestsThatKeepTheItem_AndSaysWhatFoundNoChest()
        {
            Container hub = Hub(Vector3.zero);
            Container wood = Chest(new Vector3(3f, 0f, 0f), "Wood", 10);
            Container stone = Chest(new Vector3(0f, 5f, 4f), "Stone", 5);
            World.Give(hub, "Wood", 30);
            World.Give(hub, "Stone", 50);
            World.Give(hub, "Stone", 10);
            World.Give(hub, "Resin", 7);
            // A plain chest has no Sort button, so Press returns false and nothing moves before
            // the hub is sorted.
            Assert.False(Press(wood, "Sort"));

            // Wood 30 goes to the wood chest: 10 + 30 gives Wood x40. Stone 50 + 10 goes to the
            // stone chest: 45 tops its 5 up to 50 and a new stack takes the other 15. That makes
            // 30 + 60 = 90 sorted, while Resin x7 has no chest keeping it and stays in the hub.
            Assert.True(Press(hub, "Sort"));

            Assert.Equal("Sorted 90, 7 with nowhere to go", LastMessage);
            Assert.Equal("Resin x7", World.Contents(hub));
            Assert.Equal("Wood x40", World.Contents(wood));
            Assert.Equal("Stone x50, Stone x15", World.Contents(stone));
        }

        [Fact]
        public void Sort_SkipsChestsInAWagonPrivateSortingOutOfReachOrInUse()
        {
            // Every chest here holds Wood x1 and must be passed over: the one with a Vagon set,
            // the private one, a second hub, the one at 21 units (past the default Radius of 20),
            // and the one set in use. The stone chest at 5 keeps no wood, so all 10 wood stays in
            // the hub.
            Container hub = Hub(Vector3.zero);
            Container wagon = Chest(new Vector3(1f, 0f, 0f), "Wood", 1);
            wagon.m_wagon = wagon.gameObject.AddComponent<Vagon>();
            Container closed = Chest(new Vector3(2f, 0f, 0f), "Wood", 1);
            closed.m_privacy = Container.PrivacySetting.Private;
            Container other = Hub(new Vector3(3f, 0f, 0f));
            World.Give(other, "Wood", 1);
            Container far = Chest(new Vector3(21f, 0f, 0f), "Wood", 1);
            Container open = Chest(new Vector3(4f, 0f, 0f), "Wood", 1);
            open.SetInUse(true);
            Chest(new Vector3(5f, 0f, 0f), "Stone", 1);
            World.Give(hub, "Wood", 10);

            Press(hub, "Sort");

            Assert.Equal("Sorted 0, 10 with nowhere to go", LastMessage);
            Assert.Equal("Wood x10", World.Contents(hub));
            foreach (Container chest in new[] { wagon, closed, other, far, open })
                Assert.Equal("Wood x1", World.Contents(chest));
        }

        [Fact]
        public void Sort_WithEnabledOff_TheClickMovesNothing()
        {
            Container hub = Hub(Vector3.zero);
            Container wood = Chest(new Vector3(3f, 0f, 0f), "Wood", 10);
            World.Give(hub, "Wood", 5);
            // With Enabled off the Sort click still lands, but it reports "Nothing to sort." and
            // both chests keep their contents.
            ModConfig.Enabled.Value = false;

            Press(hub, "Sort");

            Assert.Equal("Nothing to sort.", LastMessage);
            Assert.Equal("Wood x5", World.Contents(hub));
            Assert.Equal("Wood x10", World.Contents(wood));
        }

        [Fact]
        public void Pause_KeepsTheStacksForEverybody_AndAGuestCannotResume()
        {
            Container hub = Hub(Vector3.zero);
            Container wood = Chest(new Vector3(3f, 0f, 0f), "Wood", 10);
            World.Give(hub, "Wood", 5);

            // While paused, the Sort button is no longer offered. Three 5.5 s upkeep ticks with
            // the GUI hidden move nothing.
            Assert.True(Press(hub, "Pause hand-out"));
            Assert.Equal("Hand-out paused: the chest keeps what is in it.", LastMessage);
            Assert.False(World.Click("Sort"));
            InventoryGui.instance.Hide();
            for (int i = 0; i < 3; i++) Engine.Frame(5.5f);
            Assert.Equal("Wood x5", World.Contents(hub));
            Assert.Equal("Wood x10", World.Contents(wood));

            // Peer 2 now owns the hub's ZDO. The Resume click lands, but the button still reads
            // Resume and the hover line still says paused, so the pause holds for this guest.
            World.AddPeer(2L, "Sigrun", new Vector3(50f, 0f, 0f));
            hub.m_nview.GetZDO().SetOwner(2L);
            Assert.True(Press(hub, "Resume hand-out"));
            Assert.NotNull(World.Button("Resume hand-out"));
            Assert.Equal("Handing out is paused", hub.GetHoverText().Split('\n')[0]);
        }

        [Fact]
        public void Upkeep_HandsOutOnlyWhenAutoSortIsOn_AfterOneTickOfOwnership_AndPublishesOpenClosed()
        {
            Container hub = Hub(Vector3.zero);
            Container wood = Chest(new Vector3(3f, 0f, 0f), "Wood", 10);
            World.Give(hub, "Wood", 5);
            // With AutoSort off, two 5.5 s ticks hand out nothing.
            ModConfig.AutoSort.Value = false;
            Engine.Frame(5.5f);
            Engine.Frame(5.5f);
            Assert.Equal("Wood x5", World.Contents(hub));

            // The first tick after AutoSort is turned on still moves nothing, but the wood chest
            // already publishes 1.
            ModConfig.AutoSort.Value = true;
            Engine.Frame(5.5f);
            Assert.Equal("Wood x5", World.Contents(hub));
            Assert.Equal(1, wood.m_nview.GetZDO().GetInt(StateKey));
            // While the hub is shown in the GUI a tick moves nothing. After it is hidden, the next
            // tick moves all 5 wood, for Wood x15.
            InventoryGui.instance.Show(hub);
            Engine.Frame(5.5f);
            Assert.Equal("Wood x5", World.Contents(hub));
            InventoryGui.instance.Hide();
            Engine.Frame(5.5f);
            Assert.Equal("nothing", World.Contents(hub));
            Assert.Equal("Wood x15", World.Contents(wood));

            // Opening the wood chest publishes 2, and closing it publishes 1 again.
            InventoryGui.instance.Show(wood);
            Assert.Equal(2, wood.m_nview.GetZDO().GetInt(StateKey));
            InventoryGui.instance.Hide();
            Assert.Equal(1, wood.m_nview.GetZDO().GetInt(StateKey));
        }

        [Fact]
        public void Ground_OldDropsGoToTheirChestOrTheHub_FreshOnesStay_AndTheLogSaysWhy()
        {
            // AutoSort is off so that only the Sort press moves things.
            ModConfig.AutoSort.Value = false;
            ModConfig.GroundPickup.Value = true;
            ModConfig.DetailedLog.Value = true;
            Container hub = Hub(Vector3.zero);
            Container wood = Chest(new Vector3(3f, 0f, 0f), "Wood", 1);
            // The two drops near the hub age through the 9 s frame. The wood at 40 units is out of
            // reach, and the resin is dropped after the wait, so it is fresh.
            World.Drop("Wood", 5, new Vector3(1f, 0f, 1f));
            World.Drop("Stone", 4, new Vector3(1f, 0f, -1f));
            World.Drop("Wood", 2, new Vector3(40f, 0f, 0f));
            Engine.Frame(9f);
            World.Drop("Resin", 3, new Vector3(0f, 0f, 2f));

            Press(hub, "Sort");

            // Wood 1 + 5 gives Wood x6 in the wood chest. No chest keeps stone, so it goes to the
            // hub. The far wood and the fresh resin stay on the ground, in this order. The log
            // counts only the fresh resin, so the far drop is not reported as left behind.
            Assert.Equal("Wood x6", World.Contents(wood));
            Assert.Equal("Stone x4", World.Contents(hub));
            Assert.Equal(new[] { "$item_wood", "$item_resin" }, ItemDrop.s_instances.Select(d => d.m_itemData.m_shared.m_name));
            Assert.Contains("1 thing(s) left on the ground near (0, 0): 1 dropped too recently.", Log);
        }

        [Fact]
        public void Ground_AHubWithNoSlotToSpareLeavesHomelessThingsLying()
        {
            ModConfig.AutoSort.Value = false;
            ModConfig.GroundPickup.Value = true;
            ModConfig.DetailedLog.Value = true;
            // KeepFreeSlots 32 equals all 32 slots of the hub. Reserve.HasRoom(32, 32) is false,
            // so the homeless stone cannot go into the hub.
            ModConfig.KeepFreeSlots.Value = 32;
            Container hub = Hub(Vector3.zero);
            Chest(new Vector3(3f, 0f, 0f), "Wood", 1);
            World.Drop("Stone", 4, new Vector3(1f, 0f, -1f));
            Engine.Frame(9f);

            Press(hub, "Sort");

            Assert.Equal("nothing", World.Contents(hub));
            // The stone drop is the one item left lying, and the log gives the reason together
            // with the kind.
            Assert.Single(ItemDrop.s_instances);
            Assert.Contains("1 no chest keeps them; the sorting chest has no slot to spare (KeepFreeSlots). Kinds: Stone.", Log);
        }

        [Fact]
        public void Hover_ShowsIdleThenTheCountsThenPaused_AndNothingWhenOff()
        {
            Container hub = Hub(Vector3.zero);
            Chest(new Vector3(3f, 0f, 0f), "Wood", 1);
            World.Give(hub, "Wood", 4);
            World.Give(hub, "Resin", 2);
            // Before any sort, the first hover line says nothing has been sorted and the piece
            // name follows.
            Assert.StartsWith("Nothing sorted yet\nAllfather's Chest", hub.GetHoverText());

            Press(hub, "Sort");
            // The 4 wood reached the wood chest and the 2 resin have no chest, which gives the two
            // session counts.
            Assert.StartsWith("4 sorted this session, 2 waiting for a chest\n", hub.GetHoverText());

            World.Click("Pause hand-out");
            Assert.StartsWith("Handing out is paused\n", hub.GetHoverText());

            // With ShowCounter off, the counter line is dropped and the hover text starts with the
            // piece name.
            ModConfig.ShowCounter.Value = false;
            Assert.StartsWith("Allfather's Chest\n", hub.GetHoverText());
        }

        [Fact]
        public void InUse_ChestsOpenHereSaidOpenOrWithTheirOwnerAtThemAreSkipped_AndTheLogNamesWho()
        {
            ModConfig.DetailedLog.Value = true;
            ModConfig.AutoSort.Value = false;
            Container hub = Hub(Vector3.zero);
            // Three of the chests are in use in different ways. The first is set in use locally.
            // The second is owned by peer 2 (Sigrun, 90 units away), which wrote 2 under StateKey.
            // The third is owned by peer 3 (Bjorn), who stands 1 unit from it. The free chest at 6
            // has no other owner, so it takes all 10 wood, and each skip is logged with its
            // reason.
            Container here = Chest(new Vector3(1f, 0f, 0f), "Wood", 1);
            here.SetInUse(true);
            Container said = Chest(new Vector3(2f, 0f, 0f), "Wood", 1);
            said.m_nview.GetZDO().SetOwner(2L);
            said.m_nview.GetZDO().Set(StateKey, 2);
            Container standing = Chest(new Vector3(3f, 0f, 0f), "Wood", 1);
            standing.m_nview.GetZDO().SetOwner(3L);
            Container free = Chest(new Vector3(6f, 0f, 0f), "Wood", 1);
            World.AddPeer(2L, "Sigrun", new Vector3(90f, 0f, 0f));
            World.AddPeer(3L, "Bjorn", new Vector3(4f, 0f, 0f));
            World.Give(hub, "Wood", 10);

            Press(hub, "Sort");

            Assert.Equal("Wood x11", World.Contents(free));
            foreach (Container chest in new[] { here, said, standing })
                Assert.Equal("Wood x1", World.Contents(chest));
            Assert.Contains("skipping Reinforced chest - in use by us", Log);
            Assert.Contains("skipping Reinforced chest - in use by Sigrun (says so)", Log);
            Assert.Contains("skipping Reinforced chest - in use by Bjorn (standing by it)", Log);
        }

        [Fact]
        public void ShowRange_DrawsThreeCirclesOfTheRadius_OnlyWhileOnAndNear()
        {
            // The hub stands at (2, 0, 0), and the circles are checked against Radius 12. With
            // ShowRange still off, no active LineRenderer may exist.
            Container hub = Hub(new Vector3(2f, 0f, 0f));
            ModConfig.Radius.Value = 12f;
            Engine.Frame(2.5f);
            Assert.Empty(hub.GetComponentsInChildren<LineRenderer>(false));

            ModConfig.ShowRange.Value = true;
            Engine.Frame(2.5f);
            LineRenderer[] circles = hub.GetComponentsInChildren<LineRenderer>(false);
            // Three looped circles must appear. Each one must have every point 12 from the origin,
            // which holds only for positions measured from the circle's centre.
            Assert.Equal(3, circles.Length);
            var planes = new HashSet<string>();
            foreach (LineRenderer circle in circles)
            {
                Assert.True(circle.loop);
                // The point at positionCount / 8 lies 45 degrees around, so two of its coordinates
                // are non-zero and the one zero coordinate names the circle's plane. The first
                // point could have two zeros.
                Vector3 slant = circle.GetPosition(circle.positionCount / 8);
                planes.Add(slant.x == 0f ? "yz" : slant.y == 0f ? "xz" : slant.z == 0f ? "xy" : "none");
                for (int i = 0; i < circle.positionCount; i++)
                    Assert.Equal(12f, circle.GetPosition(i).magnitude, 3);
            }
            Assert.Equal(new[] { "xy", "xz", "yz" }, planes.OrderBy(p => p));

            // With the player moved to 40 units away, the circles are removed on the next frame.
            Player.m_localPlayer.transform.position = new Vector3(40f, 0f, 0f);
            Engine.Frame(2.5f);
            Assert.Empty(hub.GetComponentsInChildren<LineRenderer>(false));
        }

        [Fact]
        public void Language_EnglishDeutschAndTheGames_WithEnglishForAMissingGermanKey()
        {
            Container hub = Hub(Vector3.zero);
            Chest(new Vector3(3f, 0f, 0f), "Wood", 1);
            World.Give(hub, "Wood", 3);
            Press(hub, "Sort");
            // By default the English text is used.
            Assert.Equal("Sorted 3", LastMessage);

            // With the game set to German the mod follows it. Setting the config Language to
            // English overrides the game.
            Localization.instance.SetLanguage("German");
            World.Give(hub, "Wood", 2);
            World.Click("Sort");
            Assert.Equal("2 sortiert", LastMessage);
            ModConfig.Language.Value = ModLanguage.English;
            World.Give(hub, "Wood", 1);
            World.Click("Sort");
            Assert.Equal("Sorted 1", LastMessage);

            // After the reboot no plain chest exists near the new hub, so the 1 wood has nowhere
            // to go and the German "nothing" text appears.
            Boot("[1 - General]\nLanguage = Deutsch\n");
            hub = Hub(Vector3.zero);
            World.Give(hub, "Wood", 1);
            Assert.True(Press(hub, "Sortieren"));
            Assert.Equal("Nichts zu sortieren.", LastMessage);

            // The private static Tables field is reached by reflection so that one German key can
            // be removed. Two clicks must fall back to English and log the missing key only once.
            var tables = (Dictionary<string, Dictionary<string, string[]>>)typeof(Texts)
                .GetField("Tables", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            tables["de"].Remove("message.none");
            World.Click("Sortieren");
            World.Click("Sortieren");
            Assert.Equal("Nothing to sort.", LastMessage);
            Assert.Single(Log.Split('\n').Where(line => line.Contains("Text 'message.none' is missing from de.json, using en.")));
        }

        [Fact]
        public void SettingsWindow_OpensFromTheEscapeMenu_ChangesTheConfig_AndEscapeGivesTheMenuBack()
        {
            Menu menu = Menu.instance;
            // The mod's menu entry must sit directly below the game's Settings button.
            Transform entry = menu.m_menuDialog.Find("Pelderia_MenuButton");
            Assert.Equal(menu.m_settingsButton.transform.GetSiblingIndex() + 1, entry.GetSiblingIndex());

            Engine.Press(KeyCode.Escape);
            Engine.Frame();
            // After Escape opens the menu, moving down from Settings selects the entry.
            Assert.Equal(entry.GetComponent<UnityEngine.UI.Button>(), menu.m_settingsButton.navigation.selectOnDown);
            Assert.True(World.Click("Allfather's"));
            Engine.Frame();
            Assert.False(menu.m_menuDialog.gameObject.activeSelf);
            // Opening the window hides the menu dialog. It shows one Allfather's button and the
            // five section labels in order. "Label: " is 7 characters, so index 7 is the first
            // letter of a label, and a space at index 8 keeps only labels made of one digit and a
            // space.
            Assert.Single(Gui.Shown.Where(shown => shown.StartsWith("Button: Allfather's")));
            Assert.Contains("Button: Allfather's Chest", Gui.Shown);
            Assert.Equal(new[] { "1 - General", "2 - Chest", "3 - Sorting", "4 - Ground", "5 - Log" },
                Gui.Shown.Where(shown => shown.StartsWith("Label: ") && shown[7] >= '1' && shown[7] <= '5' && shown[8] == ' ').Select(shown => shown.Substring(7)));

            // The "on" toggle turns Enabled off and writes the change to the config file. Default
            // restores true.
            Gui.Click("on", "Enabled");
            Engine.Frame();
            Assert.False(ModConfig.Enabled.Value);
            Assert.Contains("Enabled = false", File.ReadAllText(ConfigPath));
            Gui.Click("Default", "Enabled");
            Engine.Frame();
            Gui.Click("Show log file");
            Engine.Frame();
            Assert.True(ModConfig.Enabled.Value);
            Assert.Contains("Showed the log file: " + Path.Combine(Root, "LogOutput.log"), Log);

            // "abc" is no number. After Return, Radius keeps 20 and the refusal is logged.
            Gui.Type("Radius", "abc");
            Engine.Frame();
            Engine.Press(KeyCode.Return);
            Engine.Frame();
            Assert.Equal(20f, ModConfig.Radius.Value);
            Assert.Contains("'abc' is not a value 3 - Sorting / Radius can take; it keeps 20.", Log);

            // Typing "radius" into the Allfather's field leaves one match. The button then shows
            // "(1)", and only the Radius line stays listed.
            Gui.Type("Allfather's", "radius");
            Engine.Frame();
            Engine.Frame();
            Assert.Contains("Button: Allfather's Chest (1)", Gui.Shown);
            Assert.Contains("Label: Radius", Gui.Shown);
            Assert.DoesNotContain("Label: Enabled", Gui.Shown);

            // The first Escape still leaves the window shown. The second closes it and brings back
            // both the menu dialog and its root.
            Engine.Press(KeyCode.Escape);
            Engine.Frame();
            Assert.NotEmpty(Gui.Shown);
            Engine.Press(KeyCode.Escape);
            Engine.Frame();
            Assert.Empty(Gui.Shown);
            Assert.True(menu.m_menuDialog.gameObject.activeSelf);
            Assert.True(menu.m_root.gameObject.activeSelf);
        }

        [Fact]
        public void WindowLook_BackdropIsTheInventoryPanelDesaturatedAndDarkened_WithItsBorder_InTheGamesFonts()
        {
            Engine.Press(KeyCode.Escape);
            Engine.Frame();
            World.Click("Allfather's");
            Engine.Frame();

            // Opening the window makes 18 draw calls. The first draws the backdrop texture with a
            // white tint, and the tenth is tinted black at 0.63 alpha.
            Assert.Equal(18, Gui.Drawn.Count);
            var backdrop = (Texture2D)Gui.Drawn[0].Texture;
            Color32 frame = backdrop.GetPixel(0, 0);
            Assert.Equal(new byte[] { 151, 131, 111, 255 }, new[] { frame.r, frame.g, frame.b, frame.a });
            Assert.Equal(7f / 32f, Gui.Drawn[0].Coords.width, 4);
            Assert.Equal(Color.white, Gui.Drawn[0].Tint);
            Assert.Equal(new Color(0f, 0f, 0f, 0.63f), Gui.Drawn[9].Tint);

            // Forget drops the cached fonts, so Body and Title are looked up again from the game's
            // fonts.
            PanelFont.Forget();
            Assert.Equal("AveriaSerifLibre-Bold", PanelFont.Body.name);
            Assert.Equal("Norse-Bold", PanelFont.Title.name);
            Assert.Equal("woodpanel_container, button", PanelBackdrop.ListSprites(5));
            Assert.Contains("1. woodpanel_container  32x32  border (8.00, 8.00, 8.00, 8.00)", PanelBackdrop.DumpPanel(5));

            // One click on Close and two frames must leave nothing shown.
            Gui.Click("Close");
            Engine.Frame();
            Engine.Frame();
            Assert.Empty(Gui.Shown);
        }
    }
}
