/*
 * Turns a player's Uppercut stacks into an upward launch on players hit by their projectiles.
 * UppercutRuntime counts card copies and, while it has any, polls every 0.25 s to subscribe
 * OnProjectileShot to whichever gun the player currently holds. Each fired projectile gets an
 * UppercutHitEffect carrying the stack count at that moment. On the first hit on another living
 * player, that effect applies an upward impulse scaled by stacks and the target's max health and
 * lengthens their flying time. It also spawns a yellow ball that UppercutPunchAnimator moves,
 * scales and destroys, with the sprite and trail material shared through static fields.
 */
using System.Collections;
using UnityEngine;
using UnboundLib;

namespace TeldaRa
{
    /// <summary>
    /// Unity refuses a second copy on the same object, so all stacks live in one counter.
    /// </summary>
    [DisallowMultipleComponent]
    public class UppercutRuntime : MonoBehaviour
    {
        private Player owner;
        private int stacks = 0;
        private Coroutine ensureLoop;

        // Moderate uppercut force
        private const float UppercutForcePerStack = 17_000f;

        public void AddStack(Player p)
        {
            // A null player keeps the earlier owner.
            owner = p ?? owner;
            stacks++;

            // The loop starts only once, on the first stack.
            if (ensureLoop == null)
                ensureLoop = StartCoroutine(EnsureGunCoroutine());
        }

        public void RemoveStack()
        {
            // Extra removals are ignored, so the count never goes below zero.
            if (stacks <= 0) return;
            stacks--;

            if (stacks == 0)
            {
                if (ensureLoop != null) { StopCoroutine(ensureLoop); ensureLoop = null; }
                // Destroying the component runs OnDestroy, which unsubscribes from the current
                // gun.
                Destroy(this);
            }
        }

        private IEnumerator EnsureGunCoroutine()
        {
            var wait = new WaitForSeconds(0.25f);
            while (true)
            {
                // Polling picks up a gun that is swapped or created after the card was added.
                if (owner != null)
                    AttachToCurrentGun();
                yield return wait;
            }
        }

        private void AttachToCurrentGun()
        {
            var g = GetCurrentGun();
            if (g == null) return;

            // Removing before adding keeps a single subscription even though this runs every 0.25
            // s.
            g.ShootPojectileAction -= OnProjectileShot;
            g.ShootPojectileAction += OnProjectileShot;
        }

        private Gun GetCurrentGun()
        {
            if (!owner) return null;

            var holding = owner.GetComponent<Holding>();
            // The held item's Gun is preferred; otherwise the first Gun among the player's
            // children is used, inactive ones included.
            if (holding && holding.holdable)
                return holding.holdable.GetComponent<Gun>();

            return owner.GetComponentInChildren<Gun>(true);
        }

        private void OnProjectileShot(GameObject projectile)
        {
            if (!projectile || !owner) return;

            var hitEffect = projectile.GetComponent<UppercutHitEffect>();
            // Reuses an effect already on the projectile; Init then overwrites its values.
            if (!hitEffect) hitEffect = projectile.AddComponent<UppercutHitEffect>();

            // The stack count is copied now, so cards gained or lost later do not change
            // projectiles already in flight.
            hitEffect.Init(owner, stacks, UppercutForcePerStack);
        }

        private void OnDestroy()
        {
            // Only the gun held at this moment is unsubscribed.
            var g = GetCurrentGun();
            if (g != null) g.ShootPojectileAction -= OnProjectileShot;
            if (ensureLoop != null) { StopCoroutine(ensureLoop); ensureLoop = null; }
        }
    }

    // RayHitEffect attached to projectile
    public class UppercutHitEffect : RayHitEffect
    {
        // Made on the first hit and shared by every punch, so hits don't pile up textures and
        // materials.
        private static Sprite s_punchBallSprite;
        private static Material s_trailMaterial;
        private Player sourcePlayer;
        private int stacks;
        private float forcePerStack;
        /// <summary>
        /// Set on the first qualifying hit, so each projectile launches at most one player, once.
        /// </summary>
        private bool hasTriggered = false;

        public void Init(Player source, int stackCount, float force)
        {
            sourcePlayer = source;
            stacks = stackCount;
            forcePerStack = force;
        }

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            // Every path returns canContinue, so the projectile's other hit handling proceeds.
            if (hasTriggered || !sourcePlayer) return HasToReturn.canContinue;

            // Find target from collider
            var targetPlayer = hit?.collider != null
                ? hit.collider.GetComponentInParent<Player>()
                : null;

            // Alternative method
            if (targetPlayer == null && hit?.transform != null)
                targetPlayer = hit.transform.GetComponentInParent<Player>();

            // The shooter, players without data and dead players are skipped without using up the
            // trigger.
            if (targetPlayer != null && targetPlayer != sourcePlayer && targetPlayer.data && !targetPlayer.data.dead)
            {
                hasTriggered = true;

                Debug.Log($"[Uppercut] Hit {targetPlayer.name} with {stacks} stacks");

                // Apply force + VFX
                ApplyUppercutForce(targetPlayer);
                SpawnVFX(targetPlayer);
            }

            return HasToReturn.canContinue;
        }

        private void ApplyUppercutForce(Player target)
        {
            var targetHealth = target.data?.healthHandler;
            if (targetHealth == null) return;

            // Moderate force scaling with max health
            float stackMultiplier = forcePerStack * stacks;
            float targetMaxHealth = target.data.maxHealth;
            // Max health up to 100 gives a factor of 1. For example, 2 stacks on a target with 250
            // max health give 17,000 × 2 × 2.5 = 85,000.
            float healthScaling = Mathf.Max(1f, targetMaxHealth / 100f);
            float finalForce = stackMultiplier * healthScaling;

            Debug.Log($"[Uppercut] Applying force {finalForce} to {target.name} (stacks: {stacks})");

            // Use CallTakeForce (most reliable method in Rounds)
            Vector2 launchForce = Vector2.up * finalForce;
            // The force goes straight up as an impulse, whatever the projectile's direction.
            targetHealth.CallTakeForce(
                launchForce,
                ForceMode2D.Impulse,
                true,
                true,
                0.2f
            );

            // Extend flying time based on stacks
            float extraFlyingTime = 0.15f + ((stacks - 1) * 0.05f);
            // For example, 1 stack gives 0.15 s and 3 stacks give 0.25 s. A longer flyingFor
            // already set is kept.
            targetHealth.flyingFor = Mathf.Max(targetHealth.flyingFor, extraFlyingTime);
        }

        private void SpawnVFX(Player target)
        {
            if (!target) return;

            // Create punch ball at player's LEG position
            var punchObject = new GameObject("UppercutPunch_VFX");

            // Position at player's feet, slightly below
            Vector3 feetPos = target.transform.position;
            // The ball starts 1.2 units below the target's transform position.
            punchObject.transform.position = feetPos + Vector3.down * 1.2f; // Punch starts at feet

            // Create bright yellow ball sprite
            var spriteRenderer = punchObject.AddComponent<SpriteRenderer>();
            // The sprite is built on first use and cached in the static field.
            spriteRenderer.sprite = s_punchBallSprite ? s_punchBallSprite : (s_punchBallSprite = CreatePunchBallSprite());
            spriteRenderer.color = new Color(1f, 1f, 0.3f, 1f); // Bright yellow
            spriteRenderer.sortingOrder = 1000; // Always on top

            // Larger, more visible
            punchObject.transform.localScale = Vector3.one * 3f;

            // Add trail effect for better visibility
            var trailRenderer = punchObject.AddComponent<TrailRenderer>();
            trailRenderer.time = 0.5f;
            trailRenderer.startWidth = 0.8f;
            trailRenderer.endWidth = 0.1f;
            // The material is created once, from the built-in Sprites/Default shader.
            trailRenderer.material = s_trailMaterial ? s_trailMaterial : (s_trailMaterial = new Material(Shader.Find("Sprites/Default")));
            var trailGradient = new Gradient();
            trailGradient.SetKeys(
                new GradientColorKey[] {
            new GradientColorKey(new Color(1f, 1f, 0.3f), 0f),
            new GradientColorKey(new Color(1f, 0.7f, 0.1f), 1f)
                },
                new GradientAlphaKey[] {
            new GradientAlphaKey(0.9f, 0f),
            new GradientAlphaKey(0f, 1f)
                }
            );
            // The trail fades from yellow to orange, and from 0.9 alpha to none, over its 0.5 s
            // life.
            trailRenderer.colorGradient = trailGradient;

            // Animator for upward punch motion
            var animator = punchObject.AddComponent<UppercutPunchAnimator>();
            // Over 0.4 s the animator raises the ball 2.5 units, pops its scale from 2 to 4 and
            // back down to 0.5, fades it and then destroys it. This replaces the 3x scale set
            // above from its first frame.
            animator.StartAnimation(target.transform, 0.4f);
        }

        private Sprite CreatePunchBallSprite()
        {
            // A 64x64 texture, built once: a disc of radius 25.6 px with a 2 px outline ring.
            int size = 64;
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            var pixels = new Color[size * size];

            // Clear background
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = Color.clear;

            // Create bright yellow ball with glow
            Vector2 center = new Vector2(size / 2f, size / 2f);
            float radius = size * 0.4f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), center);
                    // For example, pixel (32,10) is 22 px from the centre and inside the disc, so
                    // its colour lies 22/25.6 ≈ 0.86 of the way from the pale centre to the edge
                    // yellow. Pixels beyond the outline ring stay clear.
                    if (dist <= radius)
                    {
                        // Bright yellow core with slightly darker yellow edge
                        float gradientFactor = dist / radius;
                        Color pixelColor = Color.Lerp(
                            new Color(1f, 1f, 0.7f, 1f), // Bright yellow center
                            new Color(1f, 0.9f, 0.2f, 1f), // Slightly darker yellow edge
                            gradientFactor
                        );
                        // Row-major indexing matches the layout SetPixels expects, with row 0 at
                        // the bottom.
                        pixels[y * size + x] = pixelColor;
                    }
                    else if (dist <= radius + 2)
                    {
                        // Subtle outline
                        pixels[y * size + x] = new Color(0.8f, 0.6f, 0f, 1f); // Gold outline
                    }
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Bilinear;

            // Without a pixels-per-unit argument Unity uses 100, so the sprite is 0.64 units
            // across before scaling.
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }
    }
}
