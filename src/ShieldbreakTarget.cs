/*
 * Keeps a block-cooldown modifier on one player in step with its stack count. It multiplies
 * cdMultiplier by 2 per stack or, if reading cdMultiplier threw in InitFor, adds cooldown times
 * stacks to cdAdd. Reapply first undoes the amount it last applied, then applies the amount for
 * the current stacks.
 */
using System.Linq;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;
using static CardInfo;
using Debug = UnityEngine.Debug;         

namespace TeldaRa
{
    public class ShieldbreakTarget : MonoBehaviour
    {
        [HideInInspector] public int stacks = 0;

        private Block _block;
        private float _appliedMul = 1f;
        private float _appliedAdd = 0f;
        private bool _hasMultiplierProp = true;

        public void InitFor(Player p)
        {
            _block = p?.data?.block;

            // If this read throws, Reapply uses the cdAdd path instead of the multiplier.
            try
            {
                var mul = _block.cdMultiplier;
                _hasMultiplierProp = true;
            }
            catch { _hasMultiplierProp = false; }
        }
        public void Reapply()
        {
            if (_block == null) return;

            try
            {
                if (_hasMultiplierProp)
                {
                    _block.cdMultiplier /= Mathf.Max(0.0001f, _appliedMul);
                }
                else
                {
                    _block.cdAdd -= _appliedAdd;
                }
            }
            catch { /* ignore if block became invalid */ }

            int s = Mathf.Max(0, stacks);
            // Example: 3 stacks give a multiplier of 8; going from 2 to 3 stacks first divides by
            // 4, then multiplies by 8.
            float newMul = Mathf.Pow(2f, s);

            float newAdd = 0f;
            try
            {
                if (_hasMultiplierProp)
                {
                    _block.cdMultiplier *= newMul;
                    _appliedMul = newMul;
                    _appliedAdd = 0f;
                }
                else
                {
                    float baseCd = _block.cooldown;
                    newAdd = baseCd * s;
                    _block.cdAdd += newAdd;
                    _appliedAdd = newAdd;
                    _appliedMul = 1f;
                }
            }
            catch
            {
                // After a failure the records say nothing is applied, so the next Reapply undoes
                // nothing.
                _appliedMul = 1f;
                _appliedAdd = 0f;
            }
        }
    }
}
