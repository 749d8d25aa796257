/*
 * Turns a sentry gun into a timed bomb. Start schedules detonation 20 seconds out, and Update
 * beeps once a second, then every 0.25 seconds in the final three. Detonate plays an explosion
 * effect and sound, deals explosion damage at the sentry and despawns it through its replicator.
 */
using AK;
using FX_EffectSystem;
using Il2CppInterop.Runtime.Attributes;
using Player;
using UnityEngine;

namespace LockoutThree;

public class SentryGunTimer : MonoBehaviour
{
    private SentryGunInstance m_Sentry = null!;
    private float m_DetonateTimestamp;
    private float m_FastBeepTimestamp;
    private float m_BeepTimestamp;
    private float m_BeepDelay;
    private static FX_Pool s_ExplosionVFX = null!;

    public SentryGunTimer(nint hdl) : base(hdl)
    {
    }

    /// <summary>
    /// The effect pool is looked up once and shared by all timers.
    /// </summary>
    public static FX_Pool ExplosionVFX
    {
        get
        {
            if (s_ExplosionVFX == null)
            {
                var asset = AssetShards.AssetShardManager.GetLoadedAsset<GameObject>("Assets/AssetPrefabs/FX_Effects/FX_Tripmine.prefab");
                s_ExplosionVFX = FX_Manager.GetEffectPool(asset);
            }

            return s_ExplosionVFX;
        }
    }

    void Start()
    {
        m_Sentry = GetComponent<SentryGunInstance>();
        m_DetonateTimestamp = Time.time + 20.0f;
        m_FastBeepTimestamp = m_DetonateTimestamp - 3.0f;
        m_BeepDelay = 1.0f;
        m_BeepTimestamp = Time.time + m_BeepDelay;
    }

    void Update()
    {
        if (Time.time > m_BeepTimestamp)
        {
            if (Time.time > m_FastBeepTimestamp)
            {
                m_BeepDelay = 0.25f;
            }
            
            m_Sentry.Sound.Post(EVENTS.TERMINAL_PING_MARKER_SFX, true);
            // Advancing from the old timestamp keeps the beeps on a fixed schedule instead of
            // drifting with frame time.
            m_BeepTimestamp += m_BeepDelay;
        }

        if (Time.time > m_DetonateTimestamp)
        {
            Detonate();
        }
    }

    [HideFromIl2Cpp]
    private void Detonate()
    {
        ExplosionVFX.AquireEffect().Play(null, m_Sentry.transform.position, Quaternion.LookRotation(m_Sentry.transform.up));
        CellSound.Post(EVENTS.STICKYMINEEXPLODE, m_Sentry.transform.position);
        // The damage centre sits 0.25 units above the sentry.
        DamageUtil.DoExplosionDamage(m_Sentry.transform.position + Vector3.up * 0.25f, 20.0f, 0.0f, LayerManager.MASK_PROJECTILE_BLOCKERS, 0);
        ItemReplicationManager.DeSpawn(m_Sentry.Replicator);
    }
}
