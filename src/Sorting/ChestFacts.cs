using System.Collections.Generic;

namespace TallaTro.Sorting
{
    /// <summary>
    /// What the planner knows about one destination chest: its id, how far it is from the hub,
    /// its empty slots and the stacks it already holds.
    /// </summary>
    public sealed class ChestFacts
    {
        public int Id;
        /// <summary>
        /// Used only to order chests nearest first; the planner never compares it with anything
        /// else.
        /// </summary>
        public float Distance;
        public int EmptySlots;
        /// <summary>
        /// A move's StackIndex is a position in this list.
        /// </summary>
        public readonly List<StackFacts> Stacks = new List<StackFacts>();
    }
}
