using TallaTro.Chest;
using HarmonyLib;

namespace TallaTro.Patches
{
    /// <summary>
    /// Adds a "moved out / still waiting" line to the sorting chest's hover text. Pure text:
    /// it reads the counts the tick left on the ZDO and sends nothing.
    /// </summary>
    [HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
    internal static class ContainerHoverPatch
    {
        private static void Postfix(Container __instance, ref string __result)
        {
            if (!ModConfig.ShowCounter.Value) return;
            // Only sorting chests get the line; every other container's hover text is left as it
            // was.
            if (!SortingChestPiece.IsOurs(__instance)) return;

            string line = Counter.Line(__instance);
            // Nothing to say adds nothing, not even an empty line with a newline.
            if (line.Length == 0) return;

            // Prepended, so it reads above the chest's own lines.
            __result = line + "\n" + __result;
        }
    }
}
