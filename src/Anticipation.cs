/*
 * Defines a card that multiplies gun damage by 2.5, halves projectile simulation speed, and
 * attaches an animated laughing face to the projectiles the holder fires. Each copy taken appends
 * one more entry for a single hidden face template to the gun's objectsToSpawn array, and all
 * copies share that template. On a projectile, EvilLaughFaceEffect builds a face sprite under the
 * projectile's root in Awake. Then, every LateUpdate, it steps the animation frames, sizes the
 * face from the projectile's renderer bounds and places it ahead along the direction of travel. It
 * removes the face once the projectile stops looking live.
 */
using System.Collections.Generic;
using System.Reflection;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaRa
{
    /// <summary>
    /// Damage x2.5, projectile speed -50%.
    /// Bullets get an animated evil-laugh face sprite that
    /// is auto-scaled to the projectile size.
    /// </summary>
    public class Anticipation : CustomCard
    {
        protected override string GetTitle()
        {
            return "Anticipation";
        }

        protected override string GetDescription()
        {
            return "You know it's coming for you";
        }

        protected override GameObject GetCardArt()
        {
            // The embedded PNG fills a placeholder texture that LoadImage resizes, and the art is
            // shown at 2.5 times its pixel size; a missing resource logs an error and yields an
            // empty object.
            using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pelsalia_Norrirel_cards.Resources.Anticipationart.png"))
            {
                if (s == null) { Debug.LogError("[Anticipationart] Resource not found!"); return new GameObject("Anticipationart_missing"); }
                var b = new byte[s.Length]; s.Read(b, 0, b.Length);
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false); tex.LoadImage(b);
                var spr = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f), 1f);
                var go  = new GameObject("Anticipationart"); var img = go.AddComponent<Image>(); img.sprite = spr; img.preserveAspect = true;
                go.GetComponent<RectTransform>().sizeDelta = new Vector2(tex.width * 2.5f, tex.height * 2.5f);
                go.hideFlags = HideFlags.HideAndDontSave;
                return go;
            }
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.FirepowerYellow;
        }

        protected override CardInfoStat[] GetStats()
        {
            // Only text for the card face: +150% matches the 2.5x damage factor and -50% the 0.5x
            // speed factor in SetupCard.
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive        = true,
                    stat            = "Damage",
                    amount          = "+150%",
                    simepleAmount   = CardInfoStat.SimpleAmount.aLotOf
                },
                new CardInfoStat
                {
                    positive        = false,
                    stat            = "Projectile speed",
                    amount          = "-50%",
                    simepleAmount   = CardInfoStat.SimpleAmount.lower
                }
            };
        }

        public override void SetupCard(
            CardInfo cardInfo, Gun gun, ApplyCardStats cardStats,
            CharacterStatModifiers stats, Block block)
        {
            // SetupCard gets the card's own Gun component, not a player's, so these changes are
            // made once when the card is built.
            gun.damage                *= 2.5f; // +150% damage
            gun.projectielSimulatonSpeed *= 0.5f; // -50% projectile speed
        }

        public override void OnAddCard(
            Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health,
            Gravity gravity, Block block, CharacterStatModifiers stats)
        {
            EnsureFacePrefab();
            // The existing array is copied with one extra entry appended, so earlier spawn objects
            // stay and each copy of the card adds another face entry.
            var list = gun.objectsToSpawn != null
                ? new List<ObjectsToSpawn>(gun.objectsToSpawn)
                : new List<ObjectsToSpawn>();
            list.Add(new ObjectsToSpawn { AddToProjectile = s_FacePrefab });
            gun.objectsToSpawn = list.ToArray();
        }

        private static void EnsureFacePrefab()
        {
            // The template is built once and reused for every card copy and projectile.
            if (s_FacePrefab != null) return;

            // The template sits under an inactive holder, so its own Awake never runs (no face at
            // the world origin, none copied onto bullets), while each copy under a bullet is active.
            var holder = new GameObject("AB_EvilLaughFaceFxHolder");
            holder.hideFlags = HideFlags.HideAndDontSave;
            holder.SetActive(false);
            s_FacePrefab = new GameObject("AB_EvilLaughFaceFx");
            s_FacePrefab.transform.SetParent(holder.transform, false);
            s_FacePrefab.hideFlags = HideFlags.HideAndDontSave;
            s_FacePrefab.AddComponent<EvilLaughFaceEffect>();
        }
        public override string GetModName() => "Pelsalia Norrirel Cards";
        private static GameObject s_FacePrefab;
    }

    /// <summary>
    /// Attaches an animated EvilLaugh_X sprite renderer as a child of the
    /// root bullet. The face points along the bullet's direction, is drawn
    /// in front of it, and is scaled based on the bullet size.
    /// </summary>
    public class EvilLaughFaceEffect : MonoBehaviour
    {
        /// <summary>
        /// Frame paths inside a Resources folder, played in this order; any that fail to load are
        /// skipped.
        /// </summary>
        private static readonly string[] kNames = new[]
        {
            "EvilLaughAni/EvilLaugh_1","EvilLaughAni/EvilLaugh_2","EvilLaughAni/EvilLaugh_3","EvilLaughAni/EvilLaugh_4",
            "EvilLaughAni/EvilLaugh_5","EvilLaughAni/EvilLaugh_6","EvilLaughAni/EvilLaugh_7","EvilLaughAni/EvilLaugh_8"
        };

        /// <summary>
        /// Animation frames advanced per second of game time.
        /// </summary>
        private const float AnimFps = 10f;

        /// <summary>
        /// Bounds on the face's world size; the size derived from the radius is clamped into this
        /// range.
        /// </summary>
        private const float MinWorldScale = 0.18f;
        private const float MaxWorldScale = 3f;
        private const float ScaleFromRadius = 3f;

        /// <summary>
        /// Distance ahead of the projectile's centre, as a fraction of its radius.
        /// </summary>
        private const float OffsetFromRadius = 0.65f;

        private Transform   root;
        private Rigidbody2D rb;
        private Renderer[]  rootRenderers;
        private Collider2D[] rootColliders;

        private GameObject      faceGO;
        private SpriteRenderer  faceSR;

        private float    animTimer;
        private int      frameIndex;

        private static Sprite[] s_frames;

        private void Awake()
        {
            // Cached before the face is created, so the face's own renderer is left out of the
            // size and liveness checks.
            root        = transform.root;
            rb          = root ? root.GetComponent<Rigidbody2D>()    : null;
            rootRenderers = root ? root.GetComponentsInChildren<Renderer>(true)    : null;
            rootColliders = root ? root.GetComponentsInChildren<Collider2D>(true)  : null;

            // Frames load once for all instances; if none load, one warning is logged and faces
            // have no sprite.
            if (s_frames == null)
            {
                var list = new List<Sprite>(kNames.Length);
                foreach (var n in kNames)
                {
                    var spr = Resources.Load<Sprite>(n);
                    if (spr != null) list.Add(spr);
                }
                s_frames = list.ToArray();
                if (s_frames.Length == 0)
                    Debug.LogWarning("[EvilLaughFaceEffect] No sprites found under Resources/EvilLaughAni/…");
            }

            faceGO = new GameObject("evilLaugh_face");
            faceGO.transform.SetParent(root, false);
            faceSR = faceGO.AddComponent<SpriteRenderer>();
            faceSR.sprite = s_frames != null && s_frames.Length > 0 ? s_frames[0] : null;

            // The face copies the projectile sprite's sorting layer and sits 50 orders above it so
            // it draws in front.
            var rootSR = root.GetComponentInChildren<SpriteRenderer>();
            if (rootSR != null)
            {
                faceSR.sortingLayerID = rootSR.sortingLayerID;

                faceSR.sortingOrder = rootSR.sortingOrder + 50;
            }
        }

        private void LateUpdate()
        {
            // With a reference gone there is nothing to update, so the component removes itself.
            if (root == null || faceGO == null || faceSR == null)
            {
                Destroy(this);
                return;
            }

            // The projectile counts as live only while its root is active, its rigidbody (if any)
            // still simulates, and at least one cached renderer and collider remain enabled.
            bool alive = root.gameObject.activeInHierarchy
                         && (rb == null || rb.simulated)
                         && !RenderersDisabled(rootRenderers)
                         && !CollidersDisabled(rootColliders);

            if (!alive)
            {
                Destroy(faceGO);
                Destroy(this);
                return;
            }

            UpdateAnimation();
            UpdateTransform();
        }

        private void UpdateAnimation()
        {
            if (s_frames == null || s_frames.Length == 0) return;

            // The timer counts in frames: at 10 fps a 0.25 s frame adds 2.5, advancing two frames
            // and keeping 0.5; the index wraps back to the first frame.
            animTimer += Time.deltaTime * AnimFps;
            while (animTimer >= 1f)
            {
                animTimer -= 1f;
                frameIndex = (frameIndex + 1) % s_frames.Length;
                faceSR.sprite = s_frames[frameIndex];
            }
        }

        private void UpdateTransform()
        {

            float radiusWorld = 0.2f;
            // The radius is the largest half-extent of any enabled renderer's bounds; if none has
            // a positive size, it stays at 0.2.
            if (rootRenderers != null && rootRenderers.Length > 0)
            {
                float max = 0f;
                foreach (var r in rootRenderers)
                    if (r != null && r.enabled)
                    {
                        var e = r.bounds.extents;
                        float m = Mathf.Max(e.x, e.y);
                        if (m > max) max = m;
                    }

                radiusWorld = max > 0f ? max : radiusWorld;
            }

            // The target size is three times the radius: a radius of 0.1 gives 0.3, while 0.05
            // gives 0.15, which clamps up to 0.18.
            float targetWorldScale = Mathf.Clamp(radiusWorld * ScaleFromRadius,
                                                 MinWorldScale, MaxWorldScale);

            float finalLocalScale = 1f;
            Vector3 ls = root.lossyScale;
            // Dividing by the root's world x-scale turns the target world size into a local scale;
            // a near-zero scale leaves the factor at 1 rather than dividing by it.
            if (Mathf.Abs(ls.x) > 0.0001f) finalLocalScale = 1f / Mathf.Abs(ls.x);
            faceGO.transform.localScale = Vector3.one * (targetWorldScale * finalLocalScale);

            // The direction is the velocity while the projectile moves, otherwise the root's right
            // axis.
            Vector2 dir =
                (rb != null && rb.velocity.sqrMagnitude > 0.0001f)
                    ? rb.velocity.normalized
                    : (Vector2)root.right;

            // The offset is 0.65 of the radius, clamped between 0.05 and 1.5, and the direction is
            // converted into the root's local space before the face is placed.
            float worldOffset = Mathf.Clamp(radiusWorld * OffsetFromRadius, 0.05f, 1.5f);
            Vector3 localDir  = root.InverseTransformDirection(dir);
            faceGO.transform.localPosition = localDir * worldOffset;

            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            // The rotation is set in world space, so the face points along the direction of travel
            // whatever the root's own rotation.
            faceGO.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }

        private static bool RenderersDisabled(Renderer[] rs)
        {
            // A missing or empty list never counts as disabled, so a projectile without renderers
            // or colliders is not judged dead on that ground.
            if (rs == null || rs.Length == 0) return false;
            foreach (var r in rs) if (r != null && r.enabled) return false;
            return true;
        }

        private static bool CollidersDisabled(Collider2D[] cs)
        {
            if (cs == null || cs.Length == 0) return false;
            foreach (var c in cs) if (c != null && c.enabled) return false;
            return true;
        }

        private void OnDestroy()
        {
            // Destroying the component also removes the face object it created.
            if (faceGO) Destroy(faceGO);
        }
    }
}
