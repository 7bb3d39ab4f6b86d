/*
 * Stand-in for HarmonyX, the Harmony that BepInEx ships: its Harmony.Patch overload with a sixth
 * argument (an IL manipulator). Lib.Harmony has the five-argument Patch only; this hands on to it.
 */
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static MethodInfo Patch(this Harmony harmony, MethodBase original, HarmonyMethod prefix, HarmonyMethod postfix,
            HarmonyMethod transpiler, HarmonyMethod finalizer, HarmonyMethod ilmanipulator)
        {
            return harmony.Patch(original, prefix, postfix, transpiler, finalizer);
        }
    }
}
