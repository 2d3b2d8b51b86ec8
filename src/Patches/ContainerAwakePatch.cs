using TallaTro.Chest;
using HarmonyLib;

namespace TallaTro.Patches
{
    /// <summary>
    /// Observes every container the world creates, so the sorting chest can find its
    /// destinations via our own registry (no FindObjectsOfType in the hot path).
    /// </summary>
    [HarmonyPatch(typeof(Container), nameof(Container.Awake))]
    internal static class ContainerAwakePatch
    {
        private static void Postfix(Container __instance)
        {
            // Every container is registered as it wakes, so the registry holds it before any tick
            // asks for hubs or all containers.
            if (__instance == null) return;
            ContainerRegistry.Note(__instance);
        }
    }
}
