/*
 * Adds a stackable extra cooldown and a longer block visual to a player's Block. AddStack and
 * RemoveStack change a stack count, and every frame the cooldown addition is recomputed as stacks
 * seconds divided by the block's cdMultiplier. appliedCdAdd tracks exactly what was added, so only
 * the difference is applied or removed. On each block, OnAnyBlock sets a deadline and restarts a
 * coroutine that stops emission and keeps the existing ring particles alive until then, after
 * which the saved particle settings are restored. Removing the last stack, or destroying the
 * component, takes back the cooldown, unsubscribes and restores the visuals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using InControl;

namespace TeldaRa
{
    [DisallowMultipleComponent]
    public class FortifiedBlockRuntime : MonoBehaviour
    {
        private Block block;
        private CharacterData data;
        private HealthHandler health;
        
        private int stacks = 0;
        /// <summary>
        /// The amount this component has put into block.cdAdd. Changes are applied as deltas
        /// against it, so other contributions to cdAdd stay untouched.
        /// </summary>
        private float appliedCdAdd = 0f;
        private bool subscribed = false;
        
        /// <summary>
        /// A deadline in unscaled time, so the extension is not affected by time scaling.
        /// </summary>
        private float extendUntilTime = 0f;
        private const float ExtraDurationPerStack = 1f;
        private const float ExtraCooldownPerStack = 1f;
        
        private bool visualExtending = false;
        private bool savedEmissionEnabled;
        private bool savedLoop;
        private float savedStartLifetime;
        /// <summary>
        /// The particle settings are captured only once, before the first extension changes them,
        /// so a restore never brings back already-altered values.
        /// </summary>
        private bool haveSavedVfx = false;
        private ParticleSystem.Particle[] particleBuf;
        private Coroutine vfxRoutine;

        public void AddStack(Block b, CharacterData d, HealthHandler h)
        {
            if (b) block = b;
            if (d) data = d;
            if (h) health = h;

            if (!block) return;

            stacks = Mathf.Max(0, stacks + 1);

            // Removing the handler before adding it keeps a single handler however many times
            // AddStack runs.
            if (health != null) { health.reviveAction -= OnRevive; health.reviveAction += OnRevive; }

            EnsureSubscribed();
            ReapplyCooldownAbsoluteSeconds(); 
        }

        public void RemoveStack()
        {
            if (stacks <= 0) return;

            stacks = Mathf.Max(0, stacks - 1);

            if (stacks == 0)
            {
                RemoveOurCdAdd();
                if (health != null) health.reviveAction -= OnRevive;
                Cleanup();
                // Destroy leads to OnDestroy, which runs Cleanup a second time; by then the
                // cooldown, the subscription and the coroutine have already been undone.
                Destroy(this);
                return;
            }

            ReapplyCooldownAbsoluteSeconds();
        }

        private void OnEnable()
        {
            if (block == null) block = GetComponent<Block>();
            if (data == null) data = GetComponent<CharacterData>();
            if (health == null && data != null) health = data.healthHandler;

            if (stacks > 0 && block != null)
            {
                EnsureSubscribed();
                ReapplyCooldownAbsoluteSeconds();
                if (health != null) { health.reviveAction -= OnRevive; health.reviveAction += OnRevive; }
            }
        }

        private void OnDestroy()
        {
            if (health != null) health.reviveAction -= OnRevive;
            Cleanup();
        }

        private void OnRevive()
        {
            ReapplyCooldownAbsoluteSeconds();
            EnsureSubscribed();
        }

        private void EnsureSubscribed()
        {
            if (subscribed || block == null) return;
            block.BlockAction -= OnAnyBlock;
            block.BlockAction += OnAnyBlock;
            subscribed = true;
        }

        private void OnAnyBlock(BlockTrigger.BlockTriggerType _)
        {
            float baseDur = 0.30f;
            float extra = stacks * ExtraDurationPerStack;
            // With 2 stacks the ring lasts 0.30 + 2 × 1 = 2.30 seconds after the block.
            extendUntilTime = Time.unscaledTime + baseDur + Mathf.Max(0f, extra);

            // A repeated block restarts the coroutine with the new deadline, so two routines never
            // fight over the same particle system.
            if (vfxRoutine != null) StopCoroutine(vfxRoutine);
            vfxRoutine = StartCoroutine(CoExtendVfx());
        }

        private IEnumerator CoExtendVfx()
        {
            var ps = block ? block.particle : null;
            if (!ps) yield break;

            var main     = ps.main;
            var emission = ps.emission;

            if (!haveSavedVfx)
            {
                savedEmissionEnabled = emission.enabled;
                savedLoop            = main.loop;
                if (main.startLifetime.mode == ParticleSystemCurveMode.Constant)
                    savedStartLifetime = main.startLifetime.constant;
                else
                    savedStartLifetime = 0.35f;
                haveSavedVfx = true;
            }

            // Waits one frame and then the end of the frame so the block's own burst can spawn,
            // then up to 4 more frames if no particles exist yet.
            yield return null;
            yield return new WaitForEndOfFrame();

            int waitCount = 4;
            while (ps && ps.particleCount == 0 && waitCount-- > 0)
                yield return null;

            if (ps)
            {
                // With emission off, only the particles already alive remain. The start lifetime
                // is raised to at least 0.45 while this runs.
                emission.enabled = false;
                if (main.startLifetime.mode == ParticleSystemCurveMode.Constant)
                    main.startLifetime = Mathf.Max(savedStartLifetime, 0.45f);
            }

            visualExtending = true;

            while (ps && Time.unscaledTime < extendUntilTime)
            {
                KeepRingAliveWithoutEmitting();
                block.sinceBlock = 0f;
                yield return null;
            }

            StopExtendRingNoRefresh();
            vfxRoutine = null;
        }

        private void Update()
        {
            if (block == null) return;
            ReapplyCooldownAbsoluteSeconds();

            if (visualExtending && Time.unscaledTime >= extendUntilTime)
                StopExtendRingNoRefresh();
        }

        private void ReapplyCooldownAbsoluteSeconds()
        {
            if (block == null) return;

            // The clamp avoids dividing by zero. With 2 stacks and a multiplier of 0.5, wanted is
            // 4. If the multiplier later becomes 1, wanted drops to 2 and a delta of −2 is
            // applied.
            float mul = Mathf.Max(1e-4f, block.cdMultiplier);
            float wanted = (stacks * ExtraCooldownPerStack) / mul;
            float delta = wanted - appliedCdAdd;

            // The threshold skips tiny float differences, so cdAdd is not rewritten every frame.
            if (Mathf.Abs(delta) > 1e-4f)
            {
                block.cdAdd += delta;
                appliedCdAdd += delta;
            }
        }

        private void RemoveOurCdAdd()
        {
            if (block == null) { appliedCdAdd = 0f; return; }

            if (Mathf.Abs(appliedCdAdd) > 1e-4f)
            {
                block.cdAdd -= appliedCdAdd;
                appliedCdAdd = 0f;
            }
        }

        private void KeepRingAliveWithoutEmitting()
        {
            var ps = block ? block.particle : null;
            if (!ps) return;

            // Each particle needs to live at least until the deadline, with a 0.05 second minimum.
            float desired = Mathf.Max(0.05f, extendUntilTime - Time.unscaledTime);

            // The buffer holds at least 128 particles and the system's maxParticles, and it is
            // reused across frames to avoid allocating.
            int cap = Mathf.Max(128, ps.main.maxParticles);
            if (particleBuf == null || particleBuf.Length < cap)
                particleBuf = new ParticleSystem.Particle[cap];

            int n = ps.GetParticles(particleBuf);
            if (n <= 0) return;

            bool dirty = false;
            for (int i = 0; i < n; i++)
            {
                // Lifetimes are only raised, never shortened, and SetParticles is called only if
                // something changed.
                if (particleBuf[i].remainingLifetime < desired)
                {
                    particleBuf[i].remainingLifetime = desired;
                    dirty = true;
                }
            }

            if (dirty)
                ps.SetParticles(particleBuf, n);
        }

        private void StopExtendRingNoRefresh()
        {
            var ps = block ? block.particle : null;
            if (!ps)
            {
                visualExtending = false;
                return;
            }

            var main     = ps.main;
            var emission = ps.emission;

            emission.enabled = savedEmissionEnabled;

            if (main.startLifetime.mode == ParticleSystemCurveMode.Constant)
                main.startLifetime = savedStartLifetime;

            main.loop = savedLoop;

            visualExtending = false;
        }

        private void Cleanup()
        {
            RemoveOurCdAdd();

            if (subscribed && block != null)
            {
                block.BlockAction -= OnAnyBlock;
                subscribed = false;
            }

            if (vfxRoutine != null) { StopCoroutine(vfxRoutine); vfxRoutine = null; }
            if (visualExtending) StopExtendRingNoRefresh();

            // Clearing this flag makes the next extension capture fresh settings.
            haveSavedVfx = false;
        }
    }
}
