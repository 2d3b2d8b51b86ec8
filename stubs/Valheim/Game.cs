// Stand-in for Valheim's game and screens (Game, Player, MessageHud, InventoryGui, Menu,
// Localization, Localize, UITooltip, ZInput): what the mod reads and patches, nothing drawn.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

public class Game : MonoBehaviour
{
    public static Game instance;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>This host never quits while a world is up.</summary>
    public bool IsShuttingDown() { return false; }
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    /// <summary>Every message the player was shown, oldest first.</summary>
    public readonly List<string> m_messages = new List<string>();

    private void Awake() { m_localPlayer = this; }
    private void OnDestroy() { if (m_localPlayer == this) m_localPlayer = null; }

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        m_messages.Add(msg);
        Console.WriteLine("[Message " + type + "] " + msg);
    }
}

public class Localization
{
    public static Localization instance;
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();
    private string m_language = "English";

    public string GetSelectedLanguage() { return m_language; }
    public void SetLanguage(string language) { m_language = language; }
    public void AddWord(string key, string value) { m_translations[key] = value; }

    /// <summary>Replaces each $word it knows.</summary>
    public string Localize(string text)
    {
        foreach (var pair in m_translations) text = text.Replace("$" + pair.Key, pair.Value);
        return text;
    }
}

/// <summary>Puts a localized caption on a UI text; here it only has to be there.</summary>
public class Localize : MonoBehaviour { }

public class UITooltip : MonoBehaviour
{
    public string m_topic = "";
    public string m_text = "";
}

public static class ZInput
{
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) { return Engine.IsPressed(key); }
    public static bool GetButtonDown(string name) { return false; }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public Button m_takeAllButton;
    public RectTransform m_container;
    public RectTransform m_crafting;
    public RectTransform m_player;
    public RectTransform m_info;
    public float m_autoCloseDistance = 4f;
    public Container m_currentContainer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() { instance = this; }

    private void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>Opens a chest: it is in use until the screen is hidden.</summary>
    public void Show(Container container)
    {
        Hide();
        m_currentContainer = container;
        container.SetInUse(true);
    }

    public void Hide()
    {
        if (m_currentContainer != null) m_currentContainer.SetInUse(false);
        m_currentContainer = null;
    }
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    public Transform m_root;
    public Transform m_menuDialog;
    public Button m_settingsButton;
    public Button m_logoutButton;

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { m_root.gameObject.SetActive(false); }

    /// <summary>Escape shows the menu, or hides it again.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!ZInput.GetKeyDown(KeyCode.Escape)) return;
        if (m_root.gameObject.activeSelf) m_root.gameObject.SetActive(false);
        else Show();
    }

    public void Show()
    {
        m_root.gameObject.SetActive(true);
        UpdateNavigation();
    }

    /// <summary>Links the menu's buttons for keyboard and pad navigation.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateNavigation()
    {
        m_settingsButton.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = m_logoutButton };
        m_logoutButton.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = m_settingsButton };
    }
}
