/*
 * A mine blinks and waits for a short arming delay after Arm; without Arm it never triggers. Once
 * armed, it checks each player's distance every frame and explodes on the first one inside its
 * trigger range. The explosion spawns the particle effect and damages every player within a radius
 * that grows with the owner gun's damage. Damage falls from 100% at the center to 60% at the edge,
 * and the mine then destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TeldaRa
{
    public class MineInstance : MonoBehaviour
    {
        // --- Visuals / behavior ---
        [HideInInspector] public Player owner;
        [HideInInspector] public Gun ownerGun;

        // Damage snapshot (BASE_BULLET_DAMAGE * owner's gun damage)
        [HideInInspector] public float damageFraction = MineFactory.DAMAGE_FRACTION;
        [HideInInspector] public float damageTuner    = MineFactory.DAMAGE_TUNER;
        [HideInInspector] public float baseBulletDamage = MineFactory.BASE_BULLET_DAMAGE;
        [HideInInspector] public float bulletDamageSnapshot = MineFactory.BASE_BULLET_DAMAGE;

        [HideInInspector] public SpriteRenderer visual;
        [HideInInspector] public float visualScale = 5f;

        private bool  _armed;
        private float _blinkT;
        private float _triggerRadius;

        private const float TriggerScale      = 1.4f; // make explosions happen slightly ahead of visuals
        private const float ExtraTriggerMargin = 0.45f; // extra margin
        private const float PlayerSoftRadius  = 0.2f; // encourages triggering a bit earlier on contact
        private const float BaseRadius        = 2.2f;

        public void Arm()
        {
            StartCoroutine(ArmDelay());
        }

        private IEnumerator ArmDelay()
        {
            yield return new WaitForSeconds(0.06f);
            _armed = true;
            RecalcTriggerRadius();
        }

        private void OnEnable()
        {
            RecalcTriggerRadius();
        }

        private void RecalcTriggerRadius()
        {
            // With the factory sprite at 5x scale the bounds extents are 0.2, so the radius is 0.2
            // × 1.4 + 0.45 = 0.73; without a renderer it is 0.5 × 5 × 1.4 + 0.45 = 3.95.
            if (visual != null)
                _triggerRadius = Mathf.Max(visual.bounds.extents.x, visual.bounds.extents.y) * TriggerScale + ExtraTriggerMargin;
            else
                _triggerRadius = (0.5f * visualScale) * TriggerScale + ExtraTriggerMargin;
        }

        private void Update()
        {
            if (visual != null)
            {
                _blinkT += Time.deltaTime * 6f;
                // Alpha swings between 0.2 and 1.0 about once every 1.05 s.
                float a = 0.6f + (Mathf.Sin(_blinkT) * 0.4f);
                var c = visual.color; c.a = Mathf.Clamp01(a); visual.color = c;
            }

            if (!_armed) return;

            var players = PlayerManager.instance.players;
            for (int i = 0; i < players.Count; i++)
            {
                var p = players[i];
                if (p == null) continue;

                float dist = Vector2.Distance(p.transform.position, transform.position);
                // The owner counts too; e.g. with a 0.73 trigger radius, a player within 0.93
                // units sets it off.
                if (dist <= _triggerRadius + PlayerSoftRadius)
                {
                    Explode();
                    return;
                }
            }
        }

        private void Explode()
        {
            float gunMul = (ownerGun != null) ? Mathf.Max(0.05f, ownerGun.damage) : 1f;
            // Gun damage 2 gives (2 − 1) × 0.6 + 1 = 1.6; the clamp keeps the growth within 0.7 to
            // 2.5.
            float growFactor = Mathf.Clamp((gunMul - 1f) * 0.6f + 1f, 0.7f, 2.5f);
            float visualFactor = 0.65f + 0.12f * visualScale;
            // At gun damage 1 and scale 5 this is 2.2 × 1 × 1.25 = 2.75; the floor keeps the blast
            // slightly wider than the trigger range.
            float radius = Mathf.Max(BaseRadius * growFactor * visualFactor, _triggerRadius + 0.05f);

            MineFactory.SpawnExplosionPS(transform.position, radius);

            // Compute explosion damage from the snapshot and 0.7 fraction
            float baseExplosionDamage = bulletDamageSnapshot * damageFraction * damageTuner;

            // Damage falloff
            var players = PlayerManager.instance.players;
            foreach (var p in players)
            {
                if (p == null || p.data == null) continue;

                float dist = Vector2.Distance(p.transform.position, transform.position);
                if (dist > radius) continue;

                // More damage at center, less at edge (simple falloff)
                float falloff   = Mathf.Lerp(1.0f, 0.6f, dist / radius);
                // At gun damage 1, a player halfway out takes 38.5 × 0.8 = 30.8; any player in
                // range takes at least 1.
                float dmg       = Mathf.Max(1f, baseExplosionDamage * falloff);

                Vector2 dir = ((Vector2)p.transform.position - (Vector2)transform.position).normalized;
                // A player exactly on the mine gives a zero direction, which would scale to a zero
                // damage vector, so it is pushed upward instead.
                if (dir.sqrMagnitude < 0.000001f) dir = Vector2.up;

                p.data.healthHandler.TakeDamage(                    
                    dir * dmg,
                    transform.position,
                    new Color(1f, 0.25f, 0.05f, 1f),
                    null,
                    owner,
                    true,
                    false
                );
            }

            Destroy(gameObject);
        }
    }
}
