using System.Collections.Generic;
using TallaTro.Chest;
using UnityEngine;

namespace TallaTro.Sorting
{
    /// <summary>
    /// Hands out the sorting chest's contents and takes strays off the floor on a
    /// timer.
    /// </summary>
    internal static class Upkeep
    {
        private const int Budget = 16;

        private static readonly List<Container> Hubs = new List<Container>();
        private static readonly List<Container> Everything = new List<Container>();
        /// <summary>
        /// Settled holds hubs owned last tick, Current those owned this tick. A hub is measured
        /// only once it has been owned two ticks in a row.
        /// </summary>
        private static readonly HashSet<ZDOID> Settled = new HashSet<ZDOID>();
        private static readonly HashSet<ZDOID> Current = new HashSet<ZDOID>();
        private static long _toldAbout = 0;

        public static void Tick()
        {
            if (!ModConfig.Enabled.Value) return;
            if (ZNetScene.instance == null) return;

            // Say the open/closed facts BEFORE the early-out below: a client with sorting
            // switched off must still publish them for its machine's chests.
            Speak();

            if (!ModConfig.AutoSort.Value) return;

            ContainerRegistry.Hubs(Hubs);

            // Rebuilt from scratch every tick; ownership seen in older ticks does not count.
            Current.Clear();
            for (int i = 0; i < Hubs.Count; i++)
            {
                Container hub = Hubs[i];
                if (hub == null || hub.m_nview == null || !hub.m_nview.IsValid()) continue;

                ZDO zdo = hub.m_nview.GetZDO();
                if (zdo == null) continue;

                // Only the owner measures, and only once it already owned the hub last tick.
                bool measures = false;
                if (hub.m_nview.IsOwner())
                {
                    ZDOID key = zdo.m_uid;
                    Current.Add(key);
                    // A hub just taken over is not measured on the tick it arrives, only from the
                    // next one.
                    measures = Settled.Contains(key);
                }
                else
                {
                    Announce(hub, zdo);
                }

                // Idle: measured here, nobody at it, and not paused.
                bool idle = measures && !InUse.Anywhere(hub) && !Paused.Is(hub);

                // Nobody is at it, so say so.
                if (idle) InUse.Forget(hub);

                Report(Distributor.Distribute(hub, Budget, idle));
            }

            // Replaced, not merged: a hub not owned for one tick must settle again.
            Settled.Clear();
            foreach (ZDOID key in Current) Settled.Add(key);
        }

        /// <summary>
        /// Publish the open/closed state of every known chest this machine owns. Runs even when
        /// auto-sorting is off.
        /// </summary>
        private static void Speak()
        {
            ContainerRegistry.All(Everything);
            for (int i = 0; i < Everything.Count; i++)
                InUse.Publish(Everything[i]);
        }

        /// Forget every per-scene remembered identity. Called on ZNetScene.Awake.
        public static void Reset()
        {
            Hubs.Clear();
            Everything.Clear();
            Settled.Clear();
            Current.Clear();
            _toldAbout = 0;
        }

        private static void Announce(Container hub, ZDO zdo)
        {
            if (!ModConfig.DetailedLog.Value) return;

            long owner = zdo.GetOwner();
            // One shared last-announced owner for all hubs, so hubs with the same owner log once
            // and a change of owner logs again.
            if (owner == _toldAbout) return;
            _toldAbout = owner;

            string name = "nobody";
            if (owner != 0 && ZNet.instance != null)
            {
                var peer = ZNet.instance.GetPeer(owner);
                if (peer != null && !string.IsNullOrEmpty(peer.m_playerName)) name = peer.m_playerName;
                else name = owner.ToString();
            }

            TallaTroPlugin.Log.LogInfo(
                "The chest belongs to " + name + " right now, so handing its contents out happens on their " +
                "machine. The ground around it is still swept here.");
        }

        private static void Report(Distributor.Result result)
        {
            if (!ModConfig.DetailedLog.Value) return;
            // Quiet ticks are not logged; a stuck count on its own does not trigger a line.
            if (result.Gleaned == 0 && result.Moved == 0) return;

            TallaTroPlugin.Log.LogInfo(
                "Upkeep: swept " + result.Gleaned + ", handed out " + result.Moved + ", " + result.Stuck + " still with nowhere to go.");
        }
    }
}
