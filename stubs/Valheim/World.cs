// Stand-in for what Valheim loads when a world starts, made in this one place for the example
// and the tests: the prefabs piece_chest, Wood, Stone, Resin and the Hammer with its build table,
// the game's fonts, the local player, the inventory screen (a panel image, the Take All button)
// and the Escape menu; plus the host's hands: placing, dropping, giving, clicking.
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace StandIn
{
    public static class World
    {
        /// <summary>Starts the game: BepInEx in <paramref name="bepInExRoot"/> loads the plugin at
        /// <paramref name="pluginPath"/>, then the world is entered and one frame runs.</summary>
        public static void Boot(string bepInExRoot, string pluginPath)
        {
            Engine.Reset();
            Chainloader.Start(bepInExRoot, pluginPath);
            Enter();
            Engine.Frame();
        }

        /// <summary>Leaves the world (one frame without it), then quits the game.</summary>
        public static void Quit()
        {
            Leave();
            Engine.Frame();
            Engine.Reset();
        }

        public static void Enter()
        {
            new ZDOMan(1L);
            Localization.instance = new Localization();
            foreach (string word in new[] { "Wood", "Stone", "Resin", "Hammer" })
                Localization.instance.AddWord("item_" + word.ToLowerInvariant(), word);
            Localization.instance.AddWord("piece_chest", "Reinforced chest");

            var prefabs = new GameObject("_Prefabs");
            prefabs.SetActive(false);
            GameObject wood = Item(prefabs, "Wood", 50), stone = Item(prefabs, "Stone", 50), resin = Item(prefabs, "Resin", 100);
            GameObject hammer = Item(prefabs, "Hammer", 1);
            hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = hammer.AddComponent<PieceTable>();

            GameObject chest = Child(prefabs, "piece_chest");
            chest.AddComponent<ZNetView>();
            Piece piece = chest.AddComponent<Piece>();
            piece.m_name = "$piece_chest";
            piece.m_resources = new[] { new Piece.Requirement { m_resItem = wood.GetComponent<ItemDrop>(), m_amount = 10 } };
            Container container = chest.AddComponent<Container>();
            container.m_name = "$piece_chest";
            container.m_width = 4;
            container.m_height = 4;

            Activate("_NetScene", go =>
            {
                go.AddComponent<ZNet>();
                go.AddComponent<ZNetScene>().m_prefabs = new List<GameObject> { chest, wood, stone, resin, hammer };
            });
            Activate("_GameMain", go =>
            {
                go.AddComponent<ObjectDB>().m_items = new List<GameObject> { wood, stone, resin, hammer };
                go.AddComponent<Game>();
            });
            Activate("Player", go => go.AddComponent<Player>());
            foreach (string font in new[] { "AveriaSerifLibre-Regular", "AveriaSerifLibre-Bold", "Norse-Bold" })
                new Font(font);
            Activate("Inventory_screen", InventoryScreen);
            Activate("Menu", EscapeMenu);
        }

        /// <summary>Leaves the world: the scene goes, and with it ZNetScene.</summary>
        public static void Leave()
        {
            Engine.UnloadScene();
            Localization.instance = null;
            ZDOMan.instance = null;
        }

        /// <summary>Places a piece or an item, as building or spawning it does.</summary>
        public static GameObject Place(string prefab, Vector3 at)
        {
            return Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), at, Quaternion.identity);
        }

        /// <summary>Drops <paramref name="amount"/> of an item on the ground.</summary>
        public static ItemDrop Drop(string item, int amount, Vector3 at)
        {
            ItemDrop drop = Place(item, at).GetComponent<ItemDrop>();
            drop.m_itemData.m_stack = amount;
            drop.Save();
            return drop;
        }

        public static void Give(Container container, string item, int amount)
        {
            container.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), amount);
        }

        /// <summary>What a chest holds, as "Wood x10, Stone x5", or "nothing".</summary>
        public static string Contents(Container container)
        {
            var items = container.GetInventory().GetAllItems().Select(i => Localization.instance.Localize(i.m_shared.m_name) + " x" + i.m_stack);
            return container.GetInventory().NrOfItems() == 0 ? "nothing" : string.Join(", ", items);
        }

        /// <summary>Another machine in the game, standing somewhere.</summary>
        public static ZNetPeer AddPeer(long id, string name, Vector3 at)
        {
            var peer = new ZNetPeer { m_uid = id, m_playerName = name, m_refPos = at };
            ZNet.instance.m_peers.Add(peer);
            return peer;
        }

        /// <summary>The live button whose caption reads <paramref name="caption"/>, or null.</summary>
        public static Button Button(string caption)
        {
            return Resources.FindObjectsOfTypeAll<Button>().FirstOrDefault(b => b.gameObject.activeInHierarchy
                && b.GetComponentsInChildren<TMP_Text>(true).Any(t => t.text == caption));
        }

        public static bool Click(string caption) { return Engine.Click(Button(caption)); }

        private static GameObject Item(GameObject prefabs, string name, int maxStack)
        {
            GameObject item = Child(prefabs, name);
            item.AddComponent<ZNetView>();
            ItemDrop.SharedData shared = item.AddComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = "$item_" + name.ToLowerInvariant();
            shared.m_maxStackSize = maxStack;
            return item;
        }

        private static GameObject Child(GameObject parent, string name, params System.Type[] components)
        {
            var go = new GameObject(name, components);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>Builds a root inactive, so Awake sees its fields set, then wakes it.</summary>
        private static void Activate(string name, System.Action<GameObject> build)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            build(go);
            go.SetActive(true);
        }

        private static void InventoryScreen(GameObject root)
        {
            var gui = root.AddComponent<InventoryGui>();
            gui.m_player = (RectTransform)Child(root, "Player", typeof(RectTransform)).transform;
            gui.m_crafting = (RectTransform)Child(root, "Crafting", typeof(RectTransform)).transform;
            gui.m_info = (RectTransform)Child(root, "Info", typeof(RectTransform)).transform;
            GameObject panel = Child(root, "Container", typeof(RectTransform));
            gui.m_container = (RectTransform)panel.transform;
            panel.AddComponent<Image>().sprite = Sprite32("woodpanel_container", 32, new Vector4(8f, 8f, 8f, 8f));
            GameObject takeAll = Caption(panel, "TakeAll", "Take all");
            takeAll.AddComponent<Image>().sprite = Sprite32("button", 16, new Vector4(0f, 0f, 0f, 0f));
            takeAll.AddComponent<UITooltip>();
            gui.m_takeAllButton = takeAll.GetComponent<Button>();
        }

        private static void EscapeMenu(GameObject go)
        {
            var menu = go.AddComponent<Menu>();
            menu.m_root = Child(go, "root", typeof(RectTransform)).transform;
            menu.m_menuDialog = Child(menu.m_root.gameObject, "dialog", typeof(RectTransform)).transform;
            Caption(menu.m_menuDialog.gameObject, "Continue", "Continue");
            menu.m_settingsButton = Caption(menu.m_menuDialog.gameObject, "Settings", "Settings").GetComponent<Button>();
            menu.m_logoutButton = Caption(menu.m_menuDialog.gameObject, "Logout", "Logout").GetComponent<Button>();
        }

        /// <summary>A button with a localized caption, as the game's are made.</summary>
        private static GameObject Caption(GameObject parent, string name, string text)
        {
            GameObject button = Child(parent, name, typeof(RectTransform), typeof(Button));
            GameObject label = Child(button, "Text", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Localize));
            label.GetComponent<TMP_Text>().text = text;
            return button;
        }

        /// <summary>A square wood-coloured picture: a warm frame <paramref name="size"/>/4 wide round a darker middle.</summary>
        private static Sprite Sprite32(string name, int size, Vector4 border)
        {
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    bool frame = x < size / 4 || y < size / 4 || x >= size - size / 4 || y >= size - size / 4;
                    texture.SetPixel(x, y, frame ? new Color32(200, 120, 40, 255) : new Color32(90, 60, 30, 230));
                }
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, border);
            sprite.name = name;
            return sprite;
        }
    }
}
