/*
 * Turns a thrown consumable into a dropped sentry gun. The item spawns the gear described by a
 * serialized gear string, either where it first hits something or where it comes to rest. Only the
 * master spawns the gear and then despawns the throwable through its replicator.
 */
using GTFO.API;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;
using ItemReplicationManager = Player.ItemReplicationManager;

namespace LockoutThree
{
    [RegisterTypeInIl2Cpp]

    public class ThrowableSentry : ConsumableInstance
    {
        public static Gear.GearIDRange s_SentrygunGear = new Gear.GearIDRange("{\"Ver\":1,\"Name\":\"Mechatronic B5 LFR\",\"Packet\":{\"Comps\":{\"Length\":11,\"a\":{\"c\":1,\"v\":13},\"b\":{\"c\":2,\"v\":12},\"c\":{\"c\":3,\"v\":97},\"d\":{\"c\":4,\"v\":11},\"e\":{\"c\":5,\"v\":4},\"f\":{\"c\":12,\"v\":13},\"g\":{\"c\":16,\"v\":2},\"h\":{\"c\":27,\"v\":9},\"i\":{\"c\":40,\"v\":2},\"j\":{\"c\":42,\"v\":2}},\"MatTrans\":{\"tDecalA\":{\"scale\":0.1},\"tDecalB\":{\"scale\":0.1},\"tPattern\":{\"scale\":0.1}},\"publicName\":{\"data\":\"Mechatronic B5 LFR\"}}}");

        public ThrowableSentry(IntPtr hdl) : base(hdl) { }

        private Rigidbody m_RigidBody;

        /// <summary>
        /// Start time; the rest check in Update also requires more than one second to have passed
        /// since Start.
        /// </summary>
        private float m_Timestamp;

        private void Start()
        {
            m_RigidBody = GetComponent<Rigidbody>();
            m_Timestamp = Time.time;
        }

        private void OnCollisionEnter(Collision other)
        {
            SpawnSentrygun(other.contacts[0].point, Quaternion.Euler(other.contacts[0].normal));
        }
        private void Update()
        {
            if(m_RigidBody.velocity.magnitude < 1 && Time.time - m_Timestamp > 1)
            {
                SpawnSentrygun(transform.position, Quaternion.Euler(Vector3.up));
            }
        }

        private void SpawnSentrygun(Vector3 position, Quaternion rotation)
        {
            // Clients other than the master return here and leave the throwable in place. The
            // spawned gear is given the throwable's Owner and placed in the local player's course
            // node.
            if (!SNetwork.SNet.IsMaster)
            {
                return;
            }
            ItemReplicationManager.SpawnGear(s_SentrygunGear, null, Player.ItemMode.Dropped, position, rotation, Player.PlayerManager.GetLocalPlayerAgent().CourseNode, Owner, 999999, 999999);

            ReplicationWrapper.Replicator.Despawn();
        }


    }
}
