/*
 * Runs before the gun's Attack method and hands the call to an UltraLaserEffect on the firing
 * player, unless the global or per-effect anti-laser flag is set.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ChaosRuPack.Effects {
    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class UltraLaserGunAttackPatch {
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(Gun __instance, float charge, bool forceAttack, float damageM, float recoilM, bool useAmmo, ref bool __result) {
            if (__instance == null || __instance.player == null) {
                return true;
            }

            if (UltraLaserEffect.GlobalAntiLaserActive) {
                return true;
            }

            UltraLaserEffect ultra = __instance.player.GetComponent<UltraLaserEffect>();
            if (ultra == null || ultra.DisabledByAntiLaser) {
                return true;
            }

            // Returning false skips the original Attack, so its result is whatever
            // TryInterceptGunAttack returns; every other case returns true and Attack runs
            // normally.
            __result = ultra.TryInterceptGunAttack(charge, forceAttack, damageM, recoilM, useAmmo);
            return false;
        }
    }
}
