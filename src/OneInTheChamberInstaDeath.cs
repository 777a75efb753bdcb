using UnityEngine;
using System.Reflection;
using Photon.Pun;

namespace TeldaRa
{
    /// <summary>
    /// Forces instant death by detecting damage and applying massive damage.
    /// Uses a combination of event subscription and state monitoring for reliability.
    /// </summary>
    public class OneInTheChamberInstaDeath : MonoBehaviour
    {
        private CharacterData data;
        private HealthHandler health;
        private float lastHealth;
        private bool initialized;
        private bool isDying;

        /// <summary>
        /// Two detection paths run side by side: a reflected subscription to
        /// HealthHandler.TakeDamageAction and a per-frame health comparison in Update, so death
        /// still triggers when the event is absent or its signature does not fit.
        /// </summary>
        void Start()
        {
            data = GetComponent<CharacterData>();
            health = GetComponent<HealthHandler>();
            
            if (data != null)
            {
                lastHealth = data.health;
                
                // Subscribe to damage events if available
                if (health != null)
                {
                    health.reviveAction += OnRevive;
                    try
                    {
                        // The event is looked up by name at runtime; if it does not exist, only
                        // the Update fallback is active.
                        var damageEvent = typeof(HealthHandler).GetEvent("TakeDamageAction");
                        if (damageEvent != null)
                        {
                            var handler = GetType().GetMethod("OnTakeDamage", 
                                BindingFlags.NonPublic | BindingFlags.Instance);
                            if (handler != null)
                            {
                                // CreateDelegate throws if the event's delegate type does not
                                // match the parameterless OnTakeDamage signature; the catch below
                                // turns that into a warning.
                                damageEvent.AddEventHandler(health, 
                                    System.Delegate.CreateDelegate(damageEvent.EventHandlerType, this, handler));
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogWarning($"[OneInTheChamber] Could not subscribe to damage events: {ex.Message}");
                    }
                }
                
                // Only set when CharacterData exists, so without it both detection paths stay
                // inert for the object's lifetime.
                initialized = true;
            }
        }

        /// <summary>
        /// A revive starts a new life, so both detection paths are armed again.
        /// </summary>
        void OnRevive()
        {
            isDying = false;
            lastHealth = data.health;
            initialized = true;
        }

        void OnTakeDamage()
        {
            if (!initialized || data == null || data.dead || isDying)
                return;

            // Immediate death on any damage received
            TriggerInstaDeath();
        }

        void Update()
        {
            if (!initialized || data == null || data.dead || isDying)
                return;

            // Backup detection: if health dropped, trigger death
            // This works even if event subscription failed
            if (data.health < lastHealth && data.health < data.maxHealth)
            {
                TriggerInstaDeath();
            }
            
            lastHealth = data.health;
        }

        /// <summary>
        /// isDying makes this run once per life, and clearing initialized afterwards stops both
        /// detection paths from firing again until OnRevive.
        /// </summary>
        void TriggerInstaDeath()
        {
            if (isDying) return;
            
            isDying = true;
            Debug.Log($"[OneInTheChamber] Triggering instant death for player - Health: {data.health}, Last: {lastHealth}");
            
            // Force health to 0
            data.health = 0f;
            
            // Apply massive damage to ensure death
            if (health != null)
            {
                try
                {
                    // Overkill damage of 9999 on both axes goes through the normal damage path, so
                    // the game's own death handling runs; if that call throws, the RPC route is
                    // used instead.
                    health.CallTakeDamage(Vector2.one * 9999f, transform.position, null, null, true);
                }
                catch (System.Exception ex)
                {
                    Debug.LogWarning($"[OneInTheChamber] Error calling TakeDamage: {ex.Message}");
                    ForceDeath();
                }
            }
            else
            {
                ForceDeath();
            }
            
            initialized = false;
        }

        void ForceDeath()
        {
            try
            {
                // Manually trigger death with overkill damage
                if (data.view != null)
                {
                    // Sends the death RPC to every client directly, with the same overkill vector,
                    // when no HealthHandler is present or its damage call fails.
                    data.view.RPC("RPCA_Die", RpcTarget.All, Vector2.one * 9999f);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[OneInTheChamber] Failed to force death: {ex.Message}");
            }
        }

        /// <summary>
        /// Flags are reset so a reused instance starts clean.
        /// </summary>
        void OnDestroy()
        {
            initialized = false;
            isDying = false;
            
            // Unsubscribe from events
            if (health != null)
            {
                health.reviveAction -= OnRevive;
                try
                {
                    var damageEvent = typeof(HealthHandler).GetEvent("TakeDamageAction");
                    if (damageEvent != null)
                    {
                        var handler = GetType().GetMethod("OnTakeDamage", 
                            BindingFlags.NonPublic | BindingFlags.Instance);
                        if (handler != null)
                        {
                            // A fresh delegate over the same target and method compares equal to
                            // the one added in Start, so removal matches it.
                            damageEvent.RemoveEventHandler(health, 
                                System.Delegate.CreateDelegate(damageEvent.EventHandlerType, this, handler));
                        }
                    }
                }
                catch
                {
                    // Ignore unsubscribe errors
                }
            }
        }
    }
}
