/*
 * Implements a respawning pickup. When a kart with a driver enters the trigger, the pickup hides
 * itself, plays a sound and an effect, and asks the master for an item roll for that driver's
 * slot. Non-master clients send that request as a network event, while the master calls the
 * handler directly. Update shows the pickup again three seconds later.
 */
using GTFO.API;
using Il2CppInterop.Runtime.Injection;
using SNetwork;
using UnityEngine;

namespace LockoutThree
{
    [RegisterTypeInIl2Cpp]
    public class ItemPickupTrigger : MonoBehaviour
    {
        public struct ItemDefinition
        {
            public uint ID;
            public int ammo;
        }

        /// <summary>
        /// Time when the pickup reappears, where -1 means it is visible and idle. It starts at 0,
        /// so the first Update enables the renderer and collider and sets it to -1.
        /// </summary>
        private float m_RespawnTimestamp;

        private Renderer m_Renderer;
        private Collider m_Collider;
        private static FX_EffectSystem.FX_Pool s_ExplosionVFX;

        /// <summary>
        /// Loads the effect pool on first access and caches it in the static field, which all
        /// pickups share.
        /// </summary>
        public static FX_EffectSystem.FX_Pool ExplosionVFX
        {
            get
            {
                if (s_ExplosionVFX == null)
                {
                    s_ExplosionVFX = FX_EffectSystem.FX_Manager.GetEffectPool(AssetShards.AssetShardManager.GetLoadedAsset<GameObject>("Assets/AssetPrefabs/FX_Effects/FX_TripmineGlue.prefab"));
                }
                return s_ExplosionVFX;
            }
        }

        /// <summary>
        /// Item IDs paired with ammo counts; the zero entry carries no ammo.
        /// </summary>
        public static ItemDefinition[] s_ValidItems = {
            new() { ID = 0, ammo = 0 },
            new() { ID = 1000, ammo = 5 },
            new() { ID = 1001, ammo = 1 },
            new() { ID = 1002, ammo = 3 }
        };

        public ItemPickupTrigger(IntPtr hdl) : base(hdl) { }


        private void Start()
        {
            m_Collider = GetComponent<Collider>();
            m_Renderer = GetComponent<Renderer>();
        }

        private void OnTriggerEnter(Collider other)
        {
            var kart = other.GetComponent<KartKontroller>() ?? other.GetComponentInParent<KartKontroller>() ?? other.GetComponentInChildren<KartKontroller>();
            if (kart == null)
            {
                return;
            }

            var player = kart.Driver;

            if (player == null)
            {
                return;
            }

            TriggerPickup(player);
        }

        /// <summary>
        /// Disabling the collider blocks repeat triggers until Update restores it; for example, a
        /// pickup at Time.time 10 respawns at 13.
        /// </summary>
        private void TriggerPickup(Player.PlayerAgent player)
        {
            m_Renderer.enabled = false;
            m_Collider.enabled = false;
            m_RespawnTimestamp = Time.time + 3;

            player.Sound.Post(AK.EVENTS.GUI_BOOSTER_RECEIVED, true);

            ExplosionVFX.AquireEffect().Play(null, transform.position, Quaternion.LookRotation(transform.up));
            CellSound.Post(AK.EVENTS.STICKYMINEEXPLODE, transform.position);

            // Only the master calls the handler locally, and it passes 0 as the first argument.
            if (!Player.PlayerManager.GetLocalPlayerAgent().Owner.IsMaster)
            {
                NetworkAPI.InvokeEvent<int>(nameof(NetworkManager.SyncRequestItemRNG), player.PlayerSlotIndex, SNet_ChannelType.GameNonCritical);
                return;
            }

            NetworkManager.SyncRequestItemRNG(0, player.PlayerSlotIndex);
        }

        private void Update()
        {
            if(Time.time < m_RespawnTimestamp || m_RespawnTimestamp == -1)
            {
                return;
            }

            m_Renderer.enabled = true;
            m_Collider.enabled = true;
            m_RespawnTimestamp = -1;
        }
    }
}
