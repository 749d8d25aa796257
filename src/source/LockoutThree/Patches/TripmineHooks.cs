/*
 * After an explosive mine's detonation component is set up, an extra explosion is subscribed to
 * its detonation-done event. The box collider beside its child damage component is also disabled.
 */
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime;
using Player;
using UnityEngine;
using HarmonyLib;

namespace LockoutThree;

[HarmonyPatch]
class Tripmine_Hooks
{
    [HarmonyPostfix, HarmonyPatch(typeof(MineDeployerInstance_Detonate_Explosive), nameof(MineDeployerInstance_Detonate_Explosive.Setup))]
    public static void MineDeployerInstance_Detonate_Explosive_Setup(MineDeployerInstance_Detonate_Explosive __instance)
    {
        // The lambda reads __instance.transform when the event fires, not at setup, so the
        // explosion follows the mine's position at detonation.
        __instance.OnDetonationDone += (Il2CppSystem.Action)new System.Action(() =>
        {
            // The explosion is centered 0.25 units above the mine's origin.
            DamageUtil.DoExplosionDamage(__instance.transform.position + Vector3.up * 0.25f, 40.0f, 0.0f, LayerManager.MASK_PROJECTILE_BLOCKERS, 0);
        });


        var genericDmg = __instance.gameObject.GetComponentInChildren<GenericDamageComponent>();
        var hitbox = genericDmg.gameObject.GetComponent<BoxCollider>();
        // The collider is disabled rather than destroyed, so the damage component and its object
        // remain.
        hitbox.enabled = false;
    }
}
