using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// Turns the local camera upside down while a timer runs on this player; the flip happens only
    /// on the machine that owns the player.
    /// </summary>
    public class CamTwistOnTarget_TimerFlip : MonoBehaviour
    {
        private Player player;
        private float timer;
        private bool flipped;
        private Quaternion storedRotation;

        public static CamTwistOnTarget_TimerFlip For(Player p)
        {
            var flip = p.gameObject.GetComponent<CamTwistOnTarget_TimerFlip>();
            if (!flip) flip = p.gameObject.AddComponent<CamTwistOnTarget_TimerFlip>();
            flip.player = p;
            return flip;
        }

        /// <summary>
        /// Sets the timer rather than adding to it, so a new hit refreshes the remaining time.
        /// </summary>
        public void ActivateFor(float seconds)
        {
            timer = seconds;
            if (flipped || !player.data.view.IsMine) return;

            var cam = Camera.main;
            storedRotation = cam.transform.rotation;
            cam.transform.rotation = storedRotation * Quaternion.Euler(0f, 0f, 180f);
            flipped = true;
        }

        private void Update()
        {
            if (timer <= 0f) return;

            timer -= Time.deltaTime;
            if (timer <= 0f) ResetRotation(true);
        }

        /// <summary>
        /// Clears the timer and the flipped state; the camera gets its stored rotation back only
        /// when restoreOriginal is true.
        /// </summary>
        public void ResetRotation(bool restoreOriginal)
        {
            timer = 0f;
            if (flipped && restoreOriginal) Camera.main.transform.rotation = storedRotation;
            flipped = false;
        }
    }
}
