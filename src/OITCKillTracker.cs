/*
 * Reports the projectile's shooter to OneInTheChamberManager.OnPlayerKill whenever the projectile
 * strikes another player. Initialize must run first, since it stores the manager and registers
 * OnHit with the sibling ProjectileHit.
 */
using UnityEngine;

namespace TeldaRa
{
    public class OITCKillTracker : MonoBehaviour
    {
        private OneInTheChamberManager manager;
        private ProjectileHit projectileHit;

        public void Initialize(OneInTheChamberManager mgr)
        {
            manager = mgr;
            projectileHit = GetComponent<ProjectileHit>();
            if (projectileHit != null)
            {
                projectileHit.AddHitActionWithData(OnHit);
            }
        }

        private void OnHit(HitInfo hit)
        {
            if (!manager || !projectileHit || hit == null || hit.collider == null)
            {
                return;
            }

            Player shooter = projectileHit.ownPlayer;
            if (shooter == null)
            {
                return;
            }

            // Searching parents lets a hit on any child collider of a player count; self-hits and
            // non-player surfaces stop here.
            Player targetPlayer = hit.collider.GetComponentInParent<Player>();
            if (targetPlayer == null || targetPlayer == shooter || targetPlayer.data == null)
            {
                return;
            }

            manager.OnPlayerKill(shooter);
        }
    }
}
