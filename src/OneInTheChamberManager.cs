using System.Collections.Generic;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Tags each of the owner's projectiles with an OITCKillTracker, makes every opponent die from
    /// one hit, and reloads the owner's gun when one of its projectiles lands a kill.
    /// </summary>
    public class OneInTheChamberManager : MonoBehaviour
    {
        private Player owner;
        private Gun gun;
        /// <summary>
        /// Only the InstaDeath components this manager added; ones already present stay untouched
        /// on destroy.
        /// </summary>
        private readonly List<OneInTheChamberInstaDeath> addedInstaDeaths = new List<OneInTheChamberInstaDeath>();

        public void Init(Player p)
        {
            owner = p;
            gun = p.data.weaponHandler.gun;

            // Unsubscribing first keeps exactly one subscription when Init runs for several copies.
            gun.ShootPojectileAction -= OnProjectileShot;
            gun.ShootPojectileAction += OnProjectileShot;

            foreach (var other in PlayerManager.instance.players)
            {
                if (other == owner) continue;
                if (other.GetComponent<OneInTheChamberInstaDeath>()) continue;
                addedInstaDeaths.Add(other.gameObject.AddComponent<OneInTheChamberInstaDeath>());
            }
        }

        private void OnProjectileShot(GameObject projectile)
        {
            var tracker = projectile.AddComponent<OITCKillTracker>();
            tracker.Initialize(this);
        }

        public void OnPlayerKill(Player shooter)
        {
            if (shooter != owner) return;

            // The bullet comes back.
            gun.GetComponent<GunAmmo>().ReloadAmmo(true);
        }

        private void OnDestroy()
        {
            if (gun != null) gun.ShootPojectileAction -= OnProjectileShot;

            foreach (var instaDeath in addedInstaDeaths)
                if (instaDeath != null) Destroy(instaDeath);
            addedInstaDeaths.Clear();
        }
    }
}
