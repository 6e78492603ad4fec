// Stand-in for HarmonyX's Harmony.PatchAll(Type) (HarmonyX isn't served; Lib.Harmony does the real patching).
using System;

namespace HarmonyLib;

public static class HarmonyExtensions
{
    public static void PatchAll(this Harmony h, Type type) => h.CreateClassProcessor(type).Patch();
}
