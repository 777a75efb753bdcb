/*
 * On each projectile hit, spawns an active mine clone at the effect's position. It fills the clone
 * with the shooter, their gun and a damage snapshot of 55 × gun damage, then starts the clone's
 * arming delay.
 */
using UnityEngine;

namespace TeldaRa
{
    public class MineRayHitEffect : RayHitEffect
    {
        private Player   _owner;
        private Gun      _ownerGun;
        private bool     _cached;

        private void CacheFromProjectile()
        {
            // Lookups run once; a missing player or gun stays null for the component's lifetime.
            if (_cached) return;
            _owner    = GetComponentInParent<Player>();
            _ownerGun = GetComponentInParent<Gun>();
            _cached   = true;
        }

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            CacheFromProjectile();

            var spawnPos = transform.position;

            // ---- Spawn a copy of the prefab mine
            var mineGo = Object.Instantiate(MineFactory.GetOrCreateMinePrefab(), spawnPos, Quaternion.identity);
            // The template is inactive, so the clone would otherwise never run.
            mineGo.SetActive(true);

            float gunMul = (_ownerGun != null) ? Mathf.Max(0.05f, _ownerGun.damage) : 1f;
            // Gun damage 1.5 gives 82.5; damage below 0.05 counts as 0.05.
            float bulletDamage = MineFactory.BASE_BULLET_DAMAGE * gunMul;

            var inst = mineGo.GetComponent<MineInstance>();
            inst.owner               = _owner;
            inst.ownerGun            = _ownerGun;
            inst.damageFraction      = MineFactory.DAMAGE_FRACTION;
            inst.damageTuner         = MineFactory.DAMAGE_TUNER;
            inst.baseBulletDamage    = MineFactory.BASE_BULLET_DAMAGE;
            inst.bulletDamageSnapshot= bulletDamage;

            inst.Arm(); // small delay before it can trigger

            return HasToReturn.canContinue;
        }
    }
}
