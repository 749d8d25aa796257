/*
 * A thrown consumable that turns into a placed item. The item appears at the first collision
 * point, or where the throw rests once it has flown for over a second and slowed below 1 unit per
 * second. Only the master spawns the dropped item (gear CRC 125), rotated 90 degrees about X, and
 * then despawns the thrown object.
 */
using GTFO.API;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace LockoutThree
{
    [RegisterTypeInIl2Cpp]

    public class ThrowableTripmine : ConsumableInstance
    {
        public ThrowableTripmine(IntPtr hdl) : base(hdl) { }

        private Rigidbody m_RigidBody;

        /// <summary>
        /// Throw time; it stops Update from spawning the item during the first second after the
        /// throw.
        /// </summary>
        private float m_Timestamp;

        private void Start()
        {
            m_RigidBody = GetComponent<Rigidbody>();
            m_Timestamp = Time.time;
        }

        private void OnCollisionEnter(Collision other)
        {
            // Uses the first contact point of the collision.
            SpawnMine(other.contacts[0].point, Quaternion.Euler(90, 0, 0));
        }
        private void Update()
        {
            if(m_RigidBody.velocity.magnitude < 1 && Time.time - m_Timestamp > 1)
            {
                SpawnMine(transform.position, Quaternion.Euler(90, 0, 0));
            }
        }
        private void SpawnMine(Vector3 position, Quaternion rotation)
        {
            // Clients return here; only the master spawns and despawns.
            if (!SNetwork.SNet.IsMaster)
            {
                return;
            }
            // The course node and owner both come from the master's local player agent.
            Player.ItemReplicationManager.SpawnItem(new Player.pItemData() { itemID_gearCRC = 125 }, null, Player.ItemMode.Dropped, position, rotation, Player.PlayerManager.GetLocalPlayerAgent().CourseNode, Player.PlayerManager.GetLocalPlayerAgent());
            ReplicationWrapper.Replicator.Despawn();
        }
    }
}
