using UnityEngine;

namespace TallaTro.Chest
{
    /// <summary>
    /// What Auto-Sort moved and what is still waiting, counted ON the chest in its game-synced
    /// ZDO and read on the player's own client in a hover patch. The moved count is
    /// cumulative for the chest's session, not just the last tick.
    /// </summary>
    internal static class Counter
    {
        /// <summary>
        /// Key names live on the shared ZDO, so other code reading or writing these keys must use
        /// the same strings.
        /// </summary>
        private const string MovedKey = "quabevan_ac_moved";
        private const string StuckKey = "quabevan_ac_stuck";

        /// <summary>ADDS what a tick did to this chest's session, and says how much is still waiting.</summary>
        public static void Note(Container hub, int moved, int stuck)
        {
            ZDO zdo = Writable(hub);
            if (zdo == null) return;

            // Moved only grows, and only by positive amounts. Stuck is overwritten each tick with
            // what is left now, not summed.
            if (moved > 0) zdo.Set(MovedKey, zdo.GetInt(MovedKey, 0) + moved);
            zdo.Set(StuckKey, stuck);
        }

        /// <summary>Back to zero.</summary>
        public static void Reset(Container hub)
        {
            ZDO zdo = Writable(hub);
            if (zdo == null) return;
            // Both already zero: write nothing, so resetting a clear chest leaves its ZDO
            // untouched.
            if (zdo.GetInt(MovedKey, 0) == 0 && zdo.GetInt(StuckKey, 0) == 0) return;

            zdo.Set(MovedKey, 0);
            zdo.Set(StuckKey, 0);
        }

        /// <summary>The hover line for a sorting chest, or "" when there is nothing to say.</summary>
        public static string Line(Container hub)
        {
            if (hub == null || hub.m_nview == null || !hub.m_nview.IsValid()) return "";
            ZDO zdo = hub.m_nview.GetZDO();
            if (zdo == null) return "";

            if (Paused.Is(hub)) return Texts.Get("chest.paused");

            // Nothing happened yet: the idle line.
            int moved = zdo.GetInt(MovedKey, 0);
            int stuck = zdo.GetInt(StuckKey, 0);
            if (moved == 0 && stuck == 0) return Texts.Get("chest.idle");

            string line = "";
            if (moved > 0) line = Texts.Get("chest.moved", "count", moved.ToString());
            if (stuck > 0)
            {
                string left = Texts.Get("chest.stuck", "count", stuck.ToString());
                // With 5 moved and 2 stuck this gives the moved text, ", ", then the stuck text.
                // With only one count, only that part is shown.
                line = line.Length > 0 ? line + ", " + left : left;
            }
            return line;
        }

        /// <summary>
        /// Only the chest's OWNER writes.
        /// </summary>
        private static ZDO Writable(Container hub)
        {
            if (hub == null || hub.m_nview == null || !hub.m_nview.IsValid()) return null;
            // Guests get null here, so Note and Reset do nothing on machines that do not own the
            // chest.
            if (!hub.m_nview.IsOwner()) return null;
            return hub.m_nview.GetZDO();
        }
    }
}
