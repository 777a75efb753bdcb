/*
 * Defines a card where every copy held adds one stack, worth 5 extra max ammo and 0.5 s extra
 * reload time. Adding or removing the card only changes a count in a per-player
 * MoreBulletsRuntime. The runtime finds the held gun right away, on revive and every 0.25 s, and
 * pushes the absolute count to a MoreBulletsOnGun on that gun. That component records the gun's
 * first-seen values and its own extras, so it can reapply or remove them. When the last stack goes
 * during or just after a battle, the gun keeps its extras.
 */
using UnityEngine;
using UnboundLib.Cards;
using System.IO;
using System.Reflection;

namespace TeldaRa
{
    public class MoreBullets : CustomCard
    {
        protected override string GetTitle()
        {
            return "More bullets";
        }

        protected override string GetDescription()
        {
            return "Bought a bigger magazine.";
        }
        /// <summary>
        /// Reads the embedded PNG into a texture and wraps it in a UI Image sized at 2.5x the
        /// image's pixel size; a missing resource logs an error and returns an empty placeholder
        /// object.
        /// </summary>
        protected override GameObject GetCardArt()
        {
            // Load embedded image resource
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = "Pelsalia_Norrirel_cards.Resources.Morebulletsart.png";
            
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    Debug.LogError("[Morebulletsart] Resource not found!");
                    return new GameObject("Morebulletsart_missing");
                }
                
                byte[] imageData = new byte[stream.Length];
                stream.Read(imageData, 0, imageData.Length);
                
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                texture.LoadImage(imageData);
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1f);

                GameObject go = new GameObject("Morebulletsart");
                var img = go.AddComponent<UnityEngine.UI.Image>();
                img.sprite = sprite;
                img.preserveAspect = true;

                var rectTransform = go.GetComponent<RectTransform>();
                rectTransform.sizeDelta = new Vector2(texture.width * 2.5f, texture.height * 2.5f);
                go.hideFlags = HideFlags.HideAndDontSave;

                return go;
            }
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }
        
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Bullets",
                    amount = "+5",
                    simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Reload time",
                    amount = "+0.5s",
                    simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Attack speed",
                    amount = "+20%",
                    simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf
                }
            };
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            // One runtime per player holds the count for every copy of this card, so additions
            // stack instead of each copy acting alone.
            var rt = player.gameObject.GetComponent<MoreBulletsRuntime>();
            if (!rt) rt = player.gameObject.AddComponent<MoreBulletsRuntime>();
            rt.AddStack(player);
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            var rt = player.gameObject.GetComponent<MoreBulletsRuntime>();
            if (rt) rt.RemoveStack();
        }

        public override string GetModName()
        {
            return "Pelsalia Norrirel Cards";
        }
    }

    /// <summary>
    /// Per-player counter of card copies; it keeps the held gun's MoreBulletsOnGun set to the
    /// current count and decides whether a removal may restore the gun.
    /// </summary>
    [DisallowMultipleComponent]
    public class MoreBulletsRuntime : MonoBehaviour
    {
        private Player owner;
        private CharacterData data;
        private HealthHandler health;

        private Gun currentGun;
        private GunAmmo currentAmmo;
        private MoreBulletsOnGun currentOnGun;

        private int stacks = 0;
        private Coroutine ensureLoop;
        private const float EnsureInterval = 0.25f;
        /// <summary>
        /// Battle flag from the last check; compared with the current flag, it lets
        /// ShouldAllowCleanup spot the moment a battle ends.
        /// </summary>
        private bool wasBattleOngoing = false;
        private bool hasInitialized = false;

        public void AddStack(Player p)
        {
            // A null argument keeps the earlier owner, and data and health are only replaced when
            // a new source exists.
            owner = p ?? owner;
            data = owner ? owner.data : data;
            health = data ? data.healthHandler : health;

            stacks++;

            if (health != null)
            {
                health.reviveAction -= OnRevive;
                health.reviveAction += OnRevive;
            }

            // A single polling loop serves all stacks; the immediate resolve applies the new count
            // without waiting 0.25 s.
            if (ensureLoop == null) ensureLoop = StartCoroutine(EnsureGunCoroutine());
            ResolveGunAndApply();

            hasInitialized = true;
        }

        public void RemoveStack()
        {
            if (stacks <= 0) return;

            stacks--;

            // Check if we should allow cleanup
            bool shouldAllowCleanup = ShouldAllowCleanup();

            // Update the stack count on the gun only when cleanup is allowed
            if (currentOnGun)
            {
                // A blocked removal skips the immediate update here; while stacks remain, the 0.25
                // s poll still pushes the new count.
                if (shouldAllowCleanup)
                {
                    currentOnGun.SetStacks(stacks);
                }
                else
                {
                    Debug.Log("[MoreBullets] Skipping cleanup - battle ongoing or just ended");
                }
            }

            if (stacks == 0)
            {
                if (shouldAllowCleanup && currentOnGun)
                {
                    currentOnGun.SetStacks(0);
                }

                // With cleanup blocked, the gun component is told not to revert, so the extras
                // stay on the gun when it is later disabled or destroyed.
                if (!shouldAllowCleanup)
                {
                    // Can't revert now, so keep the gun component from reverting later
                    DetachFromGunWithoutCleanup();
                }
                else
                {
                    // The count of zero was already pushed to the gun above, so only the
                    // references are dropped.
                    DetachFromGun();
                }

                if (health != null)
                    health.reviveAction -= OnRevive;

                if (ensureLoop != null)
                {
                    StopCoroutine(ensureLoop);
                    ensureLoop = null;
                }

                Destroy(this);
            }
        }

        /// <summary>
        /// Answers whether the gun may be restored now. It returns true before the first AddStack
        /// and false while a battle runs. It also returns false once, on the call that sees a
        /// battle just ended. Otherwise, or when the game state can't be read, it returns true. It
        /// updates wasBattleOngoing, so each call can change the next answer.
        /// </summary>
        private bool ShouldAllowCleanup()
        {
            // If we haven't initialized yet, no cleanup needed
            if (!hasInitialized) return true;

            // Check if battle is ongoing by looking at game state
            try
            {
                bool battleOngoing = GameManager.instance != null && GameManager.instance.battleOngoing;
                
                // If battle has just ended (transition state), skip cleanup
                if (wasBattleOngoing && !battleOngoing)
                {
                    wasBattleOngoing = false;
                    return false; // Don't cleanup during the transition, but mark that battle ended
                }
                
                wasBattleOngoing = battleOngoing;
                
                // Allow cleanup if battle is not ongoing
                return !battleOngoing;
            }
            catch
            {
                // If we can't check game state, allow cleanup
                return true;
            }
        }

        private void Update()
        {
            // Track battle state every update to catch the transition
            try
            {
                // Keeps the stored flag in step with the game each frame, so the just-ended branch
                // in ShouldAllowCleanup only fires if the flag changed since the last Update.
                wasBattleOngoing = GameManager.instance != null && GameManager.instance.battleOngoing;
            }
            catch
            {
                // Ignore errors in battle state tracking
            }
        }

        private void OnDestroy()
        {
            if (health != null) health.reviveAction -= OnRevive;
            if (ensureLoop != null) { StopCoroutine(ensureLoop); ensureLoop = null; }
            
            // When allowed, the count drops to zero and the gun loses its extras; when blocked,
            // the gun component keeps its extras and stops reverting.
            if (ShouldAllowCleanup() && currentOnGun)
            {
                currentOnGun.SetStacks(0);
            }
            else
            {
                DetachFromGunWithoutCleanup();
            }
        }

        private void OnRevive()
        {
            ResolveGunAndApply();
        }

        /// <summary>
        /// Runs every 0.25 s until RemoveStack or OnDestroy stops it, or until the component is
        /// destroyed.
        /// </summary>
        private System.Collections.IEnumerator EnsureGunCoroutine()
        {
            var wait = new WaitForSeconds(EnsureInterval);
            while (true)
            {
                ResolveGunAndApply();
                yield return wait;
            }
        }

        // IDEMPOTENT, Revert + re-apply
        private void ResolveGunAndApply()
        {
            if (owner == null) return;

            Gun gun = null;
            GunAmmo ammo = null;

            // Prefer the actively held gun
            var holding = owner.GetComponent<Holding>();
            if (holding != null && holding.holdable != null)
            {
                gun = holding.holdable.GetComponent<Gun>();
                if (gun) ammo = gun.GetComponentInChildren<GunAmmo>();
            }

            // Fallback: any gun under the character
            if (!gun)
            {
                gun = owner.GetComponentInChildren<Gun>(true);
                if (gun) ammo = gun.GetComponentInChildren<GunAmmo>();
            }

            // If gun changed, move component to new gun
            if (gun != currentGun || ammo != currentAmmo)
            {
                // Only the references are cleared; the old gun's MoreBulletsOnGun keeps whatever
                // it last applied.
                DetachFromGun(); 

                currentGun = gun;
                currentAmmo = ammo;

                // Both the gun and its GunAmmo are needed; otherwise no gun component is used
                // until a later poll finds both.
                if (currentGun && currentAmmo)
                {
                    // Attach component to the gun itself
                    currentOnGun = currentGun.gameObject.GetComponent<MoreBulletsOnGun>();
                    if (!currentOnGun) currentOnGun = currentGun.gameObject.AddComponent<MoreBulletsOnGun>();

                    // Binding an already bound component reverts it first, and a new component
                    // records the gun's current values; SetStacks then applies the full count from
                    // scratch.
                    currentOnGun.Bind(currentGun, currentAmmo);   // store baseline once
                    currentOnGun.SetStacks(stacks);               // force absolute values
                }
            }
            else if (currentOnGun)
            {
                // Same gun: enforce the correct total
                currentOnGun.SetStacks(stacks);
            }
        }

        private void DetachFromGun()
        {
            currentGun = null;
            currentAmmo = null;
            currentOnGun = null;
        }

        /// <summary>
        /// Used when restoring the gun is not allowed: the gun component keeps its extras and won't
        /// revert on disable or destroy until it is bound again.
        /// </summary>
        private void DetachFromGunWithoutCleanup()
        {
            if (currentOnGun)
            {
                // Disable the cleanup on the gun component before destroying it
                currentOnGun.DisableCleanupOnDestroy();
            }
            currentGun = null;
            currentAmmo = null;
            currentOnGun = null;
        }
    }

    // Attached to the gun with persistent state
    [DisallowMultipleComponent]
    public class MoreBulletsOnGun : MonoBehaviour
    {
        /// <summary>
        /// Sits on the gun and owns the change to it. It records the gun's max ammo and reload time
        /// at the first bind and tracks the extras it has added. It removes them when disabled,
        /// destroyed or rebound, unless cleanup was turned off.
        /// </summary>
        private Gun gun;
        private GunAmmo ammo;

        /// <summary>
        /// A value of -1 means nothing is applied yet, so the next SetStacks always applies, even a
        /// count of 0.
        /// </summary>
        private int applied = -1;
        private int appliedExtraBullets = 0;
        private float appliedExtraReload = 0f;

        private bool bound = false;
        private bool cleanupDisabled = false;
        private FieldInfo gunAmmoField;   // Gun.ammo
        private PropertyInfo gunAmmoProp; // Gun.ammo
        private int baseMaxAmmo;
        private float baseReloadTime;
        /// <summary>
        /// Set on the first successful Bind and never cleared, so the baseline comes from the first
        /// gun this component saw.
        /// </summary>
        private bool hasBaseline;

        public void Bind(Gun g, GunAmmo a)
        {
            // Rebinding takes the gun back: cleanup is on again, and the previous values are
            // restored first.
            cleanupDisabled = false;
            if (bound) Revert(); // Unapply
            gun = g; ammo = a;
            if (gun && ammo)
            {
                if (!hasBaseline)
                {
                    baseMaxAmmo = ammo.maxAmmo;
                    baseReloadTime = gun.reloadTime;
                    hasBaseline = true;
                }
                appliedExtraBullets = 0;
                appliedExtraReload = 0f;
                applied = -1;
                // The gun's current-ammo member is reached by reflection, whether it is a field or
                // a property and whatever its access.
                gunAmmoField = typeof(Gun).GetField("ammo", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                gunAmmoProp = typeof(Gun).GetProperty("ammo", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                bound = true;
            }
            else
            {
                bound = false;
            }
        }

        // Absolute set of total applied stacks: will revert to base and add
        public void SetStacks(int newStacks)
        {
            newStacks = Mathf.Max(0, newStacks);

            if (!bound) 
            { 
                // Stored only; a later Bind resets it to -1, so the count has to be sent again
                // after binding.
                applied = newStacks; // Will be applied when gun is properly bound
                return; 
            }
            // Skips repeat calls from the 0.25 s poll, so the magazine isn't refilled on every
            // poll.
            if (newStacks == applied) return; // Already in sync

            // Revert
            ApplyDeltas(-appliedExtraBullets, -appliedExtraReload);
            applied = newStacks;

            // Reapply
            appliedExtraBullets = 5 * applied;
            // Per stack this is 5 bullets and 0.5 s; e.g. going from 1 to 3 stacks removes +5 and
            // +0.5 s, then adds +15 and +1.5 s.
            appliedExtraReload  = 0.5f * applied;
            ApplyDeltas( appliedExtraBullets,  appliedExtraReload);

            // Keep the magazine size valid
            if (ammo.maxAmmo < 1) ammo.maxAmmo = Mathf.Max(1, baseMaxAmmo);

            try { ammo.ReloadAmmo(true); } catch { }
        }

        /// <summary>
        /// Works on the current values rather than the baseline, so changes made by other code in
        /// between are kept; the same bullet delta also goes to the gun's current ammo.
        /// </summary>
        private void ApplyDeltas(int bulletsDelta, float reloadDelta)
        {
            if (gun == null || ammo == null) return;

            int newMax = ammo.maxAmmo + bulletsDelta;
            // A result below 1 falls back to the baseline, raised to at least 1.
            if (newMax < 1) newMax = Mathf.Max(1, baseMaxAmmo);
            ammo.maxAmmo = newMax;

            float newReload = gun.reloadTime + reloadDelta;
            if (newReload < 0f) newReload = Mathf.Max(0f, baseReloadTime);
            gun.reloadTime = newReload;

            // Actually increase available ammo count
            TryAddGunAmmoDelta(bulletsDelta);
        }

        private void Revert()
        {
            if (!bound || gun == null || ammo == null || cleanupDisabled) return;

            Debug.Log($"[MoreBullets] Reverting: appliedBullets={appliedExtraBullets}, appliedReload={appliedExtraReload}");

            // Prefer baseline restore for exactness
            if (hasBaseline)
            {
                // Overwrites max ammo and reload with the first-bound values, dropping any changes
                // other code made after that.
                ammo.maxAmmo = Mathf.Max(1, baseMaxAmmo);
                gun.reloadTime = Mathf.Max(0f, baseReloadTime);
                TryAddGunAmmoDelta(-appliedExtraBullets);
            }
            else
            {
                // Fallback to delta revert if baseline not captured for some reason
                ApplyDeltas(-appliedExtraBullets, -appliedExtraReload);
                if (ammo.maxAmmo < 1) ammo.maxAmmo = 3;
                if (gun.reloadTime < 0f) gun.reloadTime = 1f;
            }

            appliedExtraBullets = 0;
            appliedExtraReload = 0f;
            // Bound stays true, so the next SetStacks reapplies the full count.
            applied = -1;
            try { ammo.ReloadAmmo(true); } catch { }
        }

        public void DisableCleanupOnDestroy()
        {
            cleanupDisabled = true;
            Debug.Log("[MoreBullets] Cleanup disabled for this gun component");
        }

        /// <summary>
        /// Disabling the gun object also restores it; with the runtime still polling, the extras
        /// return on its next SetStacks.
        /// </summary>
        private void OnDisable()
        {
            if (!cleanupDisabled)
            {
                Revert();
            }
        }

        private void OnDestroy()
        {
            if (!cleanupDisabled)
            {
                Revert();
            }
        }

        private void TryAddGunAmmoDelta(int delta)
        {
            try
            {
                if (delta == 0) return;
                // The field is tried before the property, and only an int member is changed; a
                // property that can be read but not written is left as is.
                if (gunAmmoField != null && gunAmmoField.FieldType == typeof(int))
                {
                    int cur = (int)gunAmmoField.GetValue(gun);
                    // Current ammo never drops below 0 from this change.
                    gunAmmoField.SetValue(gun, Mathf.Max(0, cur + delta));
                    return;
                }
                if (gunAmmoProp != null && gunAmmoProp.PropertyType == typeof(int) && gunAmmoProp.CanRead)
                {
                    int cur = (int)gunAmmoProp.GetValue(gun, null);
                    if (gunAmmoProp.CanWrite)
                        gunAmmoProp.SetValue(gun, Mathf.Max(0, cur + delta), null);
                    return;
                }
            }
            catch { /* ignore */ }
        }
    }
}
