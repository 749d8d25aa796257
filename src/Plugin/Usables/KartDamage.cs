/*
 * Lets a kart take hits through the game's damage calls by turning bullet, explosion and melee
 * damage into explosion forces on the kart's rigidbody; the other damage kinds do nothing. Each
 * force is applied locally. When the kart has a driver other than the local player, the force is
 * also sent over the network with that driver's slot index. Agent queries report the driver.
 */
using Agents;
using GTFO.API;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace LockoutThree
{
    [RegisterTypeInIl2Cpp]

    public class KartDamage : MonoBehaviour
    {
        /// <summary>
        /// The kart to push; when it is null, every damage call returns without effect.
        /// </summary>
        public KartKontroller Kart;

        public KartDamage(IntPtr hdl) : base(hdl) { }

        public void BulletDamage(float dam, Agent sourceAgent, Vector3 position, Vector3 direction, Vector3 normal, bool allowDirectionalBonus = false, float staggerMulti = 1, float precisionMulti = 1, uint gearCategoryId = 0)
        {
            if (Kart == null)
            {
                return;
            }
            // Multipliers below 1 are clamped to 1, so they can only raise the force; for example,
            // dam 2, precision 0.5 and stagger 2 give 2*8000*1*2 = 32000.
            SyncKartImpulse(dam * 8000 * Math.Max(precisionMulti, 1) * Math.Max(staggerMulti, 1), position, 50, 1.5f);
        }

        public void ExplosionDamage(float dam, Vector3 sourcePos, Vector3 force, uint gearCategoryId = 0)
        {
            if (Kart == null)
            {
                return;
            }
            // Uses the size of the force vector rather than dam; for example, a magnitude of 100
            // gives 800. The force is applied from one unit below the source, so it also pushes
            // the kart upward.
            SyncKartImpulse(force.magnitude * 8f, sourcePos - Vector3.up, 50, 3);

        }

        public void MeleeDamage(float dam, Agents.Agent sourceAgent, Vector3 position, Vector3 direction, float staggerMulti = 1, float precisionMulti = 1, float environmentMulti = 1, float backstabberMulti = 1, float sleeperMulti = 1, bool skipLimbDestruction = false, DamageNoiseLevel damageNoiseLevel = DamageNoiseLevel.None, uint gearCategoryId = 0)
        {
            // A driver hitting their own kart with melee has no effect; any other source gets a
            // fixed 8e5 force, whatever dam is.
            if (Kart == null || sourceAgent == Kart.Driver)
            {
                return;
            }
            SyncKartImpulse(8e5f, position, 50, 3);
        }

        public void FireDamage(float dam, Agent sourceAgent)
        {
        }

        public void FreezeDamage(float dam, Agent sourceAgent)
        {
        }

        public void GlueDamage(float glueAmount)
        {
        }

        public void PushDamage(float dam, Agent sourceAgent, Vector3 position, Vector3 direction)
        {
        }

        public void TentacleAttackDamage(float dam, Agent sourceAgent, Vector3 position)
        {
        }

        public void TentacleTrapGrabDamage(float dam, uint staticEnemyID)
        {
        }

        public void ParasiteTrapDamage(float dam, uint staticEnemyID)
        {
        }

        public void TentacleTankGrabDamage(float dam, Agent sourceAgent)
        {
        }

        public void TentacleGrabStop()
        {
        }

        public void ShooterProjectileDamage(float dam, Vector3 position)
        {
        }

        public void FallDamage(float dam)
        {
        }

        public void NoAirDamage(float dam)
        {
        }

        public void ParasiteDamage(float dam)
        {
        }

        public IDamageable GetBaseDamagable()
        {
            // Wraps this object's native pointer as the interface type.
            return new IDamageable(Pointer);
        }

        public Agents.Agent GetBaseAgent()
        {
            if (Kart != null)
            {
                return Kart.Driver;
            }
            return null;
        }

        public float GetHealthRel()
        {
            return Single.MaxValue;
        }

        public Vector3 DamageTargetPos => transform.position;
        public string DebugName => "(10c)d0cr3d";
        public uint TempSearchID { get; set; }
        public bool IgnoreGlue => true;

        public void SyncKartImpulse(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            // The force is always applied on this client first; the network event is skipped when
            // the kart has no driver or the local player is driving.
            Kart.RigidBody.AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier);

            if (Kart.Driver != null && Kart.Driver != Player.PlayerManager.GetLocalPlayerAgent())
            {
                NetworkAPI.InvokeEvent<pImpulse>(nameof(NetworkManager.SyncKartImpulse), new pImpulse()
                {
                    force = explosionForce,
                    position = explosionPosition,
                    radius = explosionRadius,
                    upwardsModifier = upwardsModifier,
                    kartIdx = Kart.Driver.PlayerSlotIndex,
                }, SNetwork.SNet_ChannelType.GameNonCritical);
            }
        }
    }
}
