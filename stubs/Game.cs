// Stand-in for the game GTFO's own assemblies: only the members that Lockout Three calls. Each part keeps what it
// is given (sounds, effects, HUD text, spawned items, the game state) so that the host's part and the tests can read it.
using UnityEngine;

namespace SNetwork
{
    public enum SNet_ChannelType { GameNonCritical }

    public class SNet_Player
    {
        public string NickName;
        public bool IsMaster;
    }

    public static class SNet
    {
        public static bool IsMaster => Player.PlayerManager.GetLocalPlayerAgent().Owner.IsMaster;
    }
}

namespace Agents
{
    public enum DamageNoiseLevel { None }

    public class Agent : MonoBehaviour
    {
        public Agent(IntPtr pointer) : base(pointer) { }
    }
}

namespace Player
{
    public enum ItemMode { Dropped, Pickup }

    public struct pItemData_Custom
    {
        public float ammo;
    }

    public struct pItemData
    {
        public uint itemID_gearCRC;
        public pItemData_Custom custom;
    }

    public class PlayerAgent : Agents.Agent
    {
        public SNetwork.SNet_Player Owner;
        public int PlayerSlotIndex;
        public float MeleeBuffTimer;
        public AIG_CourseNode CourseNode = new();
        public CellSoundPlayer Sound = new();
        public PlayerDamage Damage = new();
        public PlayerLocomotion Locomotion = new();
        public PlayerCharacterController PlayerCharacterController = new();
        public PlayerSyncModel PlayerSyncModel = new();
        public PlayerAgent(IntPtr pointer) : base(pointer) { }
    }

    public class PlayerDamage
    {
        public float Health = 25, HealthMax = 25;
    }

    public class PlayerLocomotion
    {
        public enum PLOC_State { Stand, Crouch }
        public PLOC_State State;
        public bool enabled = true;
        public void ChangeState(PLOC_State state, bool wasWarpedIntoState) => State = state;
    }

    public class PlayerCharacterController
    {
        public Vector3 Position, m_smoothPosition;
        public bool enabled = true;
    }

    public class PlayerSyncModel
    {
        public Transform m_tentacleTarget;
    }

    public static class PlayerManager
    {
        public static readonly List<PlayerAgent> PlayerAgentsInLevel = new();
        public static PlayerAgent LocalPlayerAgent;
        public static PlayerAgent GetLocalPlayerAgent() => LocalPlayerAgent;
    }

    public static class ItemReplicationManager
    {
        public static readonly List<(pItemData Data, ItemMode Mode, Vector3 Position, PlayerAgent Player)> SpawnedItems = new();

        /// <summary>
        /// This stub only records the data, mode, position and player. It ignores the custom
        /// object, rotation and course node and creates no item object, whereas the game spawns the
        /// item into the level.
        /// </summary>
        public static void SpawnItem(pItemData data, object custom, ItemMode mode, Vector3 position, Quaternion rotation, AIG_CourseNode node, PlayerAgent player) =>
            SpawnedItems.Add((data, mode, position, player));

        // Only the sentry gun is spawned as gear here: it comes out as the game builds it, then runs its setups.
        public static void SpawnGear(Gear.GearIDRange gear, object custom, ItemMode mode, Vector3 position, Quaternion rotation, AIG_CourseNode node, PlayerAgent owner, float ammo, float ammoMax)
        {
            var go = new GameObject("SentryGun");
            go.transform.position = position;
            var sentry = go.AddComponent<SentryGunInstance>();
            sentry.Owner = owner;
            sentry.OnSpawn();
            go.AddComponent<SentryGunInstance_Detection>().Setup();
            go.AddComponent<SentryGunInstance_ScannerVisuals_Plane>().Setup();
            sentry.OnGearSpawnComplete();
        }

        public static void DeSpawn(ItemReplicator replicator) => replicator.Despawn();
    }
}

namespace Gear
{
    public class GearIDRange
    {
        public GearIDRange(string json) { }
    }
}

namespace LevelGeneration
{
    public class LG_SpotLight : MonoBehaviour
    {
        public Color Color;
        public LG_SpotLight(IntPtr pointer) : base(pointer) { }
        public void ChangeColor(Color color) => Color = color;
    }
}

namespace CellMenu
{
    public class MainMenuGuiLayer
    {
        public static MainMenuGuiLayer Current = new();
        public CM_PageLoadout PageLoadout = new();
    }

    public class CM_PageLoadout
    {
        public CM_PlayerLobbyBar[] m_playerLobbyBars = { new(), new(), new(), new() };
    }

    public class CM_PlayerLobbyBar
    {
        public Transform m_modelData;
    }
}

namespace FX_EffectSystem
{
    public class FX_Pool
    {
        public readonly List<Vector3> Played = new();
        public FX_Pool AquireEffect() => this;
        public void Play(object trigger, Vector3 position, Quaternion rotation) => Played.Add(position);
    }

    public static class FX_Manager
    {
        public static FX_Pool GetEffectPool(GameObject prefab) => new();
    }
}

namespace AssetShards
{
    public static class AssetShardManager
    {
        public static T GetLoadedAsset<T>(string path) where T : UnityEngine.Object => (T)(UnityEngine.Object)new GameObject(path);
    }
}

namespace AK
{
    public static class EVENTS
    {
        public const uint TERMINAL_PING_MARKER_SFX = 1, STICKYMINEEXPLODE = 2, GUI_BOOSTER_RECEIVED = 3;
    }
}

public class AIG_CourseNode { }

public class IDamageable : UnityEngine.Object
{
    public IDamageable(IntPtr pointer) : base(pointer) { }
}

public class CellSoundPlayer
{
    public readonly List<uint> Posted = new();
    public void Post(uint eventID, bool isGlobal) => Posted.Add(eventID);
}

public static class CellSound
{
    public static readonly List<uint> Posted = new();
    public static void Post(uint eventID) => Posted.Add(eventID);
    public static void Post(uint eventID, Vector3 position) => Posted.Add(eventID);
}

public static class Clock
{
    public static float Time => UnityEngine.Time.time;
}

public class ObjectiveTimer
{
    public string Title;
    public float Time;
    public void UpdateTimerTitle(string title) => Title = title;
    public void UpdateTimerText(float time, float timeMax, Color color) => Time = time;
}

public class PlayerGuiLayer
{
    public ObjectiveTimer m_objectiveTimer = new();
}

public static class GuiManager
{
    public static PlayerGuiLayer PlayerLayer = new();
}

public enum eGameStateName { InLevel, AfterLevel }

public static class GameStateManager
{
    public static eGameStateName CurrentStateName;
    public static void ChangeState(eGameStateName state) => CurrentStateName = state;
}

public class LayerManager
{
    public static int MASK_MELEE_ATTACK_TARGETS_WITH_STATIC, MASK_ENEMY_DAMAGABLE, MASK_STICKY_MINE_TARGETS, MASK_PROJECTILE_BLOCKERS;

    public int GetMask(params string[] layerNames) => LayerMask.GetMask(layerNames);

    public void Setup()
    {
        MASK_MELEE_ATTACK_TARGETS_WITH_STATIC = GetMask("EnemyDamagable", "Dynamic");
        MASK_ENEMY_DAMAGABLE = GetMask("EnemyDamagable", "Dynamic", "ProjectileBlocker");
        MASK_STICKY_MINE_TARGETS = GetMask("EnemyDamagable", "Dynamic", "ProjectileBlocker");
        MASK_PROJECTILE_BLOCKERS = GetMask("Default", "Default_NoGraph", "Default_BlockGraph", "ProjectileBlocker");
    }
}

public static class DamageUtil
{
    // Explosion damage reaches the components registered as the game's IDamageable within the radius,
    // pushed away from the source, harder when nearer.
    public static void DoExplosionDamage(Vector3 sourcePos, float radius, float damage, int blockingMask, uint gearCategoryId)
    {
        foreach (var target in UnityEngine.Object.FindObjectsOfType<Component>())
        {
            var away = target.transform.position - sourcePos;
            if (away.magnitude <= radius &&
                Il2CppInterop.Runtime.Injection.ClassInjector.Registered.TryGetValue(target.GetType(), out var interfaces) &&
                interfaces.Contains(typeof(IDamageable)))
            {
                ((dynamic)target).ExplosionDamage(damage, sourcePos, away.normalized * (radius - away.magnitude), gearCategoryId);
            }
        }
    }
}

public class ItemReplicator
{
    public GameObject Item;
    public void Despawn() => UnityEngine.Object.Destroy(Item);
}

public class ItemReplicationWrapper
{
    public ItemReplicator Replicator;
}

public class ConsumableInstance : MonoBehaviour
{
    public Player.PlayerAgent Owner;
    public ConsumableInstance(IntPtr pointer) : base(pointer) { }
    public ItemReplicationWrapper ReplicationWrapper => new() { Replicator = new() { Item = gameObject } };
}

public class SentryGunInstance : MonoBehaviour
{
    public Player.PlayerAgent Owner;
    public CellSoundPlayer Sound = new();
    public SentryGunInstance(IntPtr pointer) : base(pointer) { }
    public ItemReplicator Replicator => new() { Item = gameObject };
    public void OnSpawn() { }
    public void OnGearSpawnComplete() { }

    public bool TryGetTargetAimPos(out Vector3 pos)
    {
        pos = transform.position + transform.forward;
        return true;
    }
}

public class SentryGunInstance_Detection : MonoBehaviour
{
    public bool m_targetPlayers;
    public SentryGunInstance_Detection(IntPtr pointer) : base(pointer) { }
    public void Setup() => m_targetPlayers = false;
}

public class SentryGunInstance_ScannerVisuals_Plane : MonoBehaviour
{
    public Color m_scanningColor;
    public SentryGunInstance_ScannerVisuals_Plane(IntPtr pointer) : base(pointer) { }
    public void Setup() => m_scanningColor = new(1, 0, 0);
}

public class SentryGunPlacementIndicator : MonoBehaviour
{
    public Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<Transform> m_raycastCorners;
    public SentryGunPlacementIndicator(IntPtr pointer) : base(pointer) { }
    public void SetVisible(bool visible) => m_raycastCorners = new(4);
}

public class GenericDamageComponent : MonoBehaviour
{
    public GenericDamageComponent(IntPtr pointer) : base(pointer) { }
}

public class MineDeployerInstance_Detonate_Explosive : MonoBehaviour
{
    public Il2CppSystem.Action OnDetonationDone;
    public MineDeployerInstance_Detonate_Explosive(IntPtr pointer) : base(pointer) { }
    public void Setup() { }
}
