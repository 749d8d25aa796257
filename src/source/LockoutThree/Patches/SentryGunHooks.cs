/*
 * Harmony postfixes that change sentry guns, each running after the game's own method. Detection
 * setup turns on player targeting. The scanner plane gets a fixed color. The placement indicator
 * loses its corner transforms. The aim point is lowered. A spawned gun's owner is cleared. A
 * SentryGunTimer component is added once gear spawning completes.
 */
using Player;
using UnityEngine;
using HarmonyLib;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace LockoutThree;

[HarmonyPatch]
class SentryGun_Hooks
{
    [HarmonyPostfix, HarmonyPatch(typeof(SentryGunInstance_Detection), nameof(SentryGunInstance_Detection.Setup))]
    public static void SentryGunInstance_Detection_Setup(SentryGunInstance_Detection __instance)
    {
        __instance.m_targetPlayers = true;
    }

    [HarmonyPostfix, HarmonyPatch(typeof(SentryGunInstance_ScannerVisuals_Plane), nameof(SentryGunInstance_ScannerVisuals_Plane.Setup))]
    public static void SentryGunInstance_ScannerVisuals_Plane_Setup(SentryGunInstance_ScannerVisuals_Plane __instance)
    {
        // RGBA values range from 0 to 1, giving an orange with full alpha.
        __instance.m_scanningColor = new(0.78f, 0.4f, 0.0f, 1.0f);
    }

    [HarmonyPostfix, HarmonyPatch(typeof(SentryGunPlacementIndicator), nameof(SentryGunPlacementIndicator.SetVisible))]
    public static void SentryGunPlacementIndicator_SetVisible(SentryGunPlacementIndicator __instance)
    {
        // This runs on every SetVisible call, so any loop over the corners runs zero times.
        __instance.m_raycastCorners = new Il2CppReferenceArray<Transform>(0);
    }

    [HarmonyPostfix, HarmonyPatch(typeof(SentryGunInstance), nameof(SentryGunInstance.OnGearSpawnComplete))]
    public static void SentryGunInstance_OnGearSpawnComplete(SentryGunInstance __instance)
    {
        __instance.gameObject.AddComponent<SentryGunTimer>();
    }

    [HarmonyPostfix, HarmonyPatch(typeof(SentryGunInstance), nameof(SentryGunInstance.TryGetTargetAimPos))]
    public static void SentryGunInstance_TryGetTargetAimPos(ref Vector3 pos)
    {
        // This lowers the aim point by one world unit, e.g. a target at y=2.0 is aimed at y=1.0.
        pos -= Vector3.up;
    }

    [HarmonyPostfix, HarmonyPatch(typeof(SentryGunInstance), nameof(SentryGunInstance.OnSpawn))]
    public static void SentryGunInstance_OnSpawn(SentryGunInstance __instance)
    {
        // The owner is cleared only after the original OnSpawn has finished.
        __instance.Owner = null;
    }
}
