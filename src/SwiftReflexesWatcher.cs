/*
 * Fires the player's block by reflection when a jump is detected shortly after takeoff. Each
 * frame, Update reads a grounded flag through ResolveGrounded, which looks for bool fields or
 * properties by name, first on CharacterData and then on the cached ground-source components.
 * Leaving the ground opens a 0.18 s window. Inside that window, an upward velocity, a sharp rise
 * in velocity since the previous frame, or a jump key press counts as a trigger. TryTriggerBlock
 * then calls the first cached Block method that runs without throwing, and a 0.3 s cooldown
 * follows. Initialize must run first, because Update does nothing while the player or block is
 * unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace TeldaRa
{
    public class SwiftReflexesWatcher : MonoBehaviour
    {
        private Player player;
        private Block block;
        private CharacterData data;
        private Rigidbody2D rb;

        /// <summary>
        /// These hold the previous frame's grounded state and vertical velocity. Update compares
        /// against them to find the takeoff edge and the velocity jump, then overwrites them at its
        /// end.
        /// </summary>
        private bool lastGrounded = false;
        private float lastVy = 0f;
        /// <summary>
        /// Both timers count down by frame time and may go negative. Only a positive window and a
        /// non-positive cooldown have any effect.
        /// </summary>
        private float cooldown = 0f;
        private float jumpWindowLeft = 0f;

        private const float JumpWindowSeconds = 0.18f;
        private const float MinUpwardVy = 2.2f;
        private const float MinUpwardDeltaVy = 2.0f;
        private const float TriggerCooldown = 0.3f;

        /// <summary>
        /// Holds one component per type, searched in list order by ResolveGrounded.
        /// </summary>
        private List<Component> groundSources = new List<Component>();
        /// <summary>
        /// Holds candidate Block methods in priority order, filled once per Initialize by
        /// CacheBlockMethods.
        /// </summary>
        private List<MethodInfo> blockMethods = new List<MethodInfo>();

        public void Initialize(Player p)
        {
            player = p;
            data = p ? p.data : null;
            block = p ? p.GetComponent<Block>() : null;
            // Falls back to the root object's body. With neither body present, vertical velocity
            // reads as 0 in every check.
            rb = p ? (p.GetComponent<Rigidbody2D>() ?? p.transform.root.GetComponent<Rigidbody2D>()) : null;

            // Build ground-source list: player components + common components on root (won't break if some are missing)
            groundSources.Clear();
            if (p != null)
            {
                groundSources.AddRange(p.GetComponents<Component>());
                groundSources.AddRange(p.transform.root.GetComponents<Component>());
            }
            // Keeps the first component of each type, so a type present on both the player and the
            // root is read from the player. If the player is the root, each component appears
            // twice before this line and once after it.
            groundSources = groundSources.Where(c => c != null).GroupBy(c => c.GetType()).Select(g => g.First()).ToList();

            lastVy = rb ? rb.velocity.y : 0f;
            // Seeds the previous-frame state from the current state, so the first Update compares
            // against real values rather than defaults.
            lastGrounded = ResolveGrounded();
            cooldown = 0f;
            jumpWindowLeft = 0f;

            CacheBlockMethods();
        }

        private void Update()
        {
            if (player == null || block == null) return;

            float dt = Time.deltaTime;
            cooldown -= dt;
            jumpWindowLeft -= dt;

            // With no readable grounded flag this stays false every frame, so the takeoff edge
            // below never occurs and the window never opens.
            bool grounded = ResolveGrounded();
            float vy = rb ? rb.velocity.y : 0f;

            // open jump window when leaving.ground
            if (lastGrounded && !grounded)
            {
                // At 60 fps the 0.18 s window spans about 11 frames.
                jumpWindowLeft = JumpWindowSeconds;
            }

            bool triggered = false;

            // The three checks run in order and stop at the first hit. For example, lastVy -0.5
            // and vy 1.8 fail the 2.2 threshold but give a rise of 2.3, which passes the 2.0 delta
            // test.
            if (jumpWindowLeft > 0f)
            {
                // Method A: upward velocity threshold (robust for pull mods)
                if (vy >= MinUpwardVy)
                    triggered = true;

                // Method B: big upward delta since last frame (works with instant impulses)
                if (!triggered && (vy - lastVy) >= MinUpwardDeltaVy)
                    triggered = true;

                // Method C: Unity Input fallback (keyboard and first joystick button)
                if (!triggered)
                {
                    // GetKeyDown is true only on the frame the key goes down, so holding a key
                    // does not keep triggering.
                    bool flyPressed = Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.JoystickButton0);
                    if (flyPressed) triggered = true;
                }
            }

            // A trigger during cooldown is dropped but the window stays open, so a later frame in
            // the same window can still fire once the cooldown has run out.
            if (triggered && cooldown <= 0f)
            {
                TryTriggerBlock();
                cooldown = TriggerCooldown;
                // Closing the window limits each takeoff to one block call.
                jumpWindowLeft = 0f;
            }

            // Stored after all checks so the next frame compares against this one.
            lastGrounded = grounded;
            lastVy = vy;
        }

        private bool ResolveGrounded()
        {
            // 1) Prefer CharacterData.isGrounded if present (common in Rounds character controllers)
            if (data != null)
            {
                // If CharacterData has a readable bool under either name, its value decides and
                // the component list is never consulted.
                if (TryReadBool(data, out bool dg, "isGrounded", "grounded")) return dg;
            }

            // 2) Try common booleans on other character components
            foreach (var c in groundSources)
            {
                if (c == null) continue;
                // The first component with any matching bool decides, so list order matters.
                if (TryReadBool(c, out bool b, "isGrounded", "onGround", "grounded", "isOnGround", "IsGrounded"))
                    return b;
            }

            // 3) Fallback: assume not grounded (we then rely on vy rules)
            return false;
        }

        /// <summary>
        /// Returns true with the value of the first name that matches a non-static bool field or
        /// readable bool property on the object's runtime type. For each name the field is checked
        /// before the property. Names are case-sensitive, non-bool members are skipped, and obj
        /// must not be null.
        /// </summary>
        private static bool TryReadBool(object obj, out bool value, params string[] names)
        {
            var t = obj.GetType();
            var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;

            foreach (var n in names)
            {
                var f = t.GetField(n, flags);
                if (f != null && f.FieldType == typeof(bool))
                {
                    value = (bool)f.GetValue(obj);
                    return true;
                }

                var p = t.GetProperty(n, flags);
                if (p != null && p.PropertyType == typeof(bool) && p.CanRead)
                {
                    value = (bool)p.GetValue(obj, null);
                    return true;
                }
            }

            value = false;
            return false;
        }

        private void CacheBlockMethods()
        {
            blockMethods.Clear();

            var blockType = typeof(Block);
            var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;

            // Try known naming patterns (varies by card implementation)
            string[] try_first = { "TryBlock", "DoBlock", "CallDoBlock", "Block", "UseBlock", "DoBlockAction", "CallBlock", "PerformBlock" };

            foreach (var n in try_first)
            {
                // Matches every overload whose name equals the candidate ignoring case, so one
                // candidate can add several methods. Their order within a candidate follows
                // reflection order.
                var ms = blockType.GetMethods(flags).Where(m => m.Name == n || m.Name.ToLower() == n.ToLower());
                blockMethods.AddRange(ms);
            }

            // If nothing matched, grab any method containing "block" in its name
            if (blockMethods.Count == 0)
            {
                // The fallback takes every method whose name contains block in any letter case.
                blockMethods.AddRange(blockType.GetMethods(flags).Where(m => m.Name.ToLower().Contains("block")));
            }
        }

        private void TryTriggerBlock()
        {
            // Try methods in priority order, build parameters using safe defaults
            foreach (var method in blockMethods)
            {
                try
                {
                    var ps = method.GetParameters();
                    object[] args = new object[ps.Length];

                    // Every parameter gets a default: false, zero, a zero vector, a
                    // default-constructed struct, or null for reference types.
                    for (int i = 0; i < ps.Length; i++)
                    {
                        var pt = ps[i].ParameterType;

                        if (pt == typeof(bool)) args[i] = false;
                        else if (pt == typeof(int)) args[i] = 0;
                        else if (pt == typeof(float)) args[i] = 0f;
                        else if (pt == typeof(Vector2)) args[i] = Vector2.zero;
                        else if (pt == typeof(Vector3)) args[i] = Vector3.zero;
                        else args[i] = pt.IsValueType ? Activator.CreateInstance(pt) : null;
                    }

                    // The first call that returns ends the search. If it throws, including an
                    // exception raised inside the invoked method, the catch moves on to the next
                    // candidate. With an empty list nothing happens.
                    method.Invoke(block, args);
                    return;
                }
                catch
                {
                    // continue to next candidate method
                }
            }
        }
    }
}
