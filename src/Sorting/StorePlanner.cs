/*
 * Turns one stack's facts and a list of destination chests into a list of moves, without touching
 * any game state. Chests are taken nearest first. The first pass tops up existing stacks of the
 * same name, quality and world level. The second opens new stacks only in the empty slots of
 * chests that already hold that name. Whatever fits nowhere is left out, so the moves can add up
 * to less than the stack.
 */
using System;
using System.Collections.Generic;

namespace TallaTro.Sorting
{
    /// <summary>
    /// Plans where a stack goes: first topping up matching stacks, nearest chest first, then
    /// empty slots in chests that already keep the item.
    /// </summary>
    public static class StorePlanner
    {
        public static List<Move> Plan(StackFacts item, IList<ChestFacts> chests)
        {
            var plan = new List<Move>();
            // A MaxStack of zero is refused here, or the second pass would plan moves of zero
            // items.
            if (item.Stack <= 0 || item.MaxStack <= 0 || chests == null || chests.Count == 0) return plan;

            List<ChestFacts> ordered = Ordered(chests);
            int remaining = item.Stack;

            for (int i = 0; i < ordered.Count && remaining > 0; i++)
            {
                ChestFacts chest = ordered[i];
                for (int s = 0; s < chest.Stacks.Count && remaining > 0; s++)
                {
                    StackFacts there = chest.Stacks[s];
                    if (!Mergeable(item, there)) continue;

                    int room = there.MaxStack - there.Stack;
                    if (room > 0)
                    {
                        // With 30 room and 45 remaining, this moves 30 and leaves 15 for the next
                        // matching stack.
                        int absorb = room < remaining ? room : remaining;
                        plan.Add(new Move { ChestId = chest.Id, Amount = absorb, StackIndex = s });
                        remaining -= absorb;
                    }
                }
            }

            // Then new stacks in the empty slots of chests that already keep this item.
            for (int i = 0; i < ordered.Count && remaining > 0; i++)
            {
                ChestFacts chest = ordered[i];
                if (!Keeps(chest, item.Name)) continue;

                // Each empty slot takes at most one full stack, so with MaxStack 50 and 120
                // remaining, three slots get 50, 50 and 20. StackIndex -1 marks a new stack.
                for (int slots = chest.EmptySlots; slots > 0 && remaining > 0; slots--)
                {
                    int absorb = item.MaxStack < remaining ? item.MaxStack : remaining;
                    plan.Add(new Move { ChestId = chest.Id, Amount = absorb, StackIndex = -1 });
                    remaining -= absorb;
                }
            }

            return plan;
        }

        /// <summary>
        /// Matches on name alone, ignoring quality and world level, which is the same test the
        /// second pass uses to accept a chest.
        /// </summary>
        public static bool AnyKeeps(IList<ChestFacts> chests, string name)
        {
            if (chests == null) return false;
            for (int i = 0; i < chests.Count; i++)
                if (chests[i] != null && Keeps(chests[i], name)) return true;
            return false;
        }

        /// <summary>
        /// Sorts a copy, so the caller's list keeps its order, and chests at equal distance stay in
        /// their given order.
        /// </summary>
        private static List<ChestFacts> Ordered(IList<ChestFacts> chests)
        {
            var ordered = new List<ChestFacts>(chests);

            // Insertion sort: tiny lists, stable, no allocation surprises.
            for (int i = 1; i < ordered.Count; i++)
            {
                ChestFacts k = ordered[i];
                int d = i - 1;
                while (d >= 0 && ordered[d].Distance > k.Distance) { ordered[d + 1] = ordered[d]; d--; }
                ordered[d + 1] = k;
            }
            return ordered;
        }

        /// <summary>
        /// A stack that shares only the name does not merge; quality and world level must match
        /// too.
        /// </summary>
        private static bool Mergeable(StackFacts item, StackFacts there)
        {
            return string.Equals(item.Name, there.Name, StringComparison.Ordinal)
                && item.Quality == there.Quality
                && item.WorldLevel == there.WorldLevel;
        }

        private static bool Keeps(ChestFacts chest, string name)
        {
            for (int i = 0; i < chest.Stacks.Count; i++)
                if (string.Equals(chest.Stacks[i].Name, name, StringComparison.Ordinal)) return true;
            return false;
        }
    }
}
