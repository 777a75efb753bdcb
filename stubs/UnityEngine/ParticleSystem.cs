// Stand-in for Unity's ParticleSystem: the modules keep their settings; Play starts the clock,
// bursts and rateOverTime emit particles (up to maxParticles) that age and die, and a finished
// non-looping system whose stopAction is Destroy destroys its object. Adding one adds its
// ParticleSystemRenderer, as Unity does.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4, Circle = 10 }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh, None }
    public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
        public ParticleSystemRenderSpace alignment;
    }

    public class ParticleSystem : Component
    {
        private readonly List<Particle> particles = new List<Particle>();
        private readonly HashSet<int> burstsDone = new HashSet<int>();
        private float time, emitCarry;
        private bool playing;

        // Settings, kept as the modules set them.
        internal bool loop = true, emissionEnabled = true;
        internal float duration = 5f;
        internal int maxParticles = 1000;
        internal MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier = 0f, rateOverTime = 10f;
        internal MinMaxGradient startColor = Color.white;
        internal ParticleSystemSimulationSpace simulationSpace;
        internal ParticleSystemStopAction stopAction;
        internal Burst[] bursts = new Burst[0];
        internal readonly Dictionary<string, object> moduleSettings = new Dictionary<string, object>();

        internal override void OnAttached()
        {
            if (GetComponent<ParticleSystemRenderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>();
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public Module shape { get { return new Module(this, "shape"); } }
        public Module noise { get { return new Module(this, "noise"); } }
        public Module sizeOverLifetime { get { return new Module(this, "size"); } }
        public Module colorOverLifetime { get { return new Module(this, "color"); } }
        public Module rotationOverLifetime { get { return new Module(this, "rotation"); } }
        public Module velocityOverLifetime { get { return new Module(this, "velocity"); } }

        public int particleCount { get { return particles.Count; } }
        public bool isPlaying { get { return playing; } }

        public void Play() { playing = true; time = 0f; emitCarry = 0f; burstsDone.Clear(); }
        public void Stop() { playing = false; }

        public int GetParticles(Particle[] into)
        {
            int n = Mathf.Min(into.Length, particles.Count);
            for (int i = 0; i < n; i++) into[i] = particles[i];
            return n;
        }

        public void SetParticles(Particle[] from, int size)
        {
            particles.Clear();
            for (int i = 0; i < size; i++) particles.Add(from[i]);
        }

        internal void Simulate(float dt)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                var p = particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) { particles.RemoveAt(i); continue; }
                // Only velocity moves a particle here; gravityModifier, startSize and the
                // over-lifetime modules are never applied, unlike Unity, where gravity pulls
                // particles and those modules change them each frame.
                p.position += p.velocity * dt;
                particles[i] = p;
            }
            if (playing)
            {
                if (emissionEnabled)
                {
                    for (int b = 0; b < bursts.Length; b++)
                        if (!burstsDone.Contains(b) && time >= bursts[b].time)
                        {
                            burstsDone.Add(b);
                            // Each burst fires once per loop and cycleCount and repeatInterval are
                            // ignored, unlike Unity, which repeats a burst cycleCount times at
                            // repeatInterval.
                            Emit(Random.Range(bursts[b].minCount, bursts[b].maxCount + 1));
                        }
                    emitCarry += rateOverTime.Sample() * dt;
                    int n = (int)emitCarry;
                    emitCarry -= n;
                    Emit(n);
                }
                time += dt;
                if (time >= duration)
                {
                    if (loop) { time -= duration; burstsDone.Clear(); }
                    else playing = false;
                }
            }
            // Only the Destroy stop action does anything in this stub; Disable and Callback are
            // ignored, while Unity deactivates the GameObject or sends OnParticleSystemStopped.
            if (!playing && particles.Count == 0 && stopAction == ParticleSystemStopAction.Destroy && !loop)
                Destroy(gameObject);
        }

        private void Emit(int count)
        {
            for (int i = 0; i < count && particles.Count < maxParticles; i++)
            {
                // Directions come from a circle in the XY plane whatever the shape module holds,
                // unlike Unity, which emits from the configured shape; startColor and startSize
                // are never given to the particle.
                float angle = Random.Range(0f, 2f * Mathf.PI);
                float life = startLifetime.Sample();
                particles.Add(new Particle
                {
                    position = transform.position,
                    velocity = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * startSpeed.Sample(),
                    startLifetime = life,
                    remainingLifetime = life
                });
            }
        }

        public struct Particle
        {
            public Vector3 position, velocity;
            public float startLifetime, remainingLifetime;
        }

        public struct Burst
        {
            public float time;
            public short minCount, maxCount;
            public int cycleCount;
            public float repeatInterval;
            public Burst(float time, short minCount, short maxCount, int cycleCount, float repeatInterval)
            {
                this.time = time; this.minCount = minCount; this.maxCount = maxCount; this.cycleCount = cycleCount; this.repeatInterval = repeatInterval;
            }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }

            public float constant { get { return constantMax; } }
            /// <summary>
            /// Curve mode returns the multiplier without evaluating the curve, and TwoCurves falls
            /// through to the two constants, unlike Unity, which samples the curves.
            /// </summary>
            internal float Sample() { return mode == ParticleSystemCurveMode.Curve ? curveMultiplier : Random.Range(constantMin, constantMax); }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;
            public Gradient gradient;
            public MinMaxGradient(Color color) : this() { colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }

        public struct MainModule
        {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }

            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
            public float duration { get { return ps.duration; } set { ps.duration = value; } }
            public int maxParticles { get { return ps.maxParticles; } set { ps.maxParticles = value; } }
            public MinMaxCurve startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return ps.startSpeed; } set { ps.startSpeed = value; } }
            public MinMaxCurve startSize { get { return ps.startSize; } set { ps.startSize = value; } }
            public MinMaxCurve gravityModifier { get { return ps.gravityModifier; } set { ps.gravityModifier = value; } }
            public MinMaxGradient startColor { get { return ps.startColor; } set { ps.startColor = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return ps.simulationSpace; } set { ps.simulationSpace = value; } }
            public ParticleSystemStopAction stopAction { get { return ps.stopAction; } set { ps.stopAction = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return ps.rateOverTime; } set { ps.rateOverTime = value; } }
            public void SetBursts(Burst[] bursts) { ps.bursts = bursts; }
        }

        /// <summary>A module the stand-in keeps but does not simulate: shape, noise and the over-lifetime modules.</summary>
        public struct Module
        {
            private readonly ParticleSystem ps;
            private readonly string prefix;
            internal Module(ParticleSystem ps, string prefix) { this.ps = ps; this.prefix = prefix; }

            private T Get<T>(string key) { object v; return ps.moduleSettings.TryGetValue(prefix + "." + key, out v) ? (T)v : default(T); }
            private void Set(string key, object value) { ps.moduleSettings[prefix + "." + key] = value; }

            public bool enabled { get { return Get<bool>("enabled"); } set { Set("enabled", value); } }
            public ParticleSystemShapeType shapeType { get { return Get<ParticleSystemShapeType>("shapeType"); } set { Set("shapeType", value); } }
            public float radius { get { return Get<float>("radius"); } set { Set("radius", value); } }
            public float angle { get { return Get<float>("angle"); } set { Set("angle", value); } }
            public MinMaxCurve strength { get { return Get<MinMaxCurve>("strength"); } set { Set("strength", value); } }
            public float frequency { get { return Get<float>("frequency"); } set { Set("frequency", value); } }
            public MinMaxCurve scrollSpeed { get { return Get<MinMaxCurve>("scrollSpeed"); } set { Set("scrollSpeed", value); } }
            public MinMaxCurve size { get { return Get<MinMaxCurve>("size"); } set { Set("size", value); } }
            public MinMaxGradient color { get { return Get<MinMaxGradient>("color"); } set { Set("color", value); } }
            public MinMaxCurve z { get { return Get<MinMaxCurve>("z"); } set { Set("z", value); } }
            public MinMaxCurve y { get { return Get<MinMaxCurve>("y"); } set { Set("y", value); } }
            public MinMaxCurve radial { get { return Get<MinMaxCurve>("radial"); } set { Set("radial", value); } }
            public ParticleSystemSimulationSpace space { get { return Get<ParticleSystemSimulationSpace>("space"); } set { Set("space", value); } }
        }
    }
}
