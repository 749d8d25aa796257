/*
 * Handlers for the race's network packets, each called with a sender id and a payload struct. Kart
 * state and impulses are applied to the kart that KartKontroller.s_Karts holds at the packet's
 * index, so every kart index must lie within that array. An item request is answered only on the
 * master. The race end ranks the players by score and hands them to the level's win screen.
 */
using Player;
using UnityEngine;

namespace LockoutThree;

/// <summary>
/// Everything another machine needs to overwrite its copy of one kart, including lap and checkpoint
/// progress.
/// </summary>
public struct pKartPos
{
    public int kartIdx;
    public Vector3 position;
    public Vector3 euler;
    public Vector3 velocity;
    public Vector3 angVelocity;
    public int lapCount;
    public int checkpointIdx;
}

public struct pImpulse
{
    public float force;
    public Vector3 position;
    public float radius;
    public float upwardsModifier;
    public int kartIdx;
}

/// <summary>
/// One score per kart slot; SyncEndRace reads them back by slot index.
/// </summary>
public struct pScoreData
{
    public long kart0score;
    public long kart1score;
    public long kart2score;
    public long kart3score;
}

public static class NetworkManager
{
    public static void SyncKartPos(ulong sender, pKartPos data)
    {
        var kart = KartKontroller.s_Karts[data.kartIdx];
        kart.transform.position = data.position;
        kart.transform.eulerAngles = data.euler;
        kart.RigidBody.velocity = data.velocity;
        kart.RigidBody.angularVelocity = data.angVelocity;
        kart.LapCount = data.lapCount;
        kart.m_CurrentCheckpointIdx = data.checkpointIdx;
    }

    public static void SyncKartImpulse(ulong sender, pImpulse data)
    {
        KartKontroller.s_Karts[data.kartIdx].RigidBody.AddExplosionForce(data.force, data.position, data.radius, data.upwardsModifier);
    }

    public static void SyncRequestItemRNG(ulong sender, int playerSlot)
    {
        if (!SNetwork.SNet.IsMaster)
        {
            return;
        }

        // A uniform pick over s_ValidItems; a roll on an entry with ID 0 gives nothing.
        var item = ItemPickupTrigger.s_ValidItems[System.Random.Shared.Next(ItemPickupTrigger.s_ValidItems.Length)];
        if (item.ID == 0)
        {
            return;
        }

        // First throws when no player in the level holds that slot.
        var player = PlayerManager.PlayerAgentsInLevel.First(x => x.PlayerSlotIndex == playerSlot);
        var data = new pItemData { itemID_gearCRC = item.ID, custom = new pItemData_Custom { ammo = item.ammo } };
        ItemReplicationManager.SpawnItem(data, null, ItemMode.Pickup, player.transform.position, player.transform.rotation, player.CourseNode, player);
    }

    public static void SyncEndRace(ulong sender, pScoreData data)
    {
        var scores = new[] { data.kart0score, data.kart1score, data.kart2score, data.kart3score };
        foreach (var kart in KartKontroller.s_Karts)
        {
            kart.DetatchPlayer();
        }

        // the level's win screen has its spots as its first children, first place first
        var winScreen = UnityEngine.Object.FindObjectOfType<CustomWinScreen>();
        // Slots by descending score, with ties kept in PlayerAgentsInLevel order. With scores 10,
        // 20, 30 and players in slots 0 and 1, the ranking is [1, 0], because a slot without a
        // player is never ranked.
        var ranking = PlayerManager.PlayerAgentsInLevel.Select(x => x.PlayerSlotIndex).OrderByDescending(x => scores[x]).ToArray();
        for (var place = 0; place < ranking.Length; place++)
        {
            winScreen.SpawnPlayerModel(ranking[place], winScreen.transform.GetChild(place), place == 0);
        }

        winScreen.TriggerWinSequence();
    }
}
