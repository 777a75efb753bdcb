/*
 * Weakens every player except the card holder. Each copy multiplies their gun damage, max health,
 * movement speed and lifesteal by 0.8, and their reload time and block cooldown by 1.2,
 * compounding as 0.8^n and 1.2^n. The card gives each holder one AllForOne_Aura that counts copies
 * as stacks. The aura syncs at once on each stack change and every half second after that. Each
 * sync gives every other listed player one AllForOne_Debuff tagged with the holder as its source.
 * Each debuff remembers the totals it applied, so a new count multiplies in only the step from old
 * totals to new, and removal divides them back out.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace TeldaRa
{
    // Attacker keeps natural stats.
    // Every OTHER player gets -20% DAMAGE, -20% HP/MaxHP,
    // -20% Move Speed, -20% Lifesteal, and only +20% RELOAD (no bulletSpeed, no projectile speed),
    // and +20% Block cooldown, all compounding per copy (0.8^n and 1.2^n).
    public class AllForOne : CustomCard
    {
        protected override string GetTitle() => "AllForOne";
        protected override string GetDescription() => "He who takes from All.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;

        /// <summary>
        /// These rows are only text for the card face; the stat changes come from the aura and
        /// debuff components below.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat { positive = false, stat = "Opponents", amount = "-20% Damage",    simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf },
                new CardInfoStat { positive = false, stat = "Opponents", amount = "-20% HP",        simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf },
                new CardInfoStat { positive = false, stat = "Opponents", amount = "-20% Move speed",simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf },
                new CardInfoStat { positive = false, stat = "Opponents", amount = "-20% Lifesteal", simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf },
                new CardInfoStat { positive = false, stat = "Opponents", amount = "+20% Reload",    simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf },
                new CardInfoStat { positive = false, stat = "Opponents", amount = "+20% Block CD",  simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf },
            };
        }

        protected override GameObject GetCardArt()
        {
            // Reads the PNG embedded in the assembly; if the resource is missing it logs an error
            // and returns an empty named object instead of art.
            using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pelsalia_Norrirel_cards.Resources.AllForOne.png"))
            {
                if (s == null) { Debug.LogError("[AllForOne] Resource not found!"); return new GameObject("AllForOne_missing"); }
                var b = new byte[s.Length]; s.Read(b, 0, b.Length);
                // The 2x2 size is a placeholder: LoadImage resizes the texture to the image's real
                // dimensions, which the sprite rect and art size below then read.
                var tex = new Texture2D(2,2, TextureFormat.RGBA32, false); tex.LoadImage(b);
                var spr = Sprite.Create(tex, new Rect(0,0,tex.width,tex.height), new Vector2(.5f,.5f), 1f);

                var go = new GameObject("AllForOne"); var img = go.AddComponent<Image>(); img.sprite = spr; img.preserveAspect = true;
                // The art is drawn at 2.5 times the texture's pixel size; HideAndDontSave hides
                // the object from the hierarchy and keeps scene loads from unloading it.
                go.GetComponent<RectTransform>().sizeDelta = new Vector2(tex.width * 2.5f, tex.height * 2.5f);
                go.hideFlags = HideFlags.HideAndDontSave;
                return go;
            }
        }

        public override void OnAddCard(
            Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            // One aura per player holds the count; only the first copy creates and initialises it,
            // and every copy, the first included, adds one stack.
            var aura = player.gameObject.GetComponent<AllForOne_Aura>();
            if (!aura)
            {
                aura = player.gameObject.AddComponent<AllForOne_Aura>();
                aura.Init(player);
            }
            aura.AddStack();
        }

        public override void OnRemoveCard(
            Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            var aura = player.gameObject.GetComponent<AllForOne_Aura>();
            // A player without an aura has nothing to undo; otherwise one stack is dropped, and
            // the aura removes itself when the count reaches zero.
            if (aura) aura.RemoveStack();
        }

        public override string GetModName() => "Pelsalia Norrirel Cards";
    }

    /// <summary>
    /// Lives on the card holder and keeps the debuffs on all other players in step with the
    /// holder's number of copies.
    /// </summary>
    public class AllForOne_Aura : MonoBehaviour
    {
        private Player owner;
        private int stacks = 0;
        /// <summary>
        /// Handle of the periodic sync started in Init, kept so it can be stopped when the last
        /// stack goes or the aura is destroyed.
        /// </summary>
        private Coroutine syncLoop;
        /// <summary>
        /// Seconds between syncs; players who appear later or switch guns are picked up at this
        /// rate rather than at once.
        /// </summary>
        private const float SyncInterval = 0.5f;

        /// <summary>
        /// The sceneLoaded handler is added here and removed in OnDestroy.
        /// </summary>
        public void Init(Player p) { owner = p; if (syncLoop == null) syncLoop = StartCoroutine(SyncCoroutine()); SceneManager.sceneLoaded += OnSceneLoaded; }

        /// <summary>
        /// A scene load strips this holder's debuffs from all players; while the sync loop is still
        /// running, its next tick adds them back.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode) { ClearAllDebuffs(); }

        public void AddStack() { stacks++; ImmediateSync(); }

        public void RemoveStack()
        {
            // Clamped so extra removals never go below zero. At zero the aura clears its debuffs,
            // stops the loop and destroys itself, so a later copy starts a fresh aura.
            stacks = Mathf.Max(0, stacks - 1);
            if (stacks == 0)
            {
                ClearAllDebuffs();
                if (syncLoop != null) { StopCoroutine(syncLoop); syncLoop = null; }
                Destroy(this);
            }
            else ImmediateSync();
        }

        private IEnumerator SyncCoroutine()
        {
            var wait = new WaitForSeconds(SyncInterval);
            // Syncs first and waits after, so the first pass runs as soon as the coroutine starts.
            while (true) { ImmediateSync(); yield return wait; }
        }

        private void ImmediateSync()
        {
            if (!owner || PlayerManager.instance == null) return;
            var players = PlayerManager.instance.players;
            if (players == null) return;

            foreach (var p in players)
            {
                if (!p) continue;

                // The holder never debuffs itself: any debuff on its own player that it sourced is
                // destroyed.
                if (p == owner)
                {
                    var comps = p.gameObject.GetComponents<AllForOne_Debuff>();
                    foreach (var c in comps) if (c && c.SourceOwner == owner) Destroy(c);
                }
                else
                {
                    // Debuffs are keyed by source, so a player can carry one from each holder and
                    // their factors multiply; this finds the one this owner made, or adds it.
                    var comps = p.gameObject.GetComponents<AllForOne_Debuff>();
                    AllForOne_Debuff mine = null;
                    for (int i = 0; i < comps.Length; i++) { var c = comps[i]; if (c && c.SourceOwner == owner) { mine = c; break; } }
                    if (!mine) { mine = p.gameObject.AddComponent<AllForOne_Debuff>(); mine.Init(owner); }
                    // Called on every sync even when the count is unchanged; the step is then 1,
                    // so only a newly found gun receives anything, and it gets the full totals.
                    mine.SetStacks(stacks);
                }
            }
        }

        private void OnDestroy() { SceneManager.sceneLoaded -= OnSceneLoaded; ClearAllDebuffs(); if (syncLoop != null) { StopCoroutine(syncLoop); syncLoop = null; } }

        /// <summary>
        /// Destroys only debuffs whose SourceOwner is this owner, leaving other holders' ones in
        /// place; destroying a debuff runs its OnDestroy cleanup, which undoes its factors.
        /// </summary>
        private void ClearAllDebuffs()
        {
            if (PlayerManager.instance == null) return;
            var players = PlayerManager.instance.players;
            if (players == null) return;

            foreach (var t in players)
            {
                if (!t) continue;
                var comps = t.gameObject.GetComponents<AllForOne_Debuff>();
                foreach (var c in comps) if (c && c.SourceOwner == owner) Destroy(c);
            }
        }
    }

    /// <summary>
    /// Sits on one weakened player for each source holder and applies that holder's compounding
    /// factors, remembering what it applied so the changes can be taken back.
    /// </summary>
    public class AllForOne_Debuff : MonoBehaviour
    {
        public Player SourceOwner { get; private set; }

        private Player target;
        private CharacterData data;
        private CharacterStatModifiers stats;
        private Block block;
        private HealthHandler health;
        private Holding holding;

        private Gun currentGun;
        private Gun lastAppliedGun;

        private int stacks;
        private bool hasApplied;

        /// <summary>
        /// Damage stamps from the last apply: while the gun's damage still equals the after value,
        /// revert writes back the before value exactly instead of dividing.
        /// </summary>
        private Gun gunStampRef;
        private float gunStampBeforeDamage;
        private float gunStampAfterDamage;

        /// <summary>
        /// Before is the max health without this debuff, after is the max right after the last
        /// apply.
        /// </summary>
        private float hpStampBeforeMax;
        private float hpStampAfterMax;

        /// <summary>
        /// cdMultiplier right after the last apply; cleanup divides the block factor out only while
        /// the value still matches this.
        /// </summary>
        private float blockStampAfter;
        private bool appliedBlock;
        private bool subscribedRevive;

        // current applied totals (for removal)
        private float appliedDownFactor = 1f; // total DAMAGE/HP factor (<1 debuff)
        private float appliedUpFactor   = 1f; // total RELOAD/Block factor (>1 debuff)

        /// <summary>
        /// Runs right after AddComponent, when OnEnable has already run with zero stacks, so
        /// nothing is applied until SetStacks.
        /// </summary>
        public void Init(Player owner) { SourceOwner = owner; CacheRefs(); EnsureReviveSub(true); }

        private void CacheRefs()
        {
            target  = GetComponent<Player>();
            data    = GetComponent<CharacterData>();
            stats   = GetComponent<CharacterStatModifiers>();
            block   = GetComponent<Block>();
            health  = data ? data.healthHandler : null;
            holding = GetComponent<Holding>();
            ResolveGun(force: true);
        }

        public void SetStacks(int newStacks)
        {
            stacks = Mathf.Max(0, newStacks);
            if (stacks == 0) { CleanupAll(); Destroy(this); return; }
            EnsureReviveSub(true);
            ResolveGun(force: false);
            ApplyFactors();
        }

        /// <summary>
        /// Re-enabling reapplies the totals from scratch, because OnDisable undid them and reset
        /// the applied factors to 1.
        /// </summary>
        private void OnEnable()  { CacheRefs(); if (stacks > 0) ApplyFactors(); }
        private void OnDisable() { CleanupAll(); EnsureReviveSub(false); }
        private void OnDestroy() { CleanupAll(); EnsureReviveSub(false); }

        private void EnsureReviveSub(bool on)
        {
            if (!health) return;
            // Removing before adding means the handler is attached at most once.
            if (on && !subscribedRevive) { health.reviveAction -= OnRevive; health.reviveAction += OnRevive; subscribedRevive = true; }
            else if (!on && subscribedRevive) { health.reviveAction -= OnRevive; subscribedRevive = false; }
        }

        /// <summary>
        /// On revive, the full totals come off and go back on against whatever gun is held at that
        /// moment.
        /// </summary>
        private void OnRevive()
        {
            if (stacks <= 0) return;
            CleanupAll(); appliedDownFactor = 1f; appliedUpFactor = 1f;
            ResolveGun(force: true);
            ApplyFactors();
        }

        private void ResolveGun(bool force)
        {
            Gun g = null;
            // Prefers the Gun on the held object and falls back to any Gun under this player,
            // inactive ones included.
            if (holding && holding.holdable) g = holding.holdable.GetComponent<Gun>();
            if (!g) g = GetComponentInChildren<Gun>(true);

            // Forced resolution adopts the gun without reverting anything and marks it as not yet
            // debuffed.
            if (force) { currentGun = g; lastAppliedGun = null; return; }

            if (g != currentGun)
            {
                // On a gun switch the old gun gets its damage and reload restored before the new
                // one is tracked; ApplyFactors then gives the new gun the full totals.
                if (lastAppliedGun != null && hasApplied) RevertGunStampedOrInverse(lastAppliedGun, appliedDownFactor, appliedUpFactor);
                currentGun = g; lastAppliedGun = null;
            }
        }

        private void ApplyFactors()
        {
            // With 2 stacks the totals are 0.64 and 1.44.
            float totalDownFactor = Mathf.Pow(0.8f, stacks); // -20% per copy
            float totalUpFactor   = Mathf.Pow(1.2f, stacks); // +20% per copy

            // Only the step from the applied totals to the new ones is multiplied in: going from 1
            // to 2 stacks gives 0.64 / 0.8 = 0.8, and from 3 to 2 gives 0.64 / 0.512 = 1.25.
            float mulDown = (appliedDownFactor == 0f) ? totalDownFactor : (totalDownFactor / appliedDownFactor);
            float mulUp   = (appliedUpFactor   == 0f) ? totalUpFactor   : (totalUpFactor   / appliedUpFactor);

            if (stats != null)
            {
                stats.movementSpeed *= mulDown; // -20%
                stats.lifeSteal     *= mulDown; // -20%
            }

            if (currentGun != null)
            {
                // A gun not debuffed yet (a new or switched gun) takes the full totals, not the
                // step from the last totals.
                bool newGun = lastAppliedGun != currentGun;
                // Recovers the damage without this debuff by dividing out the old total when this
                // gun already carries it; a fresh gun's damage is taken as it stands.
                gunStampBeforeDamage = (hasApplied && !newGun && appliedDownFactor != 0f)
                    ? currentGun.damage / appliedDownFactor
                    : currentGun.damage;
                gunStampRef = currentGun;
                currentGun.damage *= newGun ? totalDownFactor : mulDown; // -20% DAMAGE
                gunStampAfterDamage  = currentGun.damage;

                currentGun.reloadTime *= newGun ? totalUpFactor : mulUp; // +20% RELOAD ONLY (no bulletSpeed, no projectile speed)
                lastAppliedGun = currentGun;
            }

            if (data != null)
            {
                // Recovers the max health without this debuff the same way, before the step is
                // applied.
                hpStampBeforeMax = (hasApplied && appliedDownFactor != 0f) ? data.maxHealth / appliedDownFactor : data.maxHealth;
                ApplyHpRatio(data, mulDown);       // HP/MaxHP -20%
                hpStampAfterMax = data.maxHealth;
            }

            if (block != null)
            {
                block.cdMultiplier *= mulUp;       // Block CD +20%
                blockStampAfter = block.cdMultiplier;
                appliedBlock = true;
            }

            // Recording the new totals makes the next call a step and lets CleanupAll divide them
            // out.
            appliedDownFactor = totalDownFactor;
            appliedUpFactor   = totalUpFactor;
            hasApplied = true;
        }

        private void CleanupAll()
        {
            // With nothing applied there is nothing to undo, so cleanups after the first do
            // nothing.
            if (!hasApplied) return;

            float invDown  = (appliedDownFactor == 0f) ? 1f : (1f / appliedDownFactor);
            float invUp    = (appliedUpFactor   == 0f) ? 1f : (1f / appliedUpFactor);

            // Stats
            if (stats != null) { stats.movementSpeed *= invDown; stats.lifeSteal *= invDown; }

            // Gun
            if (lastAppliedGun != null)
                RevertGunStampedOrInverse(lastAppliedGun, appliedDownFactor, appliedUpFactor);

            // HP
            if (data != null)
            {
                // If max health is unchanged since the apply, the stamped max is restored at the
                // current fill: 40 of 80 with a before-max of 100 becomes 50 of 100. Otherwise the
                // max is scaled by the inverse factor.
                if (Approximately(data.maxHealth, hpStampAfterMax))
                {
                    float ratio = hpStampAfterMax > 0f ? Mathf.Clamp01(data.health / hpStampAfterMax) : 1f;
                    data.maxHealth = Mathf.Max(1f, hpStampBeforeMax);
                    data.health    = Mathf.Clamp(ratio * data.maxHealth, 0f, data.maxHealth);
                }
                else ApplyHpRatio(data, invDown);
            }

            // Block
            if (block != null && appliedBlock && Approximately(block.cdMultiplier, blockStampAfter))
                block.cdMultiplier *= invUp;

            // Reset
            appliedDownFactor = 1f; appliedUpFactor = 1f; hasApplied = false; appliedBlock = false;
            // With lastAppliedGun cleared, the next apply treats whichever gun is held as fresh
            // and gives it the full totals.
            gunStampRef = null; gunStampBeforeDamage = gunStampAfterDamage = 0f;
            hpStampBeforeMax = hpStampAfterMax = 0f; lastAppliedGun = null;
        }

        private void RevertGunStampedOrInverse(Gun gun, float downTotal, float upTotal)
        {
            if (!gun) return;
            // The exact restore needs this to be the stamped gun with unchanged damage; otherwise
            // the total is divided out. Reload time has no stamp and is always divided.
            if (gunStampRef == gun && Approximately(gun.damage, gunStampAfterDamage))
                gun.damage = gunStampBeforeDamage;
            else
                gun.damage *= (downTotal == 0f) ? 1f : (1f / downTotal);

            gun.reloadTime *= (upTotal == 0f) ? 1f : (1f / upTotal);
        }

        private static void ApplyHpRatio(CharacterData d, float ratio)
        {
            // Max health is floored at 1 before and after scaling, and current health keeps its
            // fill: 50 of 100 scaled by 0.8 becomes 40 of 80.
            float oldMax = Mathf.Max(1f, d.maxHealth);           // protect against 0/1-cap survivors
            float curHp  = Mathf.Clamp(d.health, 0f, oldMax);
            float fill01 = oldMax > 0f ? Mathf.Clamp01(curHp / oldMax) : 1f;

            float newMax = Mathf.Max(1f, oldMax * ratio);        // never 0
            d.maxHealth  = newMax;
            d.health     = Mathf.Clamp(newMax * fill01, 0f, newMax);
        }

        /// <summary>
        /// A relative test whose magnitude is floored at 1: 80 and 80.1 differ by 0.1, within
        /// 0.0015 × 160.1 ≈ 0.24, so they match; near zero the tolerance is 0.0015 absolute.
        /// </summary>
        private static bool Approximately(float a, float b, float rel = 0.0015f)
        {
            if (a == b) return true;
            float diff = Mathf.Abs(a - b);
            float mag  = Mathf.Max(1f, Mathf.Abs(a) + Mathf.Abs(b));
            return diff <= rel * mag;
        }
    }
}
