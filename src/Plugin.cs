using System;
using TallaTro.Chest;
using TallaTro.Sorting;
using TallaTro.Ui;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace TallaTro
{
    /// <summary>
    /// Entry point. Kept deliberately thin: everything Valheim-specific lives in
    /// the patches and the small classes under Chest, Sorting and Ui.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInProcess("valheim.exe")]
    public class TallaTroPlugin : BaseUnityPlugin
    {
        public const string ModGuid = "quabevan.TallaTro";
        public const string ModName = "Allfather's Chest";
        public const string ModVersion = "0.12.5";

        private const float PieceCheckSeconds = 2f;

        public static ManualLogSource Log;
        public static TallaTroPlugin Instance;

        private Harmony _harmony;
        private float _nextPieceCheck;
        private float _nextUpkeep;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            Texts.Log = message => Log.LogWarning(message);
            // Gives an empty string while no Localization instance exists, which can happen this
            // early.
            Texts.GameLanguage = () => Localization.instance != null ? Localization.instance.GetSelectedLanguage() : "";
            Texts.Load();
            ModConfig.Bind(Config);

            _harmony = new Harmony(ModGuid);
            _harmony.PatchAll();

            Log.LogInfo(ModName + " " + ModVersion + " is awake.");
        }

        private void Update()
        {
            if (ZNetScene.instance == null)
            {
                // Left the world: nothing survives into the next one.
                SortingChestPiece.Reset();
                ContainerRegistry.Clear();
                SortButton.Reset();
                Upkeep.Reset();
                return;
            }

            // Runs every in-world frame, unthrottled and outside any try, so an exception here
            // skips both timed passes for that frame.
            SortButton.Tick();

            // Unscaled time, so the timers keep running while the game is paused.
            float now = Time.unscaledTime;
            if (now >= _nextUpkeep)
            {
                // The next deadline is set before the pass runs, so a throwing pass still waits a
                // full interval. The setting is clamped to at least one second: 0 or -5 both give
                // 1.
                _nextUpkeep = now + Mathf.Max(1f, ModConfig.UpkeepSeconds.Value);
                try
                {
                    Upkeep.Tick();
                }
                catch (Exception ex)
                {
                    // A broken pass must not stop the next one.
                    Log.LogError("The chest stumbled while looking after itself: " + ex);
                }
            }

            if (now < _nextPieceCheck)
            {
                return;
            }

            // Scheduled before the call for the same reason: a failing check retries every two
            // seconds, not every frame.
            _nextPieceCheck = now + PieceCheckSeconds;

            try
            {
                SortingChestPiece.Tick();
            }
            catch (Exception ex)
            {
                Log.LogError("Could not keep the chest in the build menu: " + ex);
            }
        }

        private void OnDestroy()
        {
            // Take our patches away with us.
            _harmony?.UnpatchSelf();
            Instance = null;
        }
    }
}
