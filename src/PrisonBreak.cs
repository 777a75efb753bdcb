/*
 * Slows every other player and raises their gun damage, scaled by how many copies of the card the
 * holder has. The card keeps one PrisonBreak_Aura on its holder and changes its stack count. On
 * each change and every 0.5 seconds, the aura gives each other player one PrisonBreak_Debuff
 * tagged with the holder and passes it the count. The debuff multiplies movementSpeed by 0.6 and
 * gun damage by 1.3 per stack, then applies only the change on later passes.
 */
using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static CardInfo;
using System.Collections;            // For coroutines
using Photon.Pun;
using System.Reflection; 
using Debug = UnityEngine.Debug;

namespace TeldaRa
{
    public class PrisonBreak : CustomCard
    {
        protected override string GetTitle() => "Prison break";

        /// <summary>
        /// Loads the embedded PNG into an Image whose RectTransform is 2.5 times the texture's
        /// pixel size; if the resource is missing, an empty placeholder object is returned.
        /// </summary>
        protected override GameObject GetCardArt()
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            using (var stream = asm.GetManifestResourceStream("Pelsalia_Norrirel_cards.Resources.Prisonbreakart.png"))
            {
                if (stream == null) return new GameObject("Prisonbreakart_missing");

                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                ImageConversion.LoadImage(tex, data);

                var sprite = Sprite.Create(tex,
                    new Rect(0, 0, tex.width, tex.height),
                    new Vector2(0.5f, 0.5f),
                    1f);

                var go = new GameObject("Prisonbreakart");
                var image = go.AddComponent<Image>();
                image.sprite = sprite;
                image.preserveAspect = true;

                go.GetComponent<RectTransform>().sizeDelta = new Vector2(tex.width * 2.5f, tex.height * 2.5f);

                go.hideFlags = HideFlags.HideAndDontSave;
                return go;
            }
        }

        protected override string GetDescription()
            => "Escaping criminals are the most dangerous, good thing they have a foot shackle.";

        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme()
            => CardThemeColor.CardThemeColorType.EvilPurple;

        protected override CardInfoStat[] GetStats() => new[]
        {
            new CardInfoStat { positive = true, stat = "Opponents", amount = "+30% Damage", simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf },
            new CardInfoStat { positive = false, stat = "Opponents", amount = "-40% Move spd", simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf },
        };

        /// <summary>
        /// Only the first copy adds and initializes the aura, which starts its sync loop; every
        /// copy, the first included, then adds one stack, which syncs all debuffs at once.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            var aura = player.gameObject.GetComponent<PrisonBreak_Aura>();
            if (!aura)
            {
                aura = player.gameObject.AddComponent<PrisonBreak_Aura>();
                aura.Init(player);
            }

            aura.AddStack();
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            var aura = player.gameObject.GetComponent<PrisonBreak_Aura>();
            if (aura) aura.RemoveStack();
        }

        public override string GetModName() => "Pelsalia Norrirel Cards";
    }

    /// <summary>
    /// Lives on the card holder; stacks counts copies added minus copies removed, floored at 0, and
    /// is pushed to one debuff per other player.
    /// </summary>
    public class PrisonBreak_Aura : MonoBehaviour
    {
        private Player owner;
        private int stacks = 0;
        private Coroutine syncLoop;

        private const float SyncInterval = 0.5f;

        public void Init(Player p)
        {
            owner = p;
            // The loop re-runs the sync, so players that appear or lose their debuff after the
            // last stack change are picked up within 0.5 seconds.
            if (syncLoop == null) syncLoop = StartCoroutine(SyncCoroutine());
        }

        public void AddStack()
        {
            stacks++;
            ImmediateSync();
        }

        public void RemoveStack()
        {
            stacks = Mathf.Max(0, stacks - 1);
            // At zero stacks every debuff from this holder is destroyed, each restoring its target
            // in its own OnDestroy, and the loop is stopped before the aura removes itself.
            if (stacks == 0)
            {
                ClearAllDebuffs();
                if (syncLoop != null)
                {
                    StopCoroutine(syncLoop);
                    syncLoop = null;
                }
                Destroy(this);
            }
            else
            {
                ImmediateSync();
            }
        }

        private IEnumerator SyncCoroutine()
        {
            var wait = new WaitForSeconds(SyncInterval);
            while (true)
            {
                ImmediateSync();
                yield return wait;
            }
        }

        /// <summary>
        /// For the holder, any debuff tagged with the holder is removed. Every other player has its
        /// debuff tagged with this holder found, or added, and set to the current count. Debuffs
        /// tagged with other holders are left alone, so two holders' factors multiply together on
        /// one target.
        /// </summary>
        private void ImmediateSync()
        {
            if (!owner || !PlayerManager.instance) return;
            var players = PlayerManager.instance.players;
            if (players == null) return;

            foreach (var p in players)
            {
                if (!p) continue;

                if (p == owner)
                {
                    // Clear any stray debuffs targeted on the owner
                    foreach (var d in p.gameObject.GetComponents<PrisonBreak_Debuff>())
                    {
                        if (d && d.SourceOwner == owner) Destroy(d);
                    }
                    continue;
                }

                // Debuff for this target exists, adds it if it doesn't
                PrisonBreak_Debuff db = null;
                foreach (var d in p.gameObject.GetComponents<PrisonBreak_Debuff>())
                {
                    if (d && d.SourceOwner == owner) { db = d; break; }
                }
                if (!db)
                {
                    db = p.gameObject.AddComponent<PrisonBreak_Debuff>();
                    db.Init(owner);
                }

                // SetStacks multiplies in only the change from the debuff's previous factors, so
                // repeating it every 0.5 seconds with the same count leaves the stats as they are.
                db.SetStacks(stacks);
            }
        }

        void OnDestroy()
        {
            ClearAllDebuffs();
            if (syncLoop != null)
            {
                StopCoroutine(syncLoop);
                syncLoop = null;
            }
        }

        /// <summary>
        /// Matches on SourceOwner, so only debuffs from this holder are destroyed; each one divides
        /// its own factors out when destroyed.
        /// </summary>
        private void ClearAllDebuffs()
        {
            if (!PlayerManager.instance) return;
            var players = PlayerManager.instance.players;
            if (players == null) return;

            foreach (var p in players)
            {
                if (!p) continue;
                foreach (var d in p.gameObject.GetComponents<PrisonBreak_Debuff>())
                {
                    if (d && d.SourceOwner == owner) Destroy(d);
                }
            }
        }
    }

    /// <summary>
    /// Sits on a target player, one per holder, and keeps two multipliers in place: movementSpeed
    /// on its CharacterStatModifiers and damage on whichever Gun it currently finds.
    /// </summary>
    public class PrisonBreak_Debuff : MonoBehaviour
    {
        public Player SourceOwner { get; private set; }
        private Player target;
        private CharacterStatModifiers stats;
        private Holding holding;
        private Gun currentGun;
        private Gun lastAppliedGun;   // the gun instance we last mutated

        private int stacks = 0;
        private float appliedMoveFactor = 1f;
        private float appliedDamageFactor = 1f;

        // Baselines for idempotent cleanup
        private float originalMoveSpeed = -1f;
        /// <summary>
        /// The originals are never written back; restoring divides the applied factor out instead,
        /// which keeps any other change multiplied in meanwhile.
        /// </summary>
        private float originalGunDamage = -1f;
        private bool moveSpeedStamped = false;
        private bool gunDamageStamped = false;
        /// <summary>
        /// hasApplied lets CleanupAll undo each application only once, so OnDisable followed by
        /// OnDestroy divides the factors out a single time.
        /// </summary>
        private bool hasApplied = false;

        private Coroutine ensureGunLoop;
        private const float EnsureGunInterval = 0.25f;

        /// <summary>
        /// When added to an active object, Unity runs OnEnable during AddComponent, before Init,
        /// while stacks is still 0, so that first pass only caches references; Init caches them
        /// again and records the holder.
        /// </summary>
        public void Init(Player sourceOwner)
        {
            SourceOwner = sourceOwner;
            CacheRefs();
        }

        private void CacheRefs()
        {
            target = GetComponent<Player>();
            stats = GetComponent<CharacterStatModifiers>();
            holding = GetComponent<Holding>();
            // force forgets which gun was stamped, so the next ApplyFactors stamps the original
            // damage of the current gun before changing it.
            ResolveGun(force: true);
        }

        /// <summary>
        /// Called by the aura with its count: 0 undoes everything and removes the debuff; any other
        /// count updates the gun, applies the change and starts the gun watcher once.
        /// </summary>
        public void SetStacks(int newStacks)
        {
            stacks = Mathf.Max(0, newStacks);
            if (stacks == 0)
            {
                CleanupAll();
                Destroy(this);
                return;
            }

            ResolveGun(force: false);
            ApplyFactors();
            EnsureGunWatcher();
        }

        private void EnsureGunWatcher()
        {
            if (ensureGunLoop != null) return;
            ensureGunLoop = StartCoroutine(EnsureGunCoroutine());
        }

        /// <summary>
        /// Every 0.25 seconds the gun is looked up again, so a swapped gun loses this factor and
        /// the new one gains it soon after.
        /// </summary>
        private IEnumerator EnsureGunCoroutine()
        {
            var wait = new WaitForSeconds(EnsureGunInterval);
            while (true)
            {
                ResolveGun(force: false);
                ApplyFactors();
                yield return wait;
            }
        }

        /// <summary>
        /// After a disable, CleanupAll has reset every stamp and CacheRefs forgets the gun, so
        /// re-enabling applies the full factors again.
        /// </summary>
        void OnEnable()
        {
            CacheRefs();
            if (stacks > 0)
            {
                ApplyFactors();
                EnsureGunWatcher();
            }
        }

        /// <summary>
        /// Disabling divides both factors out and stops the watcher, so a disabled debuff leaves
        /// its target unchanged.
        /// </summary>
        void OnDisable()
        {
            CleanupAll();
            if (ensureGunLoop != null)
            {
                StopCoroutine(ensureGunLoop);
                ensureGunLoop = null;
            }
        }

        void OnDestroy()
        {
            CleanupAll();
            if (ensureGunLoop != null)
            {
                StopCoroutine(ensureGunLoop);
                ensureGunLoop = null;
            }
        }

        // Find the active gun
        // If it changed, restore the previously mutated gun to its originals,
        // mark the new gun for re apply,
        // clear lastAppliedGun so ApplyFactors will do a full mutate on the new gun.
        private void ResolveGun(bool force)
        {
            // The held item's Gun comes first; only without one does the search fall back to any
            // Gun under this player, inactive ones included.
            Gun newGun = null;

            if (holding != null && holding.holdable != null)
                newGun = holding.holdable.GetComponent<Gun>();

            if (newGun == null)
                newGun = GetComponentInChildren<Gun>(true);

            // force swaps the recorded gun without dividing anything out of the previous one, and
            // the cleared lastAppliedGun makes the next ApplyFactors treat the gun as new.
            if (force)
            {
                currentGun = newGun;
                lastAppliedGun = null;
                return;
            }

            if (newGun != currentGun)
            {
                // Divides this debuff's factor out of the old gun before switching, so the old gun
                // does not keep the modifier and other owners' debuffs on it stay.
                if (lastAppliedGun != null && gunDamageStamped && originalGunDamage > 0f)
                    lastAppliedGun.damage *= SafeInv(appliedDamageFactor);

                currentGun = newGun;
                lastAppliedGun = null;
                gunDamageStamped = false;
                originalGunDamage = -1f;
            }
        }

        private void ApplyFactors()
        {
            // Example: 1 stack gives 0.6 movement and 1.3 damage factor, 2 stacks give 0.36 and
            // 1.69.
            float moveFactor = Mathf.Pow(0.6f, stacks);
            float dmgMultFactor = Mathf.Pow(1.3f, stacks); // +30% per copy

            if (stats != null)
            {
                if (!moveSpeedStamped)
                {
                    originalMoveSpeed = stats.movementSpeed;
                    moveSpeedStamped = true;
                }

                // Only the ratio to the factor already applied is multiplied in: going from 1 to 2
                // stacks gives 0.36 / 0.6 = 0.6, and from 2 back to 1 gives 0.6 / 0.36 ≈ 1.67,
                // returning the speed to the one-stack level.
                float moveDelta = (appliedMoveFactor == 0f) ? moveFactor : (moveFactor / appliedMoveFactor);
                if (moveDelta != 1f)
                {
                    stats.movementSpeed *= moveDelta;
                    appliedMoveFactor = moveFactor;
                }
            }

            if (currentGun != null)
            {
                // A gun other than lastAppliedGun carries no factor from this debuff yet, so it
                // takes the whole factor; for example, 10 damage becomes 13 at one stack.
                if (lastAppliedGun != currentGun)
                {
                    // New gun since previous pass — stamp original and apply fully
                    originalGunDamage = currentGun.damage;
                    currentGun.damage *= dmgMultFactor;
                    lastAppliedGun = currentGun;
                    appliedDamageFactor = dmgMultFactor;
                    gunDamageStamped = true;
                }
                else
                {
                    // Same gun — only apply a delta if dmgMultFactor changed
                    float dmgDelta = (appliedDamageFactor == 0f) ? dmgMultFactor : (dmgMultFactor / appliedDamageFactor);
                    if (dmgDelta != 1f)
                    {
                        currentGun.damage *= dmgDelta;
                        appliedDamageFactor = dmgMultFactor;
                    }
                }
            }

            hasApplied = true;
        }

        private void CleanupAll()
        {
            if (!hasApplied) return;

            // Each value is restored only if an original above zero was stamped; the -1 sentinel
            // means there is nothing to restore. Only this debuff's factor is divided out, so
            // another owner's debuff on the same target keeps its share.
            if (stats != null && moveSpeedStamped && originalMoveSpeed > 0f)
                stats.movementSpeed *= SafeInv(appliedMoveFactor);

            // Restore damage on whichever gun we actually mutated, even if currentGun moved on
            if (lastAppliedGun != null && gunDamageStamped && originalGunDamage > 0f)
                lastAppliedGun.damage *= SafeInv(appliedDamageFactor);

            appliedMoveFactor = 1f;
            appliedDamageFactor = 1f;
            originalMoveSpeed = -1f;
            originalGunDamage = -1f;
            moveSpeedStamped = false;
            gunDamageStamped = false;
            hasApplied = false;
        }

        /// <summary>
        /// Treats 0 as 1 so the undo steps never divide by zero; a zero factor then leaves the
        /// value unchanged.
        /// </summary>
        private static float SafeInv(float v) => (v == 0f) ? 1f : 1f / v;
    }
}
