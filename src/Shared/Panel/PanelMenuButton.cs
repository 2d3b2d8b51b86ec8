using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Pelderia.Shared.Panel
{
    /// <summary>The entry on the game's own Escape menu. It copies the Settings button, so it sits
    /// in the native column and takes the native look.</summary>
    [HarmonyPatch]
    internal static class PanelMenuButton
    {
        private const string ObjectName = "Pelderia_MenuButton";
        private static Button _button;

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Menu), "Start")]
        private static void AfterStart(Menu __instance)
        {
            try
            {
                // Only when PanelHost.IsMine holds is the entry added; otherwise the Escape menu
                // stays as the game built it.
                if (!PanelHost.IsMine) return;
                // Ensure runs before Build, ahead of any click on the new entry that calls
                // PanelWindow.Open.
                PanelWindow.Ensure();
                Build(__instance);
            }
            catch (Exception ex)
            {
                // The menu entry is optional; everything else carries on.
                PanelLog.Error("The Escape menu entry could not be added: " + ex);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Menu), "UpdateNavigation")]
        private static void AfterUpdateNavigation(Menu __instance)
        {
            // If Build never made a copy (no Settings button, or an exception), there is nothing
            // to link.
            if (_button == null) return;

            // The copy is linked between its neighbours for keyboard and pad navigation.
            Button settings = __instance.m_settingsButton;
            Button logout = __instance.m_logoutButton;
            if (settings == null || logout == null) return;

            // Navigation is a struct: each one is copied, changed and assigned back, or the change
            // is lost.
            var up = settings.navigation;
            up.selectOnDown = _button;
            settings.navigation = up;

            var self = _button.navigation;
            // Explicit mode makes Unity use these links instead of picking neighbours by position.
            self.mode = Navigation.Mode.Explicit;
            self.selectOnUp = settings;
            self.selectOnDown = logout;
            _button.navigation = self;

            var down = logout.navigation;
            down.selectOnUp = _button;
            logout.navigation = down;
        }

        /// <summary>While the panel holds the menu, the game's own menu Update is skipped.</summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Menu), "Update")]
        private static bool BeforeUpdate()
        {
            if (PanelWindow.HoldsMenu == false) return true;
            if (Game.instance != null && Game.instance.IsShuttingDown())
            {
                // Quitting with the panel open must not leave the menu frozen.
                PanelWindow.Abandon();
                return true;
            }
            // Returning false skips Menu.Update for as long as HoldsMenu is true.
            return false;
        }

        private static void Build(Menu menu)
        {
            Button settings = menu.m_settingsButton;
            if (settings == null)
            {
                PanelLog.Error("Menu has no Settings button to copy; the Escape menu entry is missing.");
                return;
            }

            GameObject copy = UnityEngine.Object.Instantiate(settings.gameObject,
                settings.transform.parent, false);
            copy.name = ObjectName;
            // The copy sits directly below Settings, which matches the Settings, entry, Logout
            // order used for navigation.
            copy.transform.SetSiblingIndex(settings.transform.GetSiblingIndex() + 1);

            // The Localize components came with the Settings copy; they are removed before the
            // label is set, so only PanelTexts.MenuEntry drives the text.
            foreach (Localize localize in copy.GetComponentsInChildren<Localize>(true))
                UnityEngine.Object.Destroy(localize);

            _button = copy.GetComponent<Button>();
            if (_button != null)
            {
                // A fresh event drops the listeners copied from Settings, so a click opens only
                // the panel.
                _button.onClick = new Button.ButtonClickedEvent();
                _button.onClick.AddListener(PanelWindow.Open);
            }

            foreach (TMPro.TMP_Text text in copy.GetComponentsInChildren<TMPro.TMP_Text>(true))
                text.text = PanelTexts.MenuEntry;

            PanelLog.Info("Escape menu entry added.");
        }
    }
}
