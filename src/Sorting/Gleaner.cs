using System.Collections.Generic;
using TallaTro.Chest;
using UnityEngine;

namespace TallaTro.Sorting
{
    /// <summary>
    /// Picks up item drops lying near the sorting chest and stores them in the chests that
    /// keep them, or in the hub itself. This never spawns anything.
    /// </summary>
    internal static class Gleaner
    {
        public static int Glean(Container hub, float radius, int budget, IList<ChestFacts> homes)
        {
            // Kinds is static and outlives a call, so it is cleared before the early returns;
            // otherwise the next report would list names from an earlier scan.
            Kinds.Clear();

            // With no homes nothing is gleaned at all, not even into the hub, and no report is
            // written.
            if (homes == null || homes.Count == 0) return 0;
            List<ItemDrop> drops = ItemDrop.s_instances;
            if (drops == null || drops.Count == 0) return 0;

            Vector3 center = hub.transform.position;
            // Squared distances are compared to avoid a square root: a radius of 10 is tested
            // against 100.
            float radiusSqr = radius * radius;
            // A negative setting counts as 0, so then no drop is too fresh.
            float grace = Mathf.Max(0f, ModConfig.GroundGraceSeconds.Value);

            int gleaned = 0;
            var tally = new GroundTally();
            HubAnswer hubAnswer = HubAnswer.Takes;

            // The budget counts drops, not items: a drop of 50 wood uses one unit. Drops past the
            // point where it runs out are neither taken nor counted.
            for (int i = 0; i < drops.Count && budget > 0; i++)
            {
                ItemDrop drop = drops[i];
                if (drop == null || drop.IsPiece()) continue;
                if (drop.m_nview == null || !drop.m_nview.IsValid()) continue;
                if ((drop.transform.position - center).sqrMagnitude > radiusSqr) continue;

                // A fresh drop may be the very thing the player has not looked at yet.
                // A little patience costs nothing.
                if (drop.GetTimeSinceSpawned() < grace) { tally.TooFresh++; continue; }

                ItemDrop.ItemData held = drop.m_itemData;
                if (held == null || held.m_shared == null || held.m_stack <= 0) continue;
                if (held.m_shared.m_questItem) continue;

                // Ask first, and touch nothing: a drop that has no home is only counted.
                List<Move> plan = StorePlanner.Plan(Distributor.FactsOf(held), homes);
                // This first plan comes from data read before Load() and only decides whether to
                // go on; nothing has been moved yet.
                if (plan.Count == 0)
                {
                    // No chest keeps it, so ask whether the hub itself would take it.
                    HubAnswer answer = HubWould(hub, held);
                    if (answer != HubAnswer.Takes)
                    {
                        if (hubAnswer == HubAnswer.Takes) hubAnswer = answer;
                        Homeless(ref tally, held, homes);
                        continue;
                    }
                }

                // Ownership is claimed only when the ZDO has no owner at all (owner 0); a drop
                // owned by another machine is left alone.
                if (!drop.CanPickup(false))
                {
                    // A drop that nobody owns may be claimed here and asked once more;
                    // anything else is left to the machine that owns it.
                    ZDO dropZdo = drop.m_nview.GetZDO();
                    bool claimable = dropZdo != null && dropZdo.GetOwner() == 0L;
                    if (claimable) drop.m_nview.ClaimOwnership();

                    if (!claimable || !drop.CanPickup(false)) { tally.NotOurs++; Note(held); continue; }
                }

                // Re-read AFTER Load() and plan from that copy, so a count taken on the way in
                // never becomes the amount.
                drop.Load();
                held = drop.m_itemData;
                if (held == null || held.m_stack <= 0) { tally.Vanished++; continue; }

                // Planned again because Load() may have changed the stack that the first plan saw.
                plan = StorePlanner.Plan(Distributor.FactsOf(held), homes);

                // Read before Deliver or Strand runs, so the log and the return value use the
                // amount seen after Load().
                int wanted = held.m_stack;
                string target;

                if (plan.Count > 0)
                {
                    // Through the same deliver the Distributor uses.
                    int destination = plan[0].ChestId;
                    // Only the first move's chest is used, and it is handed the whole item. On
                    // false the drop stays where it is and counts as Declined.
                    if (!Distributor.Deliver(held, destination)) { tally.Declined++; Note(held); continue; }

                    target = Distributor.NameOf(destination);
                }
                else
                {
                    HubAnswer answer = HubWould(hub, held);
                    if (answer != HubAnswer.Takes || !Strand(hub, held))
                    {
                        if (answer == HubAnswer.Takes) answer = HubAnswer.InUse;
                        if (hubAnswer == HubAnswer.Takes) hubAnswer = answer;
                        Homeless(ref tally, held, homes);
                        continue;
                    }

                    target = Readable(hub.m_name);
                }

                // Only now, with the items really in a container, is the floor actually empty.
                ZNetScene.instance.Destroy(drop.gameObject);

                // gleaned counts items and budget counts drops, so a 50-wood drop adds 50 here but
                // takes 1 from the budget.
                gleaned += wanted;
                budget--;

                Distributor.Refresh(hub);
                if (ModConfig.DetailedLog.Value)
                    TallaTroPlugin.Log.LogInfo(
                        "  picked up " + wanted + "x " + Readable(held.m_shared.m_name) + " -> " + target);
            }

            // TooFresh and Vanished drops never call Note, so their names are absent from the list
            // of kinds even though they are in the count.
            if (tally.Total > 0 && ModConfig.DetailedLog.Value)
                TallaTroPlugin.Log.LogInfo(
                    GroundReport.Line(tally, hubAnswer, Where(center), Listed()));

            return gleaned;
        }

        /// Counts a drop that found no home: either something keeps it and its chests are full,
        /// or nothing keeps it at all.
        private static void Homeless(ref GroundTally tally, ItemDrop.ItemData item, IList<ChestFacts> homes)
        {
            // A drop that some chest keeps counts as ChestsFull; one that no chest keeps counts as
            // Homeless.
            if (StorePlanner.AnyKeeps(homes, Distributor.FactsOf(item).Name))
                tally.ChestsFull++;
            else
                tally.Homeless++;
            Note(item);
        }
        /// What the hub would say about taking this thing, without doing anything. Every answer
        /// that is not `Takes` is a reason it would still be on the floor.
        private static HubAnswer HubWould(Container hub, ItemDrop.ItemData item)
        {
            // The checks run in this order, so the first one that fails decides the reason shown.
            // A switched-off setting is reported even for an unusable hub.
            if (!ModConfig.TakeHomeless.Value) return HubAnswer.SwitchedOff;

            if (hub.m_nview == null || !hub.m_nview.IsValid()) return HubAnswer.Unusable;

            // Paused wins over an open chest.
            if (Paused.Is(hub)) return HubAnswer.Paused;

            // The owner of the hub skips the open-elsewhere check.
            if (!hub.m_nview.IsOwner() && InUse.Anywhere(hub)) return HubAnswer.InUse;

            Inventory inventory = hub.GetInventory();
            if (inventory == null) return HubAnswer.Unusable;

            // The reserved free slots are checked before the fit test, so a stack that would fit
            // is still refused when it would eat into KeepFreeSlots.
            if (!Reserve.HasRoom(inventory.GetEmptySlots(), ModConfig.KeepFreeSlots.Value))
                return HubAnswer.NoRoom;

            if (!inventory.CanAddItem(item, item.m_stack)) return HubAnswer.NoRoom;

            return HubAnswer.Takes;
        }

        /// Take a homeless thing into the hub itself, claiming the hub first, and save it.
        private static bool Strand(Container hub, ItemDrop.ItemData item)
        {
            // Repeats every check so that Strand gives the same refusals when it is called on its
            // own.
            if (HubWould(hub, item) != HubAnswer.Takes) return false;

            if (!hub.m_nview.IsOwner())
            {
                hub.m_nview.ClaimOwnership();
                // Claiming may not take effect at once; the item is added only when this machine
                // really is the owner.
                if (!hub.m_nview.IsOwner()) return false;
            }

            Inventory inventory = hub.GetInventory();
            if (inventory == null) return false;

            // A refusal has to land here as a return value, before the drop is destroyed.
            if (!inventory.CanAddItem(item, item.m_stack)) return false;

            if (!inventory.AddItem(item)) return false;
            // Saved right after AddItem, so the hub's stored inventory holds the item before the
            // drop is destroyed.
            hub.Save();
            return true;
        }

        private static void Note(ItemDrop.ItemData item)
        {
            // Names are collected only when they will be logged. Duplicates are matched on the
            // localized name, and first-seen order is kept.
            if (!ModConfig.DetailedLog.Value) return;
            string name = Readable(item.m_shared.m_name);
            for (int i = 0; i < Kinds.Count; i++)
                if (string.Equals(Kinds[i], name)) return;
            Kinds.Add(name);
        }

        private static string Listed()
        {
            if (Kinds.Count == 0) return "";
            // At most Named kinds are listed: with 9 kinds, six names are shown, then " (+3 more
            // kinds)".
            int shown = Kinds.Count < Named ? Kinds.Count : Named;
            string text = "";
            for (int i = 0; i < shown; i++) { if (i > 0) text += ", "; text += Kinds[i]; }
            if (Kinds.Count > shown) text += " (+" + (Kinds.Count - shown) + " more kinds)";
            return text;
        }

        private static string Where(Vector3 position)
        {
            // Only x and z, rounded; height is dropped. (12.6, 3, -4.4) gives "(13, -4)".
            return "(" + Mathf.RoundToInt(position.x) + ", " + Mathf.RoundToInt(position.z) + ")";
        }

        private static string Readable(string token)
        {
            // Null or empty gives "?". Without Localization the raw token is returned.
            if (string.IsNullOrEmpty(token)) return "?";
            if (Localization.instance == null) return token;
            return Localization.instance.Localize(token);
        }

        private const int Named = 6;
        private static readonly List<string> Kinds = new List<string>();
    }

    /// <summary>
    /// Running COUNTS of the ground scan, one per reason a thing stayed on the floor.
    /// </summary>
    public struct GroundTally
    {
        public int TooFresh;    // Dropped this very instant.
        public int NotOurs;     // Somebody else's drop; their machine will store it.
        public int Vanished;    // Gone between looking and reading.
        public int Declined;    // A chest that had been offered it refused at proof time.
        public int Homeless;    // Nothing keeps it, and the hub cannot take it.
        public int ChestsFull;  // Something keeps it and it still did not fit anywhere.

        public int Total { get { return TooFresh + NotOurs + Vanished + Declined + Homeless + ChestsFull; } }
        public bool WantedAHome { get { return Homeless + ChestsFull > 0; } }
    }

    /// <summary>
    /// The log line saying WHAT was left on the ground and why. Pure - no game types at all,
    /// so the wording can be checked without the game.
    /// </summary>
    public static class GroundReport
    {
        public static string Line(GroundTally tally, HubAnswer hub, string where, string kinds)
        {
            int total = tally.Total;
            // A zero tally gives an empty string, not a sentence.
            if (total <= 0) return "";

            var line = new System.Text.StringBuilder();
            line.Append("  ").Append(total).Append(" thing(s) left on the ground near ");
            line.Append(string.IsNullOrEmpty(where) ? "the chest" : where).Append(": ");

            // Reasons always appear in this fixed order, and reasons with a count of zero are left
            // out.
            bool first = true;
            Reason(line, ref first, tally.Homeless, "no chest keeps them");
            Reason(line, ref first, tally.ChestsFull, "their chests are full");
            Reason(line, ref first, tally.Declined, "their chest would not take them just then");
            Reason(line, ref first, tally.NotOurs, "held by another machine, which will store them");
            Reason(line, ref first, tally.TooFresh, "dropped too recently");
            Reason(line, ref first, tally.Vanished, "gone by the time we looked");

            // Homeless 2, TooFresh 1, hub Paused, where "(10, 5)", kinds "Wood" gives "  3
            // thing(s) left on the ground near (10, 5): 2 no chest keeps them, 1 dropped too
            // recently; the sorting chest is paused. Kinds: Wood."
            if (tally.WantedAHome && hub != HubAnswer.Takes)
                line.Append("; ").Append(Said(hub));

            line.Append('.');
            if (!string.IsNullOrEmpty(kinds)) line.Append(" Kinds: ").Append(kinds).Append('.');
            return line.ToString();
        }

        public static string Said(HubAnswer hub)
        {
            switch (hub)
            {
                case HubAnswer.SwitchedOff: return "the sorting chest may not keep homeless things (TakeHomeless)";
                case HubAnswer.Paused: return "the sorting chest is paused";
                case HubAnswer.InUse: return "the sorting chest was open on another machine";
                case HubAnswer.NoRoom: return "the sorting chest has no slot to spare (KeepFreeSlots)";
                case HubAnswer.Unusable: return "the sorting chest could not be read";
                // Takes ends up here and adds nothing.
                default: return "";
            }
        }

        private static void Reason(System.Text.StringBuilder line, ref bool first, int count, string text)
        {
            if (count <= 0) return;
            if (!first) line.Append(", ");
            first = false;
            line.Append(count).Append(' ').Append(text);
        }
    }
}
