/*
 * Rolls its object sideways at a random speed and spin set in Initialize. It destroys the object
 * once it passes 8 units beyond screenWidth on the far side, or after 25 seconds, whichever comes
 * first.
 */
using UnityEngine;

namespace TeldaRa
{
    public class TumbleweedAnimator : MonoBehaviour
    {
        private bool movingRight;
        private float screenWidth;
        private float speed;
        private float rotationSpeed;

        public void Initialize(bool fromLeft, float width)
        {
            movingRight = fromLeft;
            screenWidth = width;
            speed = UnityEngine.Random.Range(6f, 10.5f);
            rotationSpeed = UnityEngine.Random.Range(120f, 220f);
            Destroy(gameObject, 25f);
        }

        void Update()
        {
            float dir = movingRight ? 1f : -1f;

            transform.Translate(Vector3.right * dir * speed * Time.deltaTime, Space.World);
            // Negating the spin by direction makes it turn clockwise when moving right, so it
            // appears to roll.
            transform.Rotate(0f, 0f, -rotationSpeed * dir * Time.deltaTime);

            float x = transform.position.x;
            if (movingRight && x > screenWidth + 8f)
            {
                Destroy(gameObject);
                return;
            }
            if (!movingRight && x < -screenWidth - 8f)
            {
                Destroy(gameObject);
            }
        }
    }
}
