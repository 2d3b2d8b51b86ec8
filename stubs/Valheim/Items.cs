// Stand-in for Valheim's items and chests (Inventory, ItemDrop, Container, Vagon, Piece,
// PieceTable, ObjectDB): the real grid work of an inventory, chests that build theirs in Awake,
// and drops that lie in the world.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width, m_height;

    /// <summary>
    /// The name and background are dropped here; Valheim's Inventory keeps both.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h) { m_width = w; m_height = h; }

    public List<ItemDrop.ItemData> GetAllItems() { return m_inventory; }
    public int NrOfItems() { return m_inventory.Count; }
    public bool ContainsItem(ItemDrop.ItemData item) { return m_inventory.Contains(item); }
    public int GetEmptySlots() { return m_width * m_height - m_inventory.Count; }

    public Vector2i FindEmptySlot(bool topFirst)
    {
        for (int row = 0; row < m_height; row++)
        {
            int y = topFirst ? row : m_height - 1 - row;
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        }
        return new Vector2i(-1, -1);
    }

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0) stack = item.m_stack;
        int room = GetEmptySlots() * item.m_shared.m_maxStackSize;
        foreach (ItemDrop.ItemData there in m_inventory)
            if (Matches(there, item)) room += there.m_shared.m_maxStackSize - there.m_stack;
        return room >= stack;
    }

    /// <summary>Tops up matching stacks, then lays what is left into the first empty slot.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        // Unlike Valheim, nothing signals a change after an add; the game's Inventory calls
        // Changed, which fires m_onChanged.
        foreach (ItemDrop.ItemData there in m_inventory)
        {
            if (item.m_stack <= 0) break;
            if (there == item || !Matches(there, item)) continue;
            int moved = Math.Min(item.m_stack, there.m_shared.m_maxStackSize - there.m_stack);
            there.m_stack += moved;
            item.m_stack -= moved;
        }
        if (item.m_stack <= 0) return true;
        Vector2i cell = FindEmptySlot(true);
        if (cell.x < 0) return false;
        item.m_gridPos = cell;
        m_inventory.Add(item);
        return true;
    }

    /// <summary>Moves <paramref name="amount"/> of <paramref name="item"/> onto a cell, merging with a
    /// matching stack there; the source loses the item once none of it is left.</summary>
    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        amount = Math.Min(amount, item.m_stack);
        ItemDrop.ItemData there = GetItemAt(x, y);
        if (there == null)
        {
            ItemDrop.ItemData copy = item.Clone();
            copy.m_stack = amount;
            copy.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(copy);
        }
        else if (Matches(there, item))
        {
            amount = Math.Min(amount, there.m_shared.m_maxStackSize - there.m_stack);
            there.m_stack += amount;
        }
        else
        {
            return;
        }
        item.m_stack -= amount;
        if (item.m_stack <= 0) fromInventory.m_inventory.Remove(item);
    }

    /// <summary>Adds items of a prefab, as the game's own pickups do.</summary>
    public void AddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_stack = amount;
        AddItem(item);
    }

    private ItemDrop.ItemData GetItemAt(int x, int y)
    {
        return m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    }

    private static bool Matches(ItemDrop.ItemData a, ItemDrop.ItemData b)
    {
        return a.m_shared.m_name == b.m_shared.m_name && a.m_quality == b.m_quality && a.m_worldLevel == b.m_worldLevel;
    }
}

public class ItemDrop : MonoBehaviour
{
    public class SharedData
    {
        public string m_name = "";
        public int m_maxStackSize = 1;
        public bool m_questItem;
        public PieceTable m_buildPieces;
    }

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_worldLevel;
        public Vector2i m_gridPos;
        public SharedData m_shared = new SharedData();

        public ItemData Clone() { return (ItemData)MemberwiseClone(); }
    }

    public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();
    public ZNetView m_nview;
    private float m_spawnTime;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_spawnTime = Time.time;
        s_instances.Add(this);
        Save();
    }

    private void OnDestroy() { s_instances.Remove(this); }

    public bool IsPiece() { return GetComponent<Piece>() != null; }
    public float GetTimeSinceSpawned() { return Time.time - m_spawnTime; }

    /// <summary>Only the machine that owns a drop may pick it up.</summary>
    public bool CanPickup(bool autoPickupDelay = true) { return m_nview != null && m_nview.IsOwner(); }

    /// <summary>Writes the stack onto the drop's ZDO, as the owner does when it changes.</summary>
    public void Save() { if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("stack", m_itemData.m_stack); }

    /// <summary>Reads the stack back from the drop's ZDO.</summary>
    public void Load() { if (m_nview != null && m_nview.IsValid()) m_itemData.m_stack = m_nview.GetZDO().GetInt("stack", m_itemData.m_stack); }
}

public class Vagon : MonoBehaviour { }

public class Container : MonoBehaviour
{
    public enum PrivacySetting { Private, Group, Public }

    public string m_name = "Chest";
    public int m_width = 3;
    public int m_height = 2;
    public PrivacySetting m_privacy = PrivacySetting.Public;
    public Vagon m_wagon;
    public ZNetView m_nview;
    private Inventory m_inventory;
    private bool m_inUse;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = m_wagon != null ? m_wagon.GetComponent<ZNetView>() : GetComponent<ZNetView>();
        m_inventory = new Inventory(m_name, null, m_width, m_height);
    }

    public Inventory GetInventory() { return m_inventory; }
    public bool IsInUse() { return m_inUse; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetInUse(bool inUse) { m_inUse = inUse; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        // A fixed line under the localized name; Valheim builds this text from its own
        // localization keys and the chest's state.
        return Localization.instance.Localize(m_name) + "\n[E] Open";
    }

    /// <summary>Writes the inventory onto the chest's ZDO as "name:stack" pairs.</summary>
    public void Save()
    {
        // The items string here is readable name:stack pairs; Valheim writes the inventory through
        // a ZPackage and stores it as base64.
        var items = m_inventory.GetAllItems().ConvertAll(i => i.m_shared.m_name + ":" + i.m_stack);
        m_nview.GetZDO().Set("items", string.Join(",", items));
    }
}

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }

    public string m_name = "";
    public string m_description = "";
    public Requirement[] m_resources = new Requirement[0];
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public GameObject GetItemPrefab(string name) { return m_items.Find(i => i.name == name); }
}
