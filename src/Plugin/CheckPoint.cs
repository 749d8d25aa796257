/*
 * Reports each kart entering this trigger to that kart's controller, passing itself so the
 * controller can read CheckPointIdx.
 */
using UnityEngine;

namespace LockoutThree
{

    public class CheckPoint: MonoBehaviour
    {
        public int CheckPointIdx;
        /// <summary>
        /// Searches for the kart controller on the collider, then on its parents, then on its
        /// children; colliders with none are ignored.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            var kart = other.GetComponent<KartKontroller>();
            if (kart == null)
            {
                kart = other.GetComponentInParent<KartKontroller>();
            }
            if (kart == null)
            {
                kart = other.GetComponentInChildren<KartKontroller>();
            }
            if (kart == null)
            {
                return;
            }
            kart.EnterCheckpoint(this);
        }
        public CheckPoint(IntPtr hdl) : base(hdl) { }
    }
}
