/*
 * Hooks the game's damage and death code through Harmony so hits from a card holder turn the
 * victim's view upside down. EnsurePatched installs everything once: it applies the
 * attribute-based TakeDamage postfix, then scans HealthHandler for death-like methods and adds a
 * reset postfix to each. The TakeDamage postfix resets a victim's flip on lethal damage. When the
 * damaging player carries TwisterOwner copies, it also starts or refreshes the flip for three
 * seconds per copy through CamTwistOnTarget_TimerFlip.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace TeldaRa
{
    [HarmonyPatch]
    internal static class WorldTwisterPatches
    {
        /// <summary>
        /// Set only after both steps succeed, so if PatchAll throws it stays false and the next
        /// card pick tries again.
        /// </summary>
        private static bool _patched;
        private static Harmony _harmony;

        public static void EnsurePatched()
        {
            if (_patched) return;
            try
            {
                _harmony = new Harmony("pelsalia.worldtwister.timerflip");
                // _harmony must be assigned before TryPatchDeathMethods runs, because that method
                // patches through it.
                _harmony.PatchAll(Assembly.GetExecutingAssembly());
                TryPatchDeathMethods();
                _patched = true;
                Debug.Log("[WorldTwister] Patching complete (timer-flip).");
            }
            catch (Exception e)
            {
                Debug.LogError("[WorldTwister] PatchAll failed: " + e);
            }
        }

        // Postfix on HealthHandler.TakeDamage to detect hits/lethals
        [HarmonyPostfix]
        [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.TakeDamage),
            new Type[] { typeof(Vector2), typeof(Vector2), typeof(UnityEngine.Color), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool) })]
        private static void Post_TakeDamage(
            HealthHandler __instance,
            Vector2 damage,
            Vector2 position,
            UnityEngine.Color dmgColor,
            GameObject damagingWeapon,
            Player damagingPlayer,
            bool lethal,
            bool ignoreBlock)
        {
            // Everything is wrapped, so an error inside the postfix is logged and never escapes
            // into the game's damage call.
            try
            {
                if (__instance == null) return;

                // The target is the one whose HealthHandler took damage
                var target = __instance.GetComponent<Player>();
                if (target == null) return;

                // Handle lethal / death cleanup for the target
                if (lethal)
                {
                    // Runs before the attacker checks, so lethal damage from any source, hazards
                    // included, resets the flip.
                    var flip = target.GetComponent<CamTwistOnTarget_TimerFlip>();
                    if (flip != null)
                        flip.ResetRotation(restoreOriginal: true); // force reset on death
                }

                // Damage must come from a player (ignore environment/hazards)
                if (damagingPlayer == null) return;

                // Attacker must have the card
                var twisterAttacker = damagingPlayer.GetComponent<TwisterOwner>();
                if (twisterAttacker == null || twisterAttacker.stack <= 0) return;

                // E.g. an attacker with two copies gives 6 s; every later hit calls ActivateFor
                // again with the current count.
                float duration = 3.0f * twisterAttacker.stack;

                // "target" is the victim of this damage — that's who flips.
                CamTwistOnTarget_TimerFlip.For(target)?.ActivateFor(duration);
            }
            catch (Exception e)
            {
                Debug.LogError("[WorldTwister] Post_TakeDamage error: " + e);
            }
        }

        // Also reset the flip when a death method on HealthHandler runs
        private static void TryPatchDeathMethods()
        {
            try
            {
                // Names are matched without regard to case: exactly RPCA_Die or Die, or containing
                // DoDeath or Kill anywhere, among public and non-public instance methods.
                var methods = typeof(HealthHandler)
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m =>
                        m.Name.Equals("RPCA_Die", StringComparison.OrdinalIgnoreCase) ||
                        m.Name.Equals("Die", StringComparison.OrdinalIgnoreCase) ||
                        m.Name.IndexOf("DoDeath", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        m.Name.IndexOf("Kill", StringComparison.OrdinalIgnoreCase) >= 0
                    )
                    .Distinct()
                    .ToList();

                foreach (var m in methods)
                {
                    // Each method is patched on its own, so one failure is logged and the rest
                    // still get the postfix.
                    try
                    {
                        _harmony.Patch(m, postfix: new HarmonyMethod(typeof(WorldTwisterPatches), nameof(Death_Postfix_Generic)));
                        Debug.Log("[WorldTwister] Patched death method: " + m.DeclaringType?.Name + "." + m.Name);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning("[WorldTwister] Failed to patch death method " + m.Name + ": " + ex.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[WorldTwister] TryPatchDeathMethods failed: " + e.Message);
            }
        }

        /// <summary>
        /// Takes only __instance, so one postfix fits every matched method whatever its parameters;
        /// exceptions are swallowed so the death path is not interrupted.
        /// </summary>
        private static void Death_Postfix_Generic(HealthHandler __instance)
        {
            try
            {
                var player = __instance ? __instance.GetComponent<Player>() : null;
                var flip = player ? player.GetComponent<CamTwistOnTarget_TimerFlip>() : null;
                if (flip != null) flip.ResetRotation(restoreOriginal: true);
            }
            catch { }
        }
    }
}
