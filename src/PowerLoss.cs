using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;
using static CardInfo;
using Debug = UnityEngine.Debug;
using Rigidbody2D = UnityEngine.Rigidbody2D;
using Renderer = UnityEngine.Renderer;
using Object = UnityEngine.Object;
using Type = System.Type;

namespace TeldaRa
{
    /// <summary>
    /// Adds the ray effect to the gun's spawn list on add and takes it out again on remove; all
    /// copies of the card share a single static carrier prefab.
    /// </summary>
    public class PowerLoss : CustomCard
    {
    // Double damage and +5 bounces.
    // On add: every projectile carries a PowerLossRayEffect.
    // The effect halves ProjectileHit.damage on each struck surface and, after the
    // allowed number of bounces, disables the projectile's colliders and destroys it.
    protected override string GetTitle() => "Power Loss";
    protected override string GetDescription()
            => "A small sacrifice for every hit you take";
        protected override GameObject GetCardArt()
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            using (var stream = asm.GetManifestResourceStream("Pelsalia_Norrirel_cards.Resources.PowerLossart.png"))
            {
                if (stream == null)
                {
                    UnityEngine.Debug.LogError("[PowerLossart] Resource not found!");
                    return new GameObject("PowerLossart_missing");
                }

                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);

                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                ImageConversion.LoadImage(texture, data);

                // Create a Sprite from texture
                Sprite sprite = Sprite.Create(
                    texture,
                    new Rect(0, 0, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f),  // pivot center
                    1f                         // pixels per unit
                );

                // Create GameObject with UI Image
                GameObject artObj = new GameObject("PowerLossart");
                var image = artObj.AddComponent<UnityEngine.UI.Image>();
                image.sprite = sprite;
                image.preserveAspect = true;
                artObj.hideFlags = HideFlags.HideAndDontSave;

                return artObj;
            }
        }
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Uncommon;

        protected override CardThemeColor.CardThemeColorType GetTheme()
            => CardThemeColor.CardThemeColorType.DestructiveRed;

        protected override CardInfoStat[] GetStats() => new[]
        {
            new CardInfoStat { positive = true,  stat = "Damage",   amount = "+100%", simepleAmount = CardInfoStat.SimpleAmount.aLot },
            new CardInfoStat { positive = true,  stat = "Bounces",  amount = "+5",    simepleAmount = CardInfoStat.SimpleAmount.Some },
            new CardInfoStat { positive = false, stat = "Per bounce", amount = "−50% damage", simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf },
        };

        // Shared prefab used solely as a carrier for the RayHitEffect component
        private static GameObject _powerLossPrefab;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers stats, Block block)
        {
            // Doubled damage + longer wall bounce chain via reflects.
            gun.damage *= 2f;
            // Extra reflects give the ray room to reach the allowedBounces count in
            // PowerLossRayEffect.
            gun.reflects += 5;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            EnsurePrefab();

            // Attach our RayHitEffect carrier to every projectile the gun fires.
            List<ObjectsToSpawn> list = gun.objectsToSpawn?.ToList() ?? new List<ObjectsToSpawn>();
            // Appends instead of replacing so spawn entries from other cards stay in place.
            list.Add(new ObjectsToSpawn { AddToProjectile = _powerLossPrefab });
            gun.objectsToSpawn = list.ToArray();

            gun.ShootPojectileAction += OnShoot;
        }

        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            if (gun != null) gun.ShootPojectileAction -= OnShoot;

            if (gun != null && gun.objectsToSpawn != null)
            {
                var list = gun.objectsToSpawn.ToList();
                // Only the first entry pointing at the shared prefab goes, so the other copies
                // keep theirs.
                int index = list.FindIndex(o => o != null && o.AddToProjectile == _powerLossPrefab);
                if (index >= 0) list.RemoveAt(index);
                gun.objectsToSpawn = list.ToArray();
            }
        }

        private void OnShoot(GameObject projChild)
        {
            // Guarantee the projectile doesn't start below 1 damage.
            ProjectileHit ph = projChild.GetComponentInParent<ProjectileHit>()
                               ?? projChild.GetComponent<ProjectileHit>();
            // A clamp to a minimum of 1 damage at fire time, so the per-bounce halving starts from
            // at least 1.
            if (ph != null && ph.damage < 1f) ph.damage = 1f;

            // Push the bounce settings into the ray effects on each shot.
            var effects = projChild.GetComponents<PowerLossRayEffect>();
            if (effects == null || effects.Length == 0) return;

            Gun g                = GetComponentInParent<Gun>();
            // With five reflects the ray dies on its fifth non-player surface hit; with no Gun
            // found the default is also 5.
            int bounces          = g ? Mathf.Max(0, g.reflects) : 5;
            const float sizeScale = 0.80f;
            const float minScale  = 0.20f;

            foreach (var fx in effects)
            {
                fx.allowedBounces      = bounces;
                fx.perBounceMult       = 0.5f;
                fx.sizeScalePerBounce  = sizeScale;
                fx.minUniformScale     = minScale;
            }
        }

        private static void EnsurePrefab()
        {
            if (_powerLossPrefab != null) return;
            // The carrier survives scene loads and is kept out of the hierarchy, so each shot can
            // clone it.
            _powerLossPrefab = new GameObject("AB_PowerLoss_RayEffect");
            _powerLossPrefab.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(_powerLossPrefab);
            _powerLossPrefab.AddComponent<PowerLossRayEffect>();
        }

        public override string GetModName() => "Pelsalia Norrirel Cards";
    }

    // ── Per-ray behaviour ───────────────────────────────────────────────────
    /// <summary>
    /// Attached to each projectile by the PowerLoss card.
    /// On every surface hit: reduces the owning ProjectileHit.damage by perBounceMult,
    /// and after allowedBounces struck surfaces, disables every Collider2D under the root,
    /// zeros velocity, hides the renderers and destroys the projectile.
    /// </summary>
    public class PowerLossRayEffect : RayHitEffect
    {
        [HideInInspector] public int   allowedBounces = 5;
        [HideInInspector] public float perBounceMult  = 0.5f;
        [HideInInspector] public float sizeScalePerBounce = 0.80f;
        [HideInInspector] public float minUniformScale    = 0.20f;

        /// <summary>
        /// Counted per projectile instance, since each projectile gets its own copy of the effect.
        /// </summary>
        private int _bounces;

        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            Player hitPlayer = (hit != null && hit.collider) ? hit.collider.GetComponentInParent<Player>() : null;
            if (hitPlayer == null && hit != null && hit.transform)
                hitPlayer = hit.transform.GetComponentInParent<Player>();
            // Player hits leave damage, size and bounce count unchanged; only surfaces consume
            // bounces.
            if (hitPlayer != null)
                return HasToReturn.canContinue;

            // Reduce outgoing damage on the projectile carrier.
            ProjectileHit ph = GetComponentInParent<ProjectileHit>() ?? GetComponent<ProjectileHit>();
            if (ph != null)
            {
                // Example: 20 damage goes 10, 5, 2.5 over three surfaces; the 0.01 floor keeps it
                // above zero.
                ph.damage = Mathf.Max(0.01f, ph.damage * perBounceMult);
            }

            // Shrink the visible ray clone on each surface hit (uniform scale keeps width/length proportion sane).
            if (sizeScalePerBounce != 1f)
            {
                Transform root = transform.root;
                Vector3 s = root.localScale;
                // Example: scale 1 gives 0.8, 0.64, 0.512 after each hit; every axis is floored at
                // minUniformScale (0.2).
                float kx = Mathf.Max(minUniformScale, s.x * sizeScalePerBounce);
                float ky = Mathf.Max(minUniformScale, s.y * sizeScalePerBounce);
                float kz = Mathf.Max(minUniformScale, s.z * sizeScalePerBounce);
                root.localScale = new Vector3(kx, ky, kz);
            }

            _bounces++;

            // After enough struck surfaces, stop the ray.
            if (_bounces >= allowedBounces)
            {
                Transform root = transform.root;

                // Colliders stop further "bounce" ticks and wall-piercing detection.
                foreach (var col in root.GetComponentsInChildren<Collider2D>(true)) col.enabled = false;

                Rigidbody2D rb = root.GetComponent<Rigidbody2D>();
                if (rb) { rb.velocity = Vector2.zero; rb.simulated = false; }

                // Hide visible pieces immediately.
                foreach (var r in root.GetComponentsInChildren<Renderer>(true)) r.enabled = false;

                // Remove the projectile.
                Object.Destroy(root.gameObject);
            }

            return HasToReturn.canContinue;
        }
    }
}
