/*
 * Gives every player other than the owner who is present when Attach runs one ShieldbreakTarget
 * stack from this owner. Attach adds or reuses the target component, adds a stack, reapplies it
 * and records the player. Detach, also run from OnDestroy, removes one stack from each recorded
 * player and clears the record, so a second call changes nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.Mathf;

namespace TeldaRa
{
    public class ShieldbreakOwner : MonoBehaviour
    {
        private readonly List<Player> _affected = new List<Player>();
        private Player _owner;

        public void Attach(Player owner) { _owner = owner; ApplyToCurrentOpponents(); }

        public void Detach()
        {
            foreach (var p in _affected)
            {
                if (p == null) continue;
                var target = p.gameObject.GetComponent<ShieldbreakTarget>();
                if (target == null) continue;
                target.stacks = Max(0, target.stacks - 1);
                target.Reapply();
            }
            _affected.Clear();
        }

        void OnDestroy() { Detach(); }

        private void ApplyToCurrentOpponents()
        {
            if (_owner == null) return;
            var all = PlayerManager.instance.players;
            foreach (var p in all)
            {
                if (p == null) continue;
                if (p == _owner) continue; // self-immunity to all copies

                var target = p.gameObject.GetComponent<ShieldbreakTarget>();
                if (target == null)
                {
                    target = p.gameObject.AddComponent<ShieldbreakTarget>();
                    target.InitFor(p);
                }
                // Only players in the list at Attach time are counted; later arrivals get no stack
                // from this owner.
                target.stacks += 1;
                target.Reapply();
                _affected.Add(p);
            }
        }
    }
}
