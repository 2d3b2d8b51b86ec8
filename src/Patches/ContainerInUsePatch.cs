using TallaTro.Chest;
using HarmonyLib;

namespace TallaTro.Patches
{
    /// <summary>
    /// Publishes each container's open/closed state as a replicated fact, from the world's OWN
    /// open/close transition.
    /// </summary>
    [HarmonyPatch(typeof(Container), nameof(Container.SetInUse))]
    internal static class ContainerInUsePatch
    {
        private static void Postfix(Container __instance, bool inUse)
        {
            // Postfix, so the state is written after the engine has applied its own SetInUse. Mark
            // ignores it on machines that do not own the container.
            InUse.Mark(__instance, inUse);
        }
    }
}
