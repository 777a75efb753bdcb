/*
 * Builds and caches hidden templates for mines: a ray-hit effect object, an inactive red square
 * mine with MineInstance attached, and the white 8x8 sprite it draws. It also spawns a one-shot
 * fire burst whose speed, size, particle count and sphere all scale with the explosion radius. The
 * damage constants feed MineRayHitEffect and MineInstance, giving an explosion base of 55 × gun
 * damage × 0.7 × 1, e.g. 38.5 at gun damage 1.
 */
using UnityEngine;

namespace TeldaRa
{
    internal static class MineFactory
    {
        public const string RayEffectName = "ABB_Mine_RayHitEffect";
        public const string MineName = "ABB_Mine";
        public const float BASE_BULLET_DAMAGE = 55f;   // base damage for scaling calculations
        public const float DAMAGE_FRACTION = 0.7f;   // 70% of the original bullet
        public const float DAMAGE_TUNER = 1f;

        private static GameObject _rayHitPrefab;
        private static GameObject _minePrefab;
        private static Sprite _dot;

        // ---- RAY HIT PREFAB ----
        public static GameObject GetOrCreateRayHitEffectPrefab()
        {
            // Unity's null check also treats a destroyed cached object as null, so a destroyed
            // template is rebuilt here.
            if (_rayHitPrefab != null) return _rayHitPrefab;

            var go = new GameObject(RayEffectName)
            {
                hideFlags = HideFlags.HideAndDontSave
            };
            go.AddComponent<MineRayHitEffect>();
            _rayHitPrefab = go;
            return _rayHitPrefab;
        }

        // ---- MINE PREFAB ----
        public static GameObject GetOrCreateMinePrefab()
        {
            if (_minePrefab != null) return _minePrefab;

            var go = new GameObject(MineName);
            go.hideFlags = HideFlags.HideAndDontSave;
            // Kept inactive so the template's MineInstance never runs; clones start inactive too,
            // and the caller has to activate them.
            go.SetActive(false);

            var sr = go.AddComponent<SpriteRenderer>();
            // The white texture is tinted by the renderer color, so the same sprite serves any
            // tint.
            sr.sprite = GetWhiteDot();
            
            // Reddish color
            sr.color = new Color(1f, 0.1f, 0.1f, 1f);
            sr.sortingOrder = 6;

            // Bigger: ~5x
            go.transform.localScale = Vector3.one * 5f;

            // Attach logic
            var inst = go.AddComponent<MineInstance>();
            inst.visual = sr;
            // Must match the transform scale above; MineInstance uses it for its fallback trigger
            // radius and for the explosion size.
            inst.visualScale = 5f;

            _minePrefab = go;
            return _minePrefab;
        }

        private static Sprite GetWhiteDot()
        {
            if (_dot != null) return _dot;

            var tex = new Texture2D(8, 8, TextureFormat.ARGB32, false);
            var px = new Color[64];
            for (int i = 0; i < px.Length; i++) px[i] = Color.white;
            tex.SetPixels(px); tex.Apply();

            // At 100 pixels per unit the 8 px square is 0.08 world units wide, or 0.4 after the 5x
            // scale.
            _dot = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f), 100f);
            return _dot;
        }

        // ---- Explosion VFX (simple fire) ----
        public static void SpawnExplosionPS(Vector3 pos, float radius)
        {
            var go = new GameObject("ABB_MineExplosion");
            go.transform.position = pos;

            var ps = go.AddComponent<ParticleSystem>();
            var psr = go.GetComponent<ParticleSystemRenderer>();

            // Main
            var main = ps.main;
            main.loop = false;
            main.duration = 0.45f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.22f, 0.38f);
            // Speed and size scale linearly with radius, so a larger blast throws bigger, faster
            // fire.
            main.startSpeed = new ParticleSystem.MinMaxCurve(2.5f * radius, 5.0f * radius);
            main.startSize = new ParticleSystem.MinMaxCurve(0.06f * radius, 0.12f * radius);
            main.startColor = new Color(1f, 0.32f, 0.06f, 0.95f);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // Counts use the radius clamped to 0.6 to 4, e.g. radius 2.75 gives a cap of 1045 and
            // a burst of 330 to 495.
            main.maxParticles = Mathf.RoundToInt(380f * Mathf.Clamp(radius, 0.6f, 4.0f));
            // The system destroys its own GameObject after playing once, so nothing else has to
            // clean up the explosion.
            main.stopAction = ParticleSystemStopAction.Destroy;

            // Emission (big one-shot)
            var emission = ps.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts(new[]
            {
                new ParticleSystem.Burst(0f,
                    (short)Mathf.RoundToInt(120f * Mathf.Clamp(radius, 0.6f, 4.0f)),
                    (short)Mathf.RoundToInt(180f * Mathf.Clamp(radius, 0.6f, 4.0f)),
                    1, 0.01f)
            });

            // Shape (sphere)
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.18f * radius;

            // Noise
            var noise = ps.noise;
            noise.enabled = true;
            noise.strength = 0.55f;
            noise.frequency = 0.65f;

            // Renderer setup for VFX
            if (psr != null)
            {
                psr.renderMode = ParticleSystemRenderMode.Billboard;
                psr.sortingOrder = 10;
            }

            ps.Play();
        }
    }
}
