// Stand-in for the one HarmonyX rule that Lib.Harmony lacks: a patch method that carries several
// complete [HarmonyPatch(typeof(X), "Name")] attributes patches every one of those targets, where
// Lib.Harmony merges the attributes and patches only one.
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;

namespace BepInEx
{
    internal static class HarmonyXMultiplePatchTargets
    {
        [ModuleInitializer]
        internal static void Install()
        {
            new Harmony("stubs.harmonyx").Patch(
                AccessTools.Method(typeof(Harmony), nameof(Harmony.PatchAll), new[] { typeof(Assembly) }),
                postfix: new HarmonyMethod(typeof(HarmonyXMultiplePatchTargets), nameof(PatchEveryTarget)));
        }

        private static void PatchEveryTarget(Harmony __instance, Assembly assembly)
        {
            foreach (MethodInfo method in AccessTools.GetTypesFromAssembly(assembly)
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
            {
                var targets = method.GetCustomAttributes<HarmonyPatch>()
                    .Where(a => a.info.declaringType != null && a.info.methodName != null).ToList();
                if (targets.Count < 2)
                {
                    continue;
                }
                bool isPrefix = method.IsDefined(typeof(HarmonyPrefix));
                foreach (HarmonyPatch target in targets)
                {
                    MethodBase original = AccessTools.Method(target.info.declaringType, target.info.methodName, target.info.argumentTypes);
                    Patches info = Harmony.GetPatchInfo(original);
                    if (info != null && info.Prefixes.Concat(info.Postfixes).Any(p => p.PatchMethod == method))
                    {
                        continue;
                    }
                    // HarmonyMethod(method) reads the method's own [HarmonyPriority] and friends.
                    var patch = new HarmonyMethod(method);
                    __instance.Patch(original, prefix: isPrefix ? patch : null, postfix: isPrefix ? null : patch);
                }
            }
        }
    }
}
