// Stand-in for HarmonyX, the Harmony fork BepInEx ships: its Harmony.UnpatchSelf(), handed on to
// the real Lib.Harmony's UnpatchAll for this instance's id.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) { harmony.UnpatchAll(harmony.Id); }
    }
}
