/*
 * Replaces three static layer masks on LayerManager right after its Setup runs, so any code
 * reading those fields afterwards sees the layer sets built below.
 */
using HarmonyLib;

namespace LockoutThree;

[HarmonyPatch(typeof(LayerManager))]
class LayerManager_Hooks
{
    /// <summary>
    /// HarmonyWrapSafe makes Harmony catch and log any exception from this postfix instead of
    /// passing it to Setup's caller.
    /// </summary>
    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(LayerManager.Setup))]
    [HarmonyPostfix]
    public static void Setup_Postfix(LayerManager __instance)
    {
        LayerManager.MASK_MELEE_ATTACK_TARGETS_WITH_STATIC = __instance.GetMask("EnemyDamagable", "Dynamic", "Default", "Default_NoGraph", "Default_BlockGraph", "EnemyDead", "ProjectileBlocker");

        // This mask now includes the PlayerMover and PlayerSynced layers, so any test against it
        // also hits objects on those layers.
        LayerManager.MASK_ENEMY_DAMAGABLE = __instance.GetMask("EnemyDamagable", "Dynamic", "PlayerMover", "PlayerSynced", "ProjectileBlocker");

        LayerManager.MASK_STICKY_MINE_TARGETS = __instance.GetMask(
        "EnemyDamagable",
        "Default",
        "Default_NoGraph",
        "Default_BlockGraph",
        "Dynamic",
        "PlayerMover",
        "PlayerSynced",
        "ProjectileBlocker");
    }
}
