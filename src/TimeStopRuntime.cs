using System.Collections;
using UnityEngine;

namespace TeldaRa
{
    /// <summary>
    /// A single instance per player holds the stack count. Each block charges for one second, then
    /// freezes every opponent for two seconds per stack. Removing the last stack destroys the
    /// component.
    /// </summary>
    [DisallowMultipleComponent]
    public class TimeStopRuntime : MonoBehaviour
    {
        private const float ChargeSeconds = 1f;
        private const float FreezeSecondsPerStack = 2f;

        private Player owner;
        private Block block;
        private int stacks = 0;
        /// <summary>
        /// Set for the whole charge and freeze, so blocks during a time stop start nothing.
        /// </summary>
        private bool running;

        public void AddStack(Player p, Block b)
        {
            owner = p;
            stacks++;

            // Subscribes only on the first stack.
            if (block == null)
            {
                block = b;
                block.BlockAction += OnBlock;
            }
        }

        public void RemoveStack()
        {
            if (stacks <= 0) return;
            stacks--;

            if (stacks == 0) Destroy(this);
        }

        private void OnBlock(BlockTrigger.BlockTriggerType _)
        {
            if (running) return;
            StartCoroutine(TimeStopCoroutine());
        }

        private IEnumerator TimeStopCoroutine()
        {
            running = true;

            TimeStopVFX.PlayTimeStopSnd(owner.transform.position);
            TimeStopVFX.AttachChargeInwardSprites(owner.transform, ChargeSeconds);
            yield return new WaitForSeconds(ChargeSeconds);

            var pos = owner.transform.position;
            TimeStopVFX.SpawnBigExplosionGrittyPS(pos);
            TimeStopVFX.SpawnShockwavePS(pos);

            // The stack count is read when the freeze starts.
            foreach (var p in PlayerManager.instance.players)
                if (p != owner) SetFrozen(p, true);

            yield return new WaitForSeconds(FreezeSecondsPerStack * stacks);

            foreach (var p in PlayerManager.instance.players)
                if (p != owner) SetFrozen(p, false);

            running = false;
        }

        private static void SetFrozen(Player p, bool frozen)
        {
            var gInput = p.GetComponent<GeneralInput>();
            if (gInput) gInput.enabled = !frozen;

            var movement = p.GetComponent<PlayerMovement>();
            if (movement) movement.enabled = !frozen;

            var jump = p.GetComponent<PlayerJump>();
            if (jump) jump.enabled = !frozen;

            var weaponHandler = p.GetComponent<WeaponHandler>();
            if (weaponHandler) weaponHandler.enabled = !frozen;

            var playerBlock = p.GetComponent<Block>();
            if (playerBlock) playerBlock.enabled = !frozen;

            var rb = p.GetComponent<Rigidbody2D>();
            if (frozen && rb) rb.velocity = Vector2.zero;
        }

        private void OnDestroy()
        {
            if (block != null) block.BlockAction -= OnBlock;
        }
    }
}
