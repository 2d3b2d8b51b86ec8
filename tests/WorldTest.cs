using System;
using System.IO;
using StandIn;
using TallaTro;
using TallaTro.Chest;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TallaTro.Tests
{
    /// <summary>Each test starts the game with the plugin loaded by the stand-in chainloader, in a
    /// BepInEx folder of its own, and quits it afterwards.</summary>
    public abstract class WorldTest : IDisposable
    {
        /// <summary>
        /// A fresh folder per instance keeps one test's config and log from leaking into the next,
        /// since each test gets its own instance.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "TallaTro-test-" + Guid.NewGuid().ToString("N"));

        protected WorldTest() { Boot(); }

        protected string ConfigPath { get { return Path.Combine(Root, "config", TallaTroPlugin.ModGuid + ".cfg"); } }
        protected string Log { get { return File.ReadAllText(Path.Combine(Root, "LogOutput.log")); } }
        /// <summary>
        /// Throws when no message has been shown yet.
        /// </summary>
        protected static string LastMessage { get { return Player.m_localPlayer.m_messages[Player.m_localPlayer.m_messages.Count - 1]; } }

        /// <summary>Quits and starts again, with this config file in place when it is given.</summary>
        protected void Boot(string config = null)
        {
            // Only a running game is quit, so the first boot from the constructor skips this.
            if (ZNetScene.instance != null) World.Quit();
            if (config != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                // Written before World.Boot so the plugin finds this file when it loads.
                File.WriteAllText(ConfigPath, config);
            }
            World.Boot(Root, typeof(TallaTroPlugin).Assembly.Location);
        }

        protected static Container Hub(Vector3 at)
        {
            return World.Place(SortingChestPiece.PrefabName, at).GetComponent<Container>();
        }

        protected static Container Chest(Vector3 at, string item, int amount)
        {
            Container chest = World.Place("piece_chest", at).GetComponent<Container>();
            // A null item leaves the chest empty.
            if (item != null) World.Give(chest, item, amount);
            return chest;
        }

        /// <summary>Opens the chest and presses a button on it.</summary>
        protected static bool Press(Container hub, string caption)
        {
            InventoryGui.instance.Show(hub);
            Engine.Frame();
            bool clicked = World.Click(caption);
            Engine.Frame();
            return clicked;
        }

        public void Dispose()
        {
            World.Quit();
            // An IOException while deleting is ignored so cleanup never fails the test.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
