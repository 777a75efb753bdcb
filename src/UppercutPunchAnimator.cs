using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Raises the sprite 2.5 units with ease-out and scales it 2→4→0.5. It fades over the last 30%
    /// of the duration, then destroys its object.
    /// </summary>
    public class UppercutPunchAnimator : MonoBehaviour
    {
        private Transform targetPlayer;
        private Vector3 startPos;
        private float duration;
        private float elapsed;
        private SpriteRenderer sr;

        public void StartAnimation(Transform target, float animDuration)
        {
            targetPlayer = target;
            duration = animDuration;
            startPos = transform.position; // Starting position is player's legs
            sr = GetComponent<SpriteRenderer>();
            elapsed = 0f;
        }

        void Update()
        {
            // An object without a SpriteRenderer destroys itself.
            if (!sr)
            {
                Destroy(gameObject);
                return;
            }

            elapsed += Time.deltaTime;
            // With a duration of 0, progress is infinite and the object is destroyed on its first
            // frame.
            float progress = elapsed / duration;

            if (progress >= 1f)
            {
                Destroy(gameObject);
                return;
            }

            // Animation phases:
            // 1. Fast start upward (0-20% of duration)
            // 2. Slow rise with ease out (20-60%)
            // 3. Disappear at max height (60-100%)

            // Upward movement with ease-out curve
            float moveDistance = 2.5f; // How high it rises
            // Example: at half progress, 1 − 0.5^1.5 ≈ 0.65, so the sprite has risen about 1.6 of
            // 2.5 units.
            float moveProgress = 1f - Mathf.Pow(1f - progress, 1.5f); // Ease out effect
            transform.position = startPos + Vector3.up * (moveDistance * moveProgress);

            // Scale animation: Pop out then shrink
            float scale;
            if (progress < 0.2f)
            {
                // Fast pop out (2.0x -> 4.0x)
                scale = Mathf.Lerp(2f, 4f, progress / 0.2f);
            }
            else if (progress < 0.6f)
            {
                // Hold max size
                scale = 4f;
            }
            else
            {
                // Fast shrink at end (4.0x -> 0.5x)
                scale = Mathf.Lerp(4f, 0.5f, (progress - 0.6f) / 0.4f);
            }
            transform.localScale = Vector3.one * scale;

            // Fade out near the end
            Color col = sr.color;
            if (progress > 0.7f)
            {
                // Example: at progress 0.85, alpha is 0.5.
                col.a = Mathf.Lerp(1f, 0f, (progress - 0.7f) / 0.3f);
                sr.color = col;
            }

            // Color pulse: Brief flash at start
            if (progress < 0.3f)
            {
                // Red and green oscillate by ±20%, clamped to 1, with blue untouched. This range
                // (<0.3) never overlaps the fade (>0.7).
                float colorPulse = 1f + (Mathf.Sin(progress * Mathf.PI * 10f) * 0.2f);
                col.r = Mathf.Min(1f, col.r * colorPulse);
                col.g = Mathf.Min(1f, col.g * colorPulse);
                sr.color = col;
            }
        }
    }
}
