/*
 * Builds the parts of the time-stop effect on demand: a one-shot sound decoded from a WAV embedded
 * in the assembly, a ring of sprites that collapses inward, a burst explosion and an expanding
 * shockwave. Each part is its own GameObject that removes itself when done. The sound runs through
 * PlayTimeStopSnd, then LoadEmbeddedWav, then CreateClipFromWav, and the decoded clip is cached in
 * a static field so the resource is parsed only once. The ring hands a lazily built white sprite
 * to TimeStop_ChargeInwardSR, which animates it. Sorting orders 9, 10 and 11 stack the ring, the
 * explosion and the shockwave in that order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using System.IO;
  using Random = UnityEngine.Random;

namespace TeldaRa
{
    public static class TimeStopVFX
    {
        // ---------- Colors ----------
        static readonly Color White = new Color(1f, 1f, 1f, 1f);
        /// <summary>
        /// Explosion gradient stops, with alpha falling from 0.95 to 0.70 to 0 so particles fade
        /// out by the end of their life; ExploStart also sets the start color.
        /// </summary>
        static readonly Color ExploStart = new Color(1f, 0.76f, 0.18f, 0.95f);
        static readonly Color ExploMid   = new Color(0.88f, 0.50f, 0.10f, 0.70f);
        static readonly Color ExploEnd   = new Color(0.40f, 0.22f, 0.06f, 0.00f);

        // ---------- Lazy 8x8 white sprite ----------
        static Sprite _whiteDot;
        /// <summary>
        /// Built on first read and then shared by every caller; an 8x8 texture at 100 pixels per
        /// unit gives a sprite 0.08 world units wide, centered on its pivot.
        /// </summary>
        static Sprite WhiteDot
        {
            get
            {
                if (_whiteDot == null)
                {
                    var tex = new Texture2D(8, 8, TextureFormat.ARGB32, false);
                    var cols = new Color[64];
                    for (int i = 0; i < cols.Length; i++) cols[i] = White;
                    tex.SetPixels(cols);
                    tex.Apply();
                    _whiteDot = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                                              new Vector2(0.5f, 0.5f), 100f);
                }
                return _whiteDot;
            }
        }

        // ---------- TimeStop_CustomBoomSnd ----------
        static AudioClip _customBoomClip;

        // ================================================================
        // PlayTimeStopSnd — loads embedded WAV and plays it
        // ================================================================
        public static void PlayTimeStopSnd(Vector3 pos)
        {
            // A failed load leaves the cache null, so each later call tries the resource again and
            // logs again.
            if (_customBoomClip == null)
            {
                string resName = "Pelsalia_Boomboom_cards.Sound.TimestopSnd.wav";
                _customBoomClip = LoadEmbeddedWav(resName);
                if (_customBoomClip == null)
                {
                    Debug.LogWarning("[TimeStop] Could not load embedded WAV: " + resName);
                    return;
                }
            }
            var go = new GameObject("TimeStop_CustomBoom");
            go.transform.position = pos;
            var src = go.AddComponent<AudioSource>();
            src.playOnAwake   = false;
            // A spatial blend of zero plays the clip as 2D, so pos only places the temporary
            // object and does not change what is heard.
            src.spatialBlend  = 0f;
            src.volume        = 0.9f;
            src.clip          = _customBoomClip;
            src.Play();
            // Destroys the holder a tenth of a second after the clip's length; the cached clip
            // itself is kept for later calls.
            UnityEngine.Object.Destroy(go, _customBoomClip.length + 0.1f);
        }

        // ---------- WAV embedded resource loader ----------
        static AudioClip LoadEmbeddedWav(string resourceName)
        {
            try
            {
                using (var stream = Assembly.GetExecutingAssembly()
                                            .GetManifestResourceStream(resourceName))
                {
                    // A missing resource gives null without logging here; the caller logs the
                    // warning.
                    if (stream == null) return null;
                    using (var ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        return CreateClipFromWav(ms.ToArray(), "TimeStopSnd");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read or decode exception becomes null, so the caller treats it like a
                // missing resource.
                Debug.LogError("[TimeStop] WAV load error: " + ex);
                return null;
            }
        }

        /// <summary>
        /// Decodes a little-endian RIFF/WAVE byte array into an uncompressed AudioClip. Returns
        /// null when the RIFF or WAVE tag is missing or no non-empty data chunk is found.
        /// </summary>
        static AudioClip CreateClipFromWav(byte[] bytes, string name)
        {
            // Read WAV header
            int pos = 0;
            // These local readers share pos as a cursor, so each call consumes the next bytes in
            // order.
            string ReadStr(int count) {
                string s = System.Text.Encoding.ASCII.GetString(bytes, pos, count);
                pos += count;
                return s;
            }
            int ReadInt() { int v = bytes[pos] | (bytes[pos+1]<<8) | (bytes[pos+2]<<16) | (bytes[pos+3]<<24); pos+=4; return v; }
            short ReadShort() { short v = (short)(bytes[pos] | (bytes[pos+1]<<8)); pos+=2; return v; }

            if (ReadStr(4) != "RIFF") return null;
            ReadInt();
            if (ReadStr(4) != "WAVE") return null;

            // These defaults apply when no fmt chunk comes before the data chunk.
            short channels=1, bitsPerSample=16;
            int sampleRate=44100, dataOffset=-1, dataSize=0;

            while (pos < bytes.Length)
            {
                string chunk = ReadStr(4);
                int csz = ReadInt();
                if (chunk == "fmt ")
                {
                    // Reads the 16-byte fmt body: format tag, channels, sample rate, byte rate and
                    // block align (both discarded), then bits per sample. Any bytes beyond 16 are
                    // skipped by rem.
                    short fmt = ReadShort(); channels = ReadShort();
                    sampleRate = ReadInt(); ReadInt(); ReadShort();
                    bitsPerSample = ReadShort();
                    int rem = csz - 16; if (rem > 0) pos += rem;
                    // A non-PCM tag only warns; the samples are still read as PCM below.
                    if (fmt != 1) Debug.LogWarning("[TimeStop] WAV format not PCM: " + fmt);
                }
                else if (chunk == "data") { dataOffset = pos; dataSize = csz; pos += csz; }
                else pos += csz;
                // Stops at the first data chunk, so any chunks after it are never read.
                if (dataOffset >= 0) break;
            }

            if (dataOffset < 0 || dataSize <= 0) return null;

            int totalSamples;
            float[] floats;
            if (bitsPerSample == 16)
            {
                totalSamples = dataSize / 2;
                floats = new float[totalSamples];
                int i = 0;
                for (int b = dataOffset; b < dataOffset + dataSize; b += 2)
                {
                    short s = (short)(bytes[b] | (bytes[b+1]<<8));
                    // Converts signed 16-bit samples to floats: the bytes 00 80 give -32768, which
                    // maps to -1.0, and FF 7F gives 32767/32768.
                    floats[i++] = s / 32768f;
                }
            }
            else
            {
                // Any depth other than 16 is read as unsigned 8-bit, one byte per sample, with 128
                // as silence: byte 0 gives -1.0 and byte 255 gives 0.9921875.
                totalSamples = dataSize;
                floats = new float[totalSamples];
                for (int i = 0; i < totalSamples; i++)
                    floats[i] = (bytes[dataOffset+i] - 128) / 128f;
            }

            // The clip length counts frames per channel, so a 16-bit stereo data chunk of 8 bytes
            // gives 4 samples and 2 frames.
            int lenSamples = totalSamples / channels;
            var clip = AudioClip.Create(name, lenSamples, channels, sampleRate, false);
            clip.SetData(floats, 0);
            return clip;
        }

        // ---------- ChargeInward VFX ----------
        public static GameObject AttachChargeInwardSprites(Transform parent, float duration)
        {
            // With a null parent, nothing is created and null is returned.
            if (parent == null) return null;
            var host = new GameObject("TimeStop_ChargeInward_Sprites");
            // Parenting without keeping the world position, plus a zero local position, centers
            // the ring on the parent so it follows the parent as it moves.
            host.transform.SetParent(parent, false);
            host.transform.localPosition = Vector3.zero;
            var comp = host.AddComponent<TimeStop_ChargeInwardSR>();
            comp.radius       = 4f;
            comp.count        = 220;
            comp.duration     = duration;
            comp.size         = 0.22f;
            comp.sprite       = WhiteDot;
            comp.sortingOrder = 9;
            // Must run after the fields are set, because StartEffect reads them once to build the
            // bits.
            comp.StartEffect();
            return host;
        }

        // ---------- Big gritty explosion ----------
        public static void SpawnBigExplosionGrittyPS(Vector3 worldPos)
        {
            var go = new GameObject("TimeStop_BigExplosion_Gritty");
            go.transform.position = worldPos;
            var ps = go.AddComponent<ParticleSystem>();
            var renderer = go.GetComponent<ParticleSystemRenderer>();

            var main = ps.main;
            // The system does not loop and its stop action is Destroy, so the GameObject removes
            // itself once the burst has died out.
            main.loop = false; main.duration = 0.75f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.42f, 0.70f);
            main.startSpeed    = new ParticleSystem.MinMaxCurve(11.5f, 22f);
            main.startSize     = new ParticleSystem.MinMaxCurve(0.14f, 0.22f);
            main.startColor    = ExploStart;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles  = 900;
            main.stopAction    = ParticleSystemStopAction.Destroy;

            var noise = ps.noise;
            noise.enabled = true;
            noise.strength = new ParticleSystem.MinMaxCurve(0.75f);
            noise.frequency = 0.45f;
            noise.scrollSpeed = new ParticleSystem.MinMaxCurve(0.25f);

            var emission = ps.emission;
            emission.enabled = true; emission.rateOverTime = 0f;
            // A single burst at time 0 emits 320 to 420 particles. Rate over time is zero, so
            // nothing else is emitted and the 900 limit is not reached.
            emission.SetBursts(new ParticleSystem.Burst[] {
                new ParticleSystem.Burst(0f, (short)320, (short)420, 1, 0.01f)
            });

            var shape = ps.shape;
            shape.enabled = true; shape.shapeType = ParticleSystemShapeType.Sphere; shape.radius = 0.25f;

            var size = ps.sizeOverLifetime;
            size.enabled = true;
            var sizeCurve = new AnimationCurve(
                new Keyframe(0f, 1.0f), new Keyframe(0.28f, 1.12f), new Keyframe(1f, 0f));
            size.size = new ParticleSystem.MinMaxCurve(1f, sizeCurve);

            var color = ps.colorOverLifetime;
            color.enabled = true;
            var g = new Gradient();
            g.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(ExploStart, 0.0f),
                    new GradientColorKey(ExploMid,   0.45f),
                    new GradientColorKey(ExploEnd,   1.0f)
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(ExploStart.a, 0.0f),
                    new GradientAlphaKey(ExploMid.a,   0.35f),
                    new GradientAlphaKey(ExploEnd.a,   1.0f)
                }
            );
            color.color = g;

            var rot = ps.rotationOverLifetime;
            rot.enabled = true;
            // Each particle gets a random spin rate between -40 and 40 around the view axis.
            rot.z = new ParticleSystem.MinMaxCurve(-40f, 40f);

            if (renderer != null) { renderer.renderMode = ParticleSystemRenderMode.Billboard; renderer.sortingOrder = 10; }
            ps.Play();
        }

        // ---------- Shockwave PS ----------
        public static void SpawnShockwavePS(Vector3 worldPos)
        {
            var go = new GameObject("TimeStop_ShockwavePS");
            go.transform.position = worldPos;
            var ps = go.AddComponent<ParticleSystem>();
            var renderer = go.GetComponent<ParticleSystemRenderer>();

            var main = ps.main;
            main.loop = false; main.duration = 0.55f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f);
            // Zero start speed leaves all motion to the radial velocity set below.
            main.startSpeed    = new ParticleSystem.MinMaxCurve(0f);
            main.startSize     = new ParticleSystem.MinMaxCurve(0.12f);
            main.startColor    = new Color(0.85f, 0.72f, 0.5f, 0.9f);
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles  = 320;
            main.stopAction    = ParticleSystemStopAction.Destroy;

            var emission = ps.emission;
            emission.enabled = true; emission.rateOverTime = 0f;
            emission.SetBursts(new ParticleSystem.Burst[] {
                new ParticleSystem.Burst(0f, (short)200, (short)260, 1, 0.01f)
            });

            var shape = ps.shape;
            shape.enabled = true; shape.shapeType = ParticleSystemShapeType.Circle; shape.radius = 0.14f;

            var vel = ps.velocityOverLifetime;
            vel.enabled = true; vel.space = ParticleSystemSimulationSpace.World;
            // Pushes particles outward from the center; at 7.2 over a 0.5 lifetime they travel
            // about 3.6 units, spreading the 0.14-radius circle into a ring.
            vel.radial = new ParticleSystem.MinMaxCurve(7.2f);

            var color = ps.colorOverLifetime;
            color.enabled = true;
            var g = new Gradient();
            g.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(new Color(0.85f, 0.72f, 0.5f, 1f), 0.0f),
                    new GradientColorKey(new Color(0.55f, 0.42f, 0.25f, 1f), 1.0f)
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(0.85f, 0.0f),
                    new GradientAlphaKey(0.0f,  1.0f)
                }
            );
            color.color = g;

            if (renderer != null) { renderer.renderMode = ParticleSystemRenderMode.Billboard; renderer.sortingOrder = 11; }
            ps.Play();
        }
    }
}
