/*
 * Gives a player a block-triggered drain. Each block picks the closest living opponent in range
 * and starts a coroutine that pins the owner above that opponent, damages them every frame and
 * heals the owner by the damage times its lifeSteal stat. One component per player counts card
 * copies: each copy adds two seconds of drain and multiplies the block cooldown by 1.3. The
 * component tears itself down when the last copy is removed. During a drain the owner's colliders,
 * input, weapon, jump, movement and block are switched off, then restored. Update shows a fangs
 * marker when a drain could start, and aborts a drain if either side dies or disappears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnboundLib.GameModes;

namespace TeldaRa
{
    /// <summary>
    /// Only one runtime may sit on a player, so every copy adds to the same instance through
    /// AddStack instead of adding another component.
    /// </summary>
    [DisallowMultipleComponent]
    public class VampireRuntime : MonoBehaviour
    {
        /// <summary>
        /// Total drain time is this times stacks: one copy gives 2 s and three copies give 6 s.
        /// </summary>
        private const float SuckDurationPerStack = 2.0f;
        /// <summary>
        /// FindNearestEnemy compares with less-than, so an enemy exactly 4 units away is never
        /// chosen.
        /// </summary>
        private const float SuckRange = 4.0f;
        /// <summary>
        /// Applied as SuckDPS × Time.deltaTime each frame, about 0.33 per frame at 60 fps, so an
        /// uninterrupted one-copy drain deals 40 damage.
        /// </summary>
        private const float SuckDPS = 20.0f;
        /// <summary>
        /// Raised to the power of stacks: 1.3 for one copy, 1.69 for two, about 2.197 for three.
        /// </summary>
        private const float BlockCdMultiplier = 1.3f;

        private Player owner;
        private Block block;
        private HealthHandler health;
        /// <summary>
        /// Drives both drain length and cooldown factor; when RemoveStack brings it to zero, the
        /// component is destroyed.
        /// </summary>
        private int stacks;
        /// <summary>
        /// Prevents OnBlock from being added to BlockAction twice; only Cleanup clears it.
        /// </summary>
        private bool subscribed;
        /// <summary>
        /// Holds a value only while a drain runs, so Update can detect that the target died or
        /// vanished.
        /// </summary>
        private Player currentTarget;
        private GameObject fangsIndicator;
        private ParticleSystem bloodSplatter;
        // Made on the first drain and shared by every splatter, so drains don't pile up materials.
        private static Material s_bloodMaterial;
        /// <summary>
        /// The factor currently folded into block.cdMultiplier, kept so it can be divided back out
        /// before a new one is applied or on cleanup.
        /// </summary>
        private float appliedCdMultiplier = 1.0f;

        /// <summary>
        /// Also read by other players' runtimes in FindNearestEnemy.
        /// </summary>
        public bool IsCurrentlySucking { get; private set; }

        /// <summary>
        /// Called once per card copy; null arguments keep the previously stored references, so the
        /// stack still counts without losing the handles.
        /// </summary>
        public void AddStack(Player p, Block b, HealthHandler h)
        {
            owner = p ?? owner;
            block = b ?? block;
            health = h ?? health;
            stacks += 1;

            EnsureSubscribed();
            ApplyBlockCooldownMultiplier();

            // Subscribe to revive events
            if (health != null)
            {
                // Removing before adding leaves exactly one OnRevive handler, however many copies
                // are added.
                health.reviveAction -= OnRevive;
                health.reviveAction += OnRevive;
            }

            // Create fangs indicator
            CreateFangsIndicator();
        }

        /// <summary>
        /// Does nothing at zero stacks, so extra removals cannot drive the count negative.
        /// </summary>
        public void RemoveStack()
        {
            if (stacks <= 0)
                return;

            stacks -= 1;
            // Last copy: Cleanup undoes the cooldown factor and block subscription before the
            // self-destroy. OnDestroy then runs Cleanup again, where the reset flag and factor
            // make those steps no-ops.
            if (stacks == 0)
            {
                if (health != null)
                {
                    health.reviveAction -= OnRevive;
                }

                Cleanup();
                UnityEngine.Object.Destroy(this);
                return;
            }

            // Copies remain, so the factor is recomputed, e.g. going from two copies to one
            // changes it from 1.69 to 1.3.
            ApplyBlockCooldownMultiplier();
        }

        /// <summary>
        /// Re-hooks events on re-enable only if AddStack already ran with a block.
        /// </summary>
        private void OnEnable()
        {
            if (stacks > 0 && block != null)
            {
                EnsureSubscribed();
                ApplyBlockCooldownMultiplier();
                if (health != null)
                {
                    health.reviveAction -= OnRevive;
                    health.reviveAction += OnRevive;
                }
            }
        }

        /// <summary>
        /// Unity calls this on every destruction, not just RemoveStack's, so the cooldown and
        /// control changes are undone either way.
        /// </summary>
        private void OnDestroy()
        {
            if (health != null)
            {
                health.reviveAction -= OnRevive;
            }
            Cleanup();
        }

        /// <summary>
        /// Both calls repeat harmlessly: the cooldown method returns early when the factor already
        /// matches, and EnsureSubscribed returns when already subscribed.
        /// </summary>
        private void OnRevive()
        {
            // Re-apply buffs after revive
            ApplyBlockCooldownMultiplier();
            EnsureSubscribed();
        }

        private void EnsureSubscribed()
        {
            if (subscribed || block == null)
                return;

            // The removal before adding prevents a double handler even if the flag and the event
            // disagree.
            block.BlockAction -= OnBlock;
            block.BlockAction += OnBlock;
            subscribed = true;
        }

        /// <summary>
        /// The trigger type is ignored, so every kind of block starts a search; a block during an
        /// active drain starts nothing.
        /// </summary>
        private void OnBlock(BlockTrigger.BlockTriggerType triggerType)
        {
            if (IsCurrentlySucking)
                return;

            Player nearestEnemy = FindNearestEnemy();
            if (nearestEnemy != null)
            {
                StartCoroutine(VampireSuck(nearestEnemy));
            }
        }

        private Player FindNearestEnemy()
        {
            // Unity's overloaded boolean test treats a destroyed owner as missing.
            if (!owner || PlayerManager.instance == null)
                return null;

            var players = PlayerManager.instance.players;
            if (players == null)
                return null;

            Player nearest = null;
            // Starting the best distance at the range means only players closer than SuckRange can
            // win, e.g. enemies at 3 and 5 units give the one at 3, and a lone enemy at 5 gives
            // null.
            float nearestDistance = SuckRange;

            foreach (Player player in players)
            {
                // Every other living player counts here; no team is compared.
                if (player && player != owner && player.data && !player.data.dead)
                {
                    // Skip if this player is already being sucked by another vampire
                    VampireRuntime otherVampire = player.GetComponent<VampireRuntime>();
                    // This reads the candidate's own VampireRuntime, so candidates that are
                    // themselves mid-drain are passed over.
                    if (otherVampire != null && otherVampire.IsCurrentlySucking)
                        continue;

                    float distance = Vector3.Distance(owner.transform.position, player.transform.position);
                    if (distance < nearestDistance)
                    {
                        nearest = player;
                        nearestDistance = distance;
                    }
                }
            }

            return nearest;
        }

        /// <summary>
        /// Runs on Unity's frame loop, one step per frame; IsCurrentlySucking limits each component
        /// to one drain at a time.
        /// </summary>
        private IEnumerator VampireSuck(Player target)
        {
            if (IsCurrentlySucking || !target)
                yield break;

            IsCurrentlySucking = true;
            currentTarget = target;
            Debug.Log($"[Vampire] Starting suck on {target.name}");

            // The stack count is read once, so copies gained or lost mid-drain do not change this
            // drain's length.
            float totalSuckDuration = SuckDurationPerStack * stacks;
            block.counter = 0f; // Reset block

            Vector3 attachOffset = Vector3.up * 0.5f;
            CreateBloodSplatter(target);

            // Make owner completely invincible and untargetable
            MakeUntargetable(true);

            float elapsed = 0f;
            // The loop also ends when ForceCleanupSuck, called from Update or Cleanup, clears
            // IsCurrentlySucking.
            while (elapsed < totalSuckDuration &&
                   target && !target.data.dead &&
                   IsCurrentlySucking &&
                   owner && !owner.data.dead)
            {
                // Check if target or our owner died
                if (!target || target.data.dead || !owner || owner.data.dead)
                {
                    Debug.Log($"[Vampire] Someone died during suck, breaking");
                    break;
                }

                // Attach to target's head
                if (owner && owner.transform && target && target.transform)
                {
                    // Setting the position every frame keeps the owner half a unit above the
                    // target, even as the target moves.
                    owner.transform.position = target.transform.position + attachOffset;
                }

                // Deal damage
                float damage = SuckDPS * Time.deltaTime;

                if (target.data && target.data.healthHandler)
                {
                    // The owner is passed as the damaging player and no weapon object is passed;
                    // the amount is a unit vector scaled by this frame's damage, so its length is
                    // that damage.
                    target.data.healthHandler.CallTakeDamage(
                        Vector2.one.normalized * damage,
                        target.transform.position,
                        null,
                        owner,
                        true
                    );

                    // Heal owner
                    if (health && owner && owner.data && owner.data.stats)
                    {
                        // E.g. 0.33 damage in a frame with lifeSteal 0.5 heals about 0.17; with
                        // lifeSteal 0 nothing is healed.
                        float healAmount = damage * owner.data.stats.lifeSteal;
                        health.Heal(healAmount);
                        Debug.Log($"[Vampire] Healing {healAmount} HP (lifesteal: {owner.data.stats.lifeSteal})");
                    }
                }

                // Keep block on cooldown
                block.counter = 0f;
                // Elapsed time uses the same deltaTime as the damage, so an uninterrupted drain
                // deals SuckDPS × duration in total.
                elapsed += Time.deltaTime;
                yield return null;
            }

            // Restore normal state
            MakeUntargetable(false);

            // Reached on every loop exit; if the coroutine is stopped instead, ForceCleanupSuck
            // performs the same restoration.
            IsCurrentlySucking = false;
            currentTarget = null;
            DestroyBloodSplatter();

            Debug.Log($"[Vampire] Suck completed/interrupted");
        }

        /// <summary>
        /// One switch for both directions: true disables and false re-enables every listed part, so
        /// each disabling call needs a matching restore.
        /// </summary>
        private void MakeUntargetable(bool untargetable)
        {
            if (!owner || !owner.data)
                return;

            // Disable all colliders
            var colliders = owner.GetComponentsInChildren<Collider2D>();
            foreach (var collider in colliders)
            {
                collider.enabled = !untargetable;
            }

            // Disable input components
            var gInput = owner.GetComponent<GeneralInput>();
            if (gInput) gInput.enabled = !untargetable;

            // Disable weapons
            var weaponHandler = owner.GetComponent<WeaponHandler>();
            if (weaponHandler) weaponHandler.enabled = !untargetable;

            // Disable jump and movement
            var jump = owner.GetComponent<PlayerJump>();
            if (jump) jump.enabled = !untargetable;

            var movement = owner.GetComponent<PlayerMovement>();
            if (movement) movement.enabled = !untargetable;

            // Disable block
            if (block) block.enabled = !untargetable;
        }

        private void CreateBloodSplatter(Player target)
        {
            if (!target) return;

            // Parented to the target so the spray follows them; DestroyBloodSplatter removes it
            // when the drain ends.
            var bloodGO = new GameObject("VampireBloodSplatter");
            bloodGO.transform.SetParent(target.transform);
            bloodGO.transform.localPosition = Vector3.up * 0.6f;

            bloodSplatter = bloodGO.AddComponent<ParticleSystem>();

            // Main settings
            var main = bloodSplatter.main;
            main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.0f, 1.8f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(1.0f, 2.5f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.12f, 0.25f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(1.0f, 0.1f, 0.05f, 1.0f),    // Bright crimson red
                new Color(1.0f, 0.05f, 0.02f, 1.0f)    // Slightly darker red
            );
            main.maxParticles = 200;
            main.gravityModifier = 0.8f;

            // Emission settings
            var emission = bloodSplatter.emission;
            emission.rateOverTime = 80f; // High rate for continuous flow

            // Shape (cone for neck wound effect)
            var shape = bloodSplatter.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 45f;
            shape.radius = 0.12f; // Neck wound width

            bloodGO.transform.localRotation = Quaternion.Euler(0, 0, 0);

            // Velocity over lifetime
            var velocityOverLifetime = bloodSplatter.velocityOverLifetime;
            velocityOverLifetime.enabled = true;
            velocityOverLifetime.space = ParticleSystemSimulationSpace.Local;
            velocityOverLifetime.y = new ParticleSystem.MinMaxCurve(-1.5f, -0.8f); // Fall downward from wound

            // Color over lifetime
            var colorOverLifetime = bloodSplatter.colorOverLifetime;
            colorOverLifetime.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(new Color(1.0f, 0.1f, 0.05f), 0.0f),   // Bright red start
                    new GradientColorKey(new Color(1.0f, 0.05f, 0.02f), 0.15f), // Crimson
                    new GradientColorKey(new Color(0.9f, 0.02f, 0.01f), 0.3f),  // Darker red
                    new GradientColorKey(new Color(0.5f, 0.5f, 0.5f), 0.6f),    // Start fading
                    new GradientColorKey(new Color(0.3f, 0.3f, 0.3f), 1.0f)     // Gray fade
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(1.0f, 0.0f),    // Fully opaque
                    new GradientAlphaKey(0.9f, 0.2f),    // Still very visible
                    new GradientAlphaKey(0.6f, 0.5f),    // More transparent
                    new GradientAlphaKey(0.2f, 0.8f),    // Very faint
                    new GradientAlphaKey(0.0f, 1.0f)     // Gone
                }
            );
            colorOverLifetime.color = gradient;

            // Renderer
            var renderer = bloodGO.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.alignment = ParticleSystemRenderSpace.View;

            // Create a material for the blood
            var shader = Shader.Find("Sprites/Default");
            if (shader)
            {
                renderer.material = s_bloodMaterial ? s_bloodMaterial : (s_bloodMaterial = new Material(shader));
            }

            // Set sorting above the player sprite
            var playerSprite = target.GetComponentInChildren<SpriteRenderer>();
            if (playerSprite)
            {
                renderer.sortingLayerID = playerSprite.sortingLayerID;
                renderer.sortingLayerName = playerSprite.sortingLayerName;
                renderer.sortingOrder = playerSprite.sortingOrder + 100; // Well above player
                Debug.Log($"[Vampire] Player sorting: {playerSprite.sortingLayerName}, order: {playerSprite.sortingOrder}, blood order: {renderer.sortingOrder}");
            }
            else
            {
                // Fallback sorting
                renderer.sortingLayerName = "Default";
                renderer.sortingOrder = 2000; // Very high to be visible
                Debug.Log($"[Vampire] Using fallback sorting: Default layer, order 2000");
            }

            bloodSplatter.Play();
        }

        /// <summary>
        /// The field is nulled after the first call, so repeated calls do nothing.
        /// </summary>
        private void DestroyBloodSplatter()
        {
            if (bloodSplatter)
            {
                bloodSplatter.Stop();
                UnityEngine.Object.Destroy(bloodSplatter.gameObject);
                bloodSplatter = null;
            }
        }

        /// <summary>
        /// Called from every AddStack, but only the first makes the marker; it starts hidden and
        /// only Update turns it on.
        /// </summary>
        private void CreateFangsIndicator()
        {
            if (!owner || fangsIndicator)
                return;

            fangsIndicator = new GameObject("VampireFangsIndicator");
            fangsIndicator.transform.SetParent(owner.transform, false);
            fangsIndicator.transform.localPosition = Vector3.up * 1.2f; // Above player head

            var spriteRenderer = fangsIndicator.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = CreateFangsSprite();
            spriteRenderer.color = new Color(1f, 1f, 1f, 0.9f); // White
            spriteRenderer.sortingOrder = 200;

            // Scale up the indicator
            fangsIndicator.transform.localScale = Vector3.one * 2.5f;

            fangsIndicator.SetActive(false);
        }

        /// <summary>
        /// Builds a 48×48 texture at runtime: transparent except for two tapering fangs centered at
        /// x 14 and x 34.
        /// </summary>
        private Sprite CreateFangsSprite()
        {
            int size = 48;
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[size * size];

            // Initialize all pixels as transparent
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Color.clear;
            }

            Color fangColor = new Color(1f, 1f, 1f, 1f); // White fang shape
            Color outlineColor = new Color(0.9f, 0.9f, 0.9f, 1f); // Light gray near the base

            int leftFangX = 14;
            int rightFangX = 34;
            int topY = 8;
            int bottomY = 32;
            int maxWidth = 8;

            // Draw left fang
            for (int y = topY; y <= bottomY; y++)
            {
                float yProgress = (float)(y - topY) / (bottomY - topY);
                // Half-width grows with the row: 0 at y 8 (one pixel), 2 at y 20 where progress is
                // 0.5 (the left fang spans x 12 to 16), and 4 at y 32. Rows 8 to 15 have progress
                // below 0.3 and use the gray color.
                int halfWidth = (int)(maxWidth * yProgress * 0.5f);

                for (int x = leftFangX - halfWidth; x <= leftFangX + halfWidth; x++)
                {
                    if (x >= 0 && x < size && y >= 0 && y < size)
                    {
                        // SetPixels fills from the bottom row up, so row 8 lies low in the image
                        // and each fang widens upward.
                        pixels[y * size + x] = yProgress < 0.3f ? outlineColor : fangColor;
                    }
                }
            }

            // Draw right fang
            for (int y = topY; y <= bottomY; y++)
            {
                float yProgress = (float)(y - topY) / (bottomY - topY);
                int halfWidth = (int)(maxWidth * yProgress * 0.5f);

                for (int x = rightFangX - halfWidth; x <= rightFangX + halfWidth; x++)
                {
                    if (x >= 0 && x < size && y >= 0 && y < size)
                    {
                        pixels[y * size + x] = yProgress < 0.3f ? outlineColor : fangColor;
                    }
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            texture.filterMode = FilterMode.Point; // Pixelated look

            // At Unity's default 100 pixels per unit the sprite is 0.48 units wide, 1.2 after the
            // 2.5 scale; the pivot at 10% height puts its lower part at the marker position.
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.1f));
        }

        private void ApplyBlockCooldownMultiplier()
        {
            if (block == null)
                return;

            // E.g. going from one copy to two: target 1.69, applied 1.3, so cdMultiplier is
            // divided by 1.3 and multiplied by 1.69, turning a base value of 1.0 into 1.69.
            float targetMultiplier = Mathf.Pow(BlockCdMultiplier, stacks);
            if (Mathf.Abs(targetMultiplier - appliedCdMultiplier) < 0.0001f)
                return;

            // Remove old multiplier
            if (Mathf.Abs(appliedCdMultiplier - 1.0f) > 0.0001f)
            {
                block.cdMultiplier /= appliedCdMultiplier;
            }

            // Apply new multiplier
            block.cdMultiplier *= targetMultiplier;
            appliedCdMultiplier = targetMultiplier;
        }

        /// <summary>
        /// Undoes what AddStack and a drain set up. ForceCleanupSuck runs before StopAllCoroutines
        /// so controls and colliders come back even though the coroutine never reaches its own
        /// restore.
        /// </summary>
        private void Cleanup()
        {
            // Restore block cooldown
            if (block != null && Mathf.Abs(appliedCdMultiplier - 1.0f) > 0.0001f)
            {
                block.cdMultiplier /= appliedCdMultiplier;
                appliedCdMultiplier = 1.0f;
            }

            // Unsubscribe from block events
            if (subscribed && block != null)
            {
                block.BlockAction -= OnBlock;
                subscribed = false;
            }

            // Destroy visual elements
            if (fangsIndicator)
            {
                UnityEngine.Object.Destroy(fangsIndicator);
            }

            DestroyBloodSplatter();

            // Force cleanup suck coroutine if running
            ForceCleanupSuck();

            // Stop coroutines
            StopAllCoroutines();
        }

        private void ForceCleanupSuck()
        {
            if (IsCurrentlySucking)
            {
                Debug.Log("[Vampire] Force cleaning suck state");
                MakeUntargetable(false);
                IsCurrentlySucking = false;
                currentTarget = null;
                DestroyBloodSplatter();
            }
        }

        /// <summary>
        /// FindNearestEnemy runs here every frame whenever a marker and block exist.
        /// </summary>
        private void Update()
        {
            // Show/hide fangs indicator based on cooldown status and enemy availability
            if (fangsIndicator && block)
            {
                bool blockReady = !block.IsOnCD() && !IsCurrentlySucking;
                bool enemyAvailable = FindNearestEnemy() != null;
                fangsIndicator.SetActive(blockReady && enemyAvailable);
            }

            // Safety check: if we're sucking but someone died, force cleanup
            if (IsCurrentlySucking)
            {
                // Catches a death between coroutine steps; clearing IsCurrentlySucking also ends
                // the coroutine's loop on its next frame.
                if (!owner || owner.data.dead || !currentTarget || currentTarget.data.dead)
                {
                    Debug.Log("[Vampire] Emergency cleanup - someone is dead/missing");
                    ForceCleanupSuck();
                }
            }
        }
    }
}
