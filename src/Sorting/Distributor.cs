using System.Collections.Generic;
using TallaTro.Chest;
using UnityEngine;

namespace TallaTro.Sorting
{
    /// <summary>
    /// Hands the hub's stacks out to the chests around it: for each stack, ask the
    /// StorePlanner for the best target, carry that much over, and ask again until the
    /// stack is gone, no chest takes it, or the budget is spent. Leftovers stay put.
    /// Move.ChestId is an index into Candidates as built in the same call.
    /// </summary>
    internal static class Distributor
    {
        /// <summary>
        /// Bounds one button press: each move is an RPC, and the planner re-runs between them
        /// (its own data is stale after the first).
        /// </summary>
        private const int MovesPerPress = 128;

        /// <summary>
        /// Refilled on every Run: a Move's ChestId and the ids given to Deliver and NameOf hold
        /// only until the next Run.
        /// </summary>
        private static readonly List<Container> Candidates = new List<Container>();
        private static readonly List<ChestFacts> Facts = new List<ChestFacts>();

        // Parallel to Facts: the REAL stacks, per chest, in stack order - a Move
        // names its target by index into Stacks, and only this list knows which
        // item that index stands for.
        private static readonly List<List<ItemDrop.ItemData>> RealStacks =
            new List<List<ItemDrop.ItemData>>();

        // The hub's stacks at the start of a pass.
        private static readonly List<ItemDrop.ItemData> Pending = new List<ItemDrop.ItemData>();

        /// <summary>What one pass achieved: picked up, handed out, and left without a chest.</summary>
        public struct Result { public int Gleaned; public int Moved; public int Stuck; }

        /// <summary>
        /// The manual press: sort, and - if Ground Pickup is on - glean too.
        /// </summary>
        public static Result SortNow(Container hub)
        {
            var r = new Result();
            // Of the two entry points, only the manual press checks the master switch.
            if (!ModConfig.Enabled.Value) return r;                    // master switch: nothing here at all
            if (hub == null || hub.m_nview == null || !hub.m_nview.IsValid()) return r;
            // Only the hub's owner sorts by hand.
            if (!hub.m_nview.IsOwner()) return r;
            Inventory inv = hub.GetInventory();
            if (inv == null) return r;

            InUse.Forget(hub);
            return Run(hub, inv, MovesPerPress, ModConfig.GroundPickup.Value,
                       handOut: !Paused.Is(hub));
        }

        /// <summary>One step of the automatic sweep, with the caller's remaining
        /// budget. Gleans when Ground Pickup is on; hands out only when asked to
        /// and this client owns the hub.</summary>
        public static Result Distribute(Container hub, int budget, bool handOut)
        {
            var r = new Result();
            if (hub == null || hub.m_nview == null || !hub.m_nview.IsValid()) return r;
            Inventory inv = hub.GetInventory();
            if (inv == null) return r;
            return Run(hub, inv, budget, ModConfig.GroundPickup.Value,
                       handOut && hub.m_nview.IsOwner());
        }

        /// <summary>
        /// The one sweep both entry points share: find the chests around the
        /// hub, glean, then walk the hub's own stacks through the planner.
        /// </summary>
        private static Result Run(Container hub, Inventory from, int budget,
                                  bool glean, bool handOut)
        {
            var r = new Result();
            // Nothing loose AND nothing to hand out: a Counter still holding
            // an old "Stuck" would lie about a chest that is now empty.
            if (!glean && !(handOut && from.NrOfItems() > 0))
            {
                Counter.Reset(hub);
                return r;
            }

            ContainerRegistry.Candidates(hub, ModConfig.Radius.Value, Candidates);
            if (Candidates.Count == 0) return r;   // no shelves in range: nothing to fill

            // The chests around this hub change between runs: measure them
            // again every time.
            DescribeNeighbours(hub);

            // Gleaning gets the same budget, and what it uses is not taken off the moves below.
            if (glean) r.Gleaned = Gleaner.Glean(hub, ModConfig.Radius.Value, budget, Facts);

            if (from.NrOfItems() == 0)
            {
                if (r.Gleaned > 0) Counter.Note(hub, r.Gleaned, 0);
                else Counter.Reset(hub);
                return r;
            }
            if (!handOut) return r;   // Paused: the hub keeps its own stacks

            int moved = 0;
            int stuck = 0;
            int moves = 0;
            Pending.Clear();
            // Carry changes the hub's inventory while this loop runs, so the loop walks a copy.
            Pending.AddRange(from.GetAllItems());
            for (int p = 0; p < Pending.Count && budget > 0; p++)
            {
                ItemDrop.ItemData item = Pending[p];
                if (item == null || item.m_stack <= 0) continue;
                // The stack may have left the hub since the copy was taken.
                if (!from.ContainsItem(item)) continue;

                while (budget > 0 && item.m_stack > 0)
                {
                    // Re-measured before every plan, since the last Carry changed the chests.
                    DescribeNeighbours(hub);
                    List<Move> plan = StorePlanner.Plan(FactsOf(item), Facts);
                    if (plan.Count == 0)
                    {
                        // The whole remainder counts as stuck and stays in the hub.
                        stuck += item.m_stack;
                        break;
                    }
                    // Each attempt costs one unit of budget, even one that moves nothing.
                    budget--;
                    int done = Carry(hub, from, item, plan[0]);
                    // A failed carry ends this stack only. Trying again would meet the same plan;
                    // the next stack is still tried.
                    if (done <= 0) break;
                    moved += done;
                    moves++;
                }
            }

            Counter.Note(hub, moved + r.Gleaned, stuck);
            r.Moved = moved;
            r.Stuck = stuck;
            if ((moved > 0 || r.Gleaned > 0) && ModConfig.DetailedLog.Value)
            {
                Vector3 at = hub.transform.position;
                TallaTroPlugin.Log.LogInfo("Chest at (" + Mathf.RoundToInt(at.x) + ", "
                    + Mathf.RoundToInt(at.z) + "): gleaned " + r.Gleaned + "; sorted " + moved
                    + " thing(s) in " + moves + " move(s); " + stuck + " found no chest; "
                    + Candidates.Count + " chest(s) in range.");
            }
            return r;
        }

        /// <summary>
        /// Hand out all of <paramref name="item"/> to <paramref name="chestId"/> if it
        /// can take it. Returns whether it changed hands.
        /// </summary>
        internal static bool Deliver(ItemDrop.ItemData item, int chestId)
        {
            if (chestId < 0 || chestId >= Candidates.Count) return false;
            Container ct = Candidates[chestId];
            if (ct == null || ct.m_nview == null || !ct.m_nview.IsValid()) return false;
            if (InUse.Anywhere(ct)) return false;
            // Goes on only if ownership arrives within this call.
            if (!ct.m_nview.IsOwner() && !Take(ct.m_nview)) return false;
            Inventory target = ct.GetInventory();
            if (target == null) return false;

            // All of the stack or nothing.
            if (!target.CanAddItem(item, item.m_stack)) return false;
            if (!target.AddItem(item)) return false;
            ct.Save();
            return true;
        }

        /// <summary>The readable name of a candidate, "?" once it is gone.</summary>
        internal static string NameOf(int chestId)
        {
            if (chestId < 0 || chestId >= Candidates.Count) return "?";
            Container ct = Candidates[chestId];
            return ct != null ? Readable(ct.m_name) : "?";
        }

        /// <summary>Re-measure one hub's neighbours now.</summary>
        internal static void Refresh(Container hub)
        {
            DescribeNeighbours(hub);
        }

        // Ownership FLOWS: asking the remote holder for theirs is how a chest anyone walks up
        // to gets sorted.
        private static bool Take(ZNetView view)
        {
            view.ClaimOwnership();
            return view.IsOwner();
        }

        /// <summary>Carry what <paramref name="move"/> says of <paramref name="item"/>
        /// into its chest; returns how many changed hands.</summary>
        private static int Carry(Container hub, Inventory from, ItemDrop.ItemData item, Move move)
        {
            if (move.ChestId < 0 || move.ChestId >= Candidates.Count) return 0;   // stale index
            Container ct = Candidates[move.ChestId];
            if (ct == null || ct.m_nview == null || !ct.m_nview.IsValid()) return 0;
            // Someone has their hands in it: leave it alone.
            if (InUse.Anywhere(ct))
            {
                if (ModConfig.DetailedLog.Value)
                    TallaTroPlugin.Log.LogInfo("  skipping " + Readable(ct.m_name)
                        + " - in use by " + InUse.Holder(ct));
                return 0;
            }
            // After a claim Carry returns 0, which ends this stack's turn in Run.
            if (!ct.m_nview.IsOwner()) { Take(ct.m_nview); return 0; }   // skip this time; flows towards us
            Inventory target = ct.GetInventory();
            if (target == null) return 0;

            // Top up a stack this chest already holds, or - StackIndex -1 - drop
            // the item into one of its free spots.
            Vector2i cell;
            if (move.StackIndex >= 0)
            {
                // RealStacks is indexed by chest id, like Facts, because DescribeNeighbours adds
                // one entry to each per candidate.
                List<ItemDrop.ItemData> stacks = RealStacks[move.ChestId];
                if (move.StackIndex >= stacks.Count) return 0;        // stale plan
                ItemDrop.ItemData dst = stacks[move.StackIndex];
                if (dst == null || !target.ContainsItem(dst)) return 0;   // drained since
                cell = dst.m_gridPos;
            }
            else
            {
                cell = target.FindEmptySlot(true);
                if (cell.x < 0 || cell.y < 0) return 0;               // nothing to drop into
            }

            int before = item.m_stack;
            // Never more than is left of the hub's stack.
            int amount = Mathf.Min(move.Amount, before);
            if (amount <= 0) return 0;

            target.MoveItemToThis(from, item, amount, cell.x, cell.y);
            // Counted from how much the stack shrank, not from move.Amount, since fewer may have
            // moved.
            int done = before - item.m_stack;
            if (done <= 0) return 0;   // a stack that refused to move must not count
            ct.Save();
            hub.Save();   // the source lost it

            if (ModConfig.DetailedLog.Value)
                TallaTroPlugin.Log.LogInfo("  " + done + "x " + Readable(Name(item))
                    + " -> " + Readable(ct.m_name) + " at " + cell.x + "," + cell.y);
            return done;
        }

        /// <summary>The chests around this hub, now, as the planner wants them:
        /// distance, free spots, and every stack they hold.</summary>
        private static void DescribeNeighbours(Container hub)
        {
            Facts.Clear();
            RealStacks.Clear();
            Vector3 mine = hub.transform.position;
            for (int id = 0; id < Candidates.Count; id++)
            {
                Container ct = Candidates[id];
                Inventory ci = ct.GetInventory();
                var f = new ChestFacts
                {
                    Id = id,
                    Distance = Vector3.Distance(mine, ct.transform.position),
                    EmptySlots = ci.GetEmptySlots(),
                };
                List<ItemDrop.ItemData> all = ci.GetAllItems();
                var real = new List<ItemDrop.ItemData>(all.Count);
                for (int s = 0; s < all.Count; s++)
                {
                    ItemDrop.ItemData it = all[s];
                    // Skipped in both lists at once, so Stacks and RealStacks keep the same
                    // indices.
                    if (it == null || it.m_shared == null) continue;
                    f.Stacks.Add(FactsOf(it));
                    real.Add(it);
                }
                Facts.Add(f);
                RealStacks.Add(real);
            }
        }

        internal static StackFacts FactsOf(ItemDrop.ItemData item)
        {
            return new StackFacts
            {
                Name = Name(item),
                Quality = item.m_quality,
                WorldLevel = item.m_worldLevel,
                Stack = item.m_stack,
                MaxStack = item.m_shared != null ? item.m_shared.m_maxStackSize : 0,
            };
        }

        private static string Name(ItemDrop.ItemData item)
        {
            // A null item or one without shared data gets an empty name.
            return (item == null || item.m_shared == null) ? "" : item.m_shared.m_name;
        }

        /// <summary>Localized name for log lines; falls back to the raw token if
        /// Localization isn't up yet.</summary>
        internal static string Readable(string token)
        {
            if (string.IsNullOrEmpty(token)) return "?";
            return (Localization.instance != null) ? Localization.instance.Localize(token) : token;
        }

    }
}
