using TallaTro.Ui;
using HarmonyLib;

namespace TallaTro.Patches
{
    /// <summary>
    /// Wires the Sort-All button onto the inventory/chest UI once it has built.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Awake))]
    internal static class InventoryGuiAwakePatch
    {
        [HarmonyPostfix]
        private static void Postfix(InventoryGui __instance)
        {
            // Postfix, so the inventory UI exists by the time the button is attached.
            SortButton.Build(__instance);
        }
    }
}
