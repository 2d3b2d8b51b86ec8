using System.Collections.Generic;
using UnityEngine;

namespace TallaTro.Chest
{
    /// <summary>
    /// Tracks live containers the world has created, so the sorting chest can find its
    /// destinations. Dead entries are removed lazily.
    /// </summary>
    internal static class ContainerRegistry
    {
        /// <summary>
        /// Destroyed containers stay here until Sweep: they compare equal to null but are not
        /// removed on their own. Note does not check for an entry already present, so a container
        /// noted twice is listed twice.
        /// </summary>
        private static readonly List<Container> Known = new List<Container>();

        /// <summary>
        /// Registers <paramref name="container"/> as a known container. Dead entries are
        /// pruned lazily by <see cref="Sweep"/>.
        /// </summary>
        public static void Note(Container container)
        {
            // Unity's == also turns away a container whose object is already destroyed.
            if (container == null) return;
            Known.Add(container);
        }

        /// <summary>All known containers, dead entries swept.</summary>
        public static void All(List<Container> into)
        {
            into.Clear();
            // Swept before copying, so a caller never receives a destroyed container.
            Sweep();
            into.AddRange(Known);
        }

        /// <summary>Every known container that is one of our sorting chests.</summary>
        public static void Hubs(List<Container> into)
        {
            into.Clear();
            Sweep();
            for (int i = 0; i < Known.Count; i++)
                if (SortingChestPiece.IsOurs(Known[i])) into.Add(Known[i]);
        }

        /// <summary>
        /// Destination containers for items: public, not in a wagon, within
        /// <paramref name="radius"/> of the hub, and not in use anywhere.
        /// </summary>
        public static void Candidates(Container hub, float radius, List<Container> into)
        {
            into.Clear();
            if (hub == null) return;
            Sweep();

            Vector3 center = hub.transform.position;
            // Squared distances avoid a square root. A radius of 20 is compared as 400, so a chest
            // 15 away (225) passes and one 21 away (441) does not.
            float radiusSqr = radius * radius;

            for (int i = 0; i < Known.Count; i++)
            {
                Container c = Known[i];
                // Skips the hub itself, compared by reference.
                if (ReferenceEquals(c, hub)) continue;
                // Ours are hubs, not destinations: two hubs pushing into one another never settle.
                if (SortingChestPiece.IsOurs(c)) continue;

                // Never a chest that lives inside a wagon.
                if (c.m_wagon != null) continue;

                if (c.m_nview == null || !c.m_nview.IsValid()) continue;
                if (c.GetInventory() == null) continue;

                // Only public chests.
                if (c.m_privacy != Container.PrivacySetting.Public) continue;

                float distSqr = (c.transform.position - center).sqrMagnitude;
                if (distSqr > radiusSqr) continue;

                // A chest somebody is at right now is not a destination.
                if (InUse.Anywhere(c))
                {
                    if (ModConfig.DetailedLog.Value)
                        TallaTroPlugin.Log.LogInfo("  skipping " + Sorting.Distributor.Readable(c.m_name) + " - in use by " + InUse.Holder(c));
                    continue;
                }

                into.Add(c);
            }
        }

        private static void Sweep()
        {
            // Runs backwards, so RemoveAt never shifts an unvisited entry into the slot just
            // checked.
            for (int i = Known.Count - 1; i >= 0; i--)
                if (Known[i] == null) Known.RemoveAt(i);
        }

        /// Forget every known container (called on ZNetScene.Awake).
        public static void Clear()
        {
            Known.Clear();
        }

        public static int Count { get { return Known.Count; } }
    }
}
