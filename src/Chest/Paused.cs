using UnityEngine;

namespace TallaTro.Chest
{
    /// <summary>
    /// A per-chest pause flag kept on the chest's game-synced ZDO, so it reaches every client
    /// with no RPC. One player pausing the chest pauses it for everybody at it.
    /// </summary>
    internal static class Paused
    {
        private const string Key = "quabevan_ac_paused";

        /// Only ever asked of a container already known to be ours.
        public static bool Is(Container hub)
        {
            if (hub == null || hub.m_nview == null || !hub.m_nview.IsValid()) return false;
            ZDO zdo = hub.m_nview.GetZDO();
            return zdo != null && zdo.GetBool(Key, false);
        }

        /// <summary>Returns the NEW state; only the owner writes (a guest's press changes nothing).</summary>
        public static bool Toggle(Container hub)
        {
            if (hub == null || hub.m_nview == null || !hub.m_nview.IsValid()) return false;
            // A guest's press changes nothing and returns the current state, so the caller can
            // still show what the chest really is.
            if (!hub.m_nview.IsOwner()) return Is(hub);

            ZDO zdo = hub.m_nview.GetZDO();
            if (zdo == null) return false;

            // A missing key reads false, so a new chest starts unpaused and the first toggle
            // pauses it.
            bool next = !zdo.GetBool(Key, false);
            zdo.Set(Key, next);
            return next;
        }
    }
}
