using UnityEngine;

namespace TallaTro.Chest
{
    /// <summary>
    /// Publishes each container's open/closed state on its ZDO, and answers whether somebody is
    /// at a container, on this machine or on another one.
    /// </summary>
    internal static class InUse
    {
        private const string Key = "quabevan_ac_state";

        /// <summary>
        /// Unknown is the GetInt default, so a container never marked reads as Unknown rather than
        /// Closed, and Anywhere then falls back to distance.
        /// </summary>
        private const int Unknown = 0; // nothing said yet
        private const int Closed = 1;
        private const int Open = 2;

        /// How far past the auto-close distance an owner's position still counts as at the chest.
        private const float Margin = 2f;

        /// Used when the inventory screen gives no auto-close distance.
        private const float FallbackReach = 6f;

        /// <summary>
        /// The owner of a container says this about its OWN container, straight off the engine's
        /// open/close transitions.
        /// </summary>
        public static void Mark(Container container, bool open)
        {
            if (container == null || container.m_nview == null || !container.m_nview.IsValid()) return;
            // Only the owner writes the state. Other machines only read it.
            if (!container.m_nview.IsOwner()) return;

            ZDO zdo = container.m_nview.GetZDO();
            if (zdo == null) return;

            zdo.Set(Key, open ? Open : Closed);
        }

        /// <summary>
        /// Posted from our own tick for every container this machine owns.
        /// </summary>
        public static void Publish(Container container)
        {
            if (container == null || container.m_nview == null || !container.m_nview.IsValid()) return;
            if (!container.m_nview.IsOwner()) return;

            ZDO zdo = container.m_nview.GetZDO();
            if (zdo == null) return;

            int state = container.IsInUse() ? Open : Closed;
            // Unchanged state writes nothing, so a tick over every owned container touches only
            // ZDOs whose state flipped.
            if (zdo.GetInt(Key, Unknown) == state) return;

            zdo.Set(Key, state);
        }

        /// <summary>
        /// Is somebody at this container - here, or on the machine that owns it?
        /// </summary>
        public static bool Anywhere(Container container)
        {
            if (container == null || container.m_nview == null || !container.m_nview.IsValid()) return false;

            // Own use first: it needs no ZDO at all.
            if (container.IsInUse()) return true;

            ZDO zdo = container.m_nview.GetZDO();
            if (zdo == null) return false;

            // What the owner said, when it said anything.
            int state = zdo.GetInt(Key, Unknown);
            if (state == Open) return true;
            // A published Closed is taken as final; no distance check follows.
            if (state == Closed) return false;

            // Nothing said yet: fall back to whether the owner stands near it.
            return OwnerIsStandingAtIt(container, zdo);
        }

        /// <summary>Is the container's owner, another machine, within reach of it?</summary>
        private static bool OwnerIsStandingAtIt(Container container, ZDO zdo)
        {
            if (ZNet.instance == null) return false;

            long owner = zdo.GetOwner();
            // Zero means no owner. Our own session means this machine owns it, and local use was
            // already answered by IsInUse.
            if (owner == 0 || owner == ZDOMan.GetSessionID()) return false;

            ZNetPeer peer = ZNet.instance.GetPeer(owner);
            if (peer == null) return false;

            float reach = Reach();
            // Compared squared to avoid a root. With an auto-close distance of 4, reach is 6 and
            // the limit is 36. With the fallback it is 8, so 64.
            return (peer.m_refPos - container.transform.position).sqrMagnitude <= reach * reach;
        }

        private static float Reach()
        {
            InventoryGui inventory = InventoryGui.instance;
            float measured = inventory != null ? inventory.m_autoCloseDistance : 0f;
            // No inventory screen, or a zero or negative distance, falls back to FallbackReach.
            if (measured <= 0f) measured = FallbackReach;
            return measured + Margin;
        }

        /// <summary>
        /// Marks an owned container that nobody here is using as closed.
        /// </summary>
        public static void Forget(Container container)
        {
            if (container == null || container.m_nview == null || !container.m_nview.IsValid()) return;
            // In use here means it is genuinely open, so Forget never overwrites that with Closed.
            if (!container.m_nview.IsOwner() || container.IsInUse()) return;

            ZDO zdo = container.m_nview.GetZDO();
            // Already Closed: skip the write.
            if (zdo == null || zdo.GetInt(Key, Unknown) == Closed) return;

            zdo.Set(Key, Closed);
        }

        /// <summary>
        /// Who is at a chest, for the log: "us", the owning player's name with how we know, or "".
        /// </summary>
        public static string Holder(Container container)
        {
            if (container == null || container.m_nview == null || !container.m_nview.IsValid()) return "";
            if (container.IsInUse()) return "us";

            ZDO zdo = container.m_nview.GetZDO();
            if (zdo == null) return "";

            long owner = zdo.GetOwner();
            if (owner == 0 || owner == ZDOMan.GetSessionID()) return "";

            ZNetPeer peer = ZNet.instance != null ? ZNet.instance.GetPeer(owner) : null;
            if (peer == null) return "";

            // An empty player name falls back to the numeric owner id.
            string name = string.IsNullOrEmpty(peer.m_playerName) ? owner.ToString() : peer.m_playerName;
            // Only a published Open reads as "says so". Closed and Unknown both read as "standing
            // by it".
            return zdo.GetInt(Key, Unknown) == Open ? name + " (says so)" : name + " (standing by it)";
        }
    }
}
