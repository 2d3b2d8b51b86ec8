// Stand-in for Valheim's networking (ZNet, ZDOMan, ZDO, ZNetView, ZNetScene), one machine in one
// process: a ZDO per networked object holds its owner and its values; other machines are peers
// the host adds, which may own ZDOs.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Imitates the game's networked objects within one process. Each view's Awake creates a record
/// owned by the current session, so a ZDOMan must already exist or Awake throws. The record stores
/// named values and an owner, and ownership is checked against that session ID, which is 0 when no
/// manager exists. Destroying through the scene marks the record invalid, so the view's checks fail
/// afterward. Prefabs are found by a hash of their names, built in the scene's Awake.
/// </summary>
public struct ZDOID : IEquatable<ZDOID>
{
    public long UserID;
    public uint ID;
    public bool Equals(ZDOID other) { return UserID == other.UserID && ID == other.ID; }
    public override bool Equals(object obj) { return obj is ZDOID other && Equals(other); }
    public override int GetHashCode() { return HashCode.Combine(UserID, ID); }
}

public class ZDO
{
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
    private long m_owner;
    internal bool m_valid = true;

    public ZDOID m_uid;

    public long GetOwner() { return m_owner; }
    public void SetOwner(long uid) { m_owner = uid; }
    public bool IsOwner() { return m_owner == ZDOMan.GetSessionID(); }

    public int GetInt(string name, int defaultValue = 0) { return m_values.TryGetValue(name, out object v) ? (int)v : defaultValue; }
    public bool GetBool(string name, bool defaultValue = false) { return m_values.TryGetValue(name, out object v) ? (bool)v : defaultValue; }
    public void Set(string name, int value) { m_values[name] = value; }
    public void Set(string name, bool value) { m_values[name] = value; }
    public void Set(string name, string value) { m_values[name] = value; }
}

public class ZDOMan
{
    public static ZDOMan instance;
    private readonly long m_sessionID;
    private uint m_nextID;

    public ZDOMan(long sessionID) { m_sessionID = sessionID; instance = this; }

    public static long GetSessionID() { return instance != null ? instance.m_sessionID : 0L; }

    public ZDO CreateNewZDO(Vector3 position)
    {
        return new ZDO { m_uid = new ZDOID { UserID = m_sessionID, ID = ++m_nextID } };
    }
}

public class ZNetPeer
{
    public long m_uid;
    public string m_playerName;
    public Vector3 m_refPos;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public ZNetPeer GetPeer(long uid) { return m_peers.Find(p => p.m_uid == uid); }
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake()
    {
        m_zdo = ZDOMan.instance.CreateNewZDO(transform.position);
        m_zdo.SetOwner(ZDOMan.GetSessionID());
    }

    public bool IsValid() { return m_zdo != null && m_zdo.m_valid; }
    public bool IsOwner() { return IsValid() && m_zdo.IsOwner(); }
    public void ClaimOwnership() { if (IsValid()) m_zdo.SetOwner(ZDOMan.GetSessionID()); }
    public ZDO GetZDO() { return m_zdo; }
    internal void ResetZDO() { if (m_zdo != null) m_zdo.m_valid = false; }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    private void OnDestroy() { if (instance == this) instance = null; }

    public GameObject GetPrefab(string name)
    {
        return m_namedPrefabs.TryGetValue(name.GetStableHashCode(), out GameObject prefab) ? prefab : null;
    }

    /// <summary>Destroys the object and its ZDO.</summary>
    public void Destroy(GameObject go)
    {
        ZNetView view = go.GetComponent<ZNetView>();
        if (view != null) view.ResetZDO();
        UnityEngine.Object.Destroy(go);
    }
}

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same on every machine and every run (FNV-1a).</summary>
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in text) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public static class Utils
{
    /// <summary>The prefab an object was made from: its name without "(Clone)".</summary>
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone >= 0 ? name.Substring(0, clone) : name;
    }
}
