// Stand-in for Unity's player loop and its static services: the frame step the host calls (Awake,
// OnEnable, Start, Update, LateUpdate, OnDisable and OnDestroy messages, coroutines, physics and
// particles, Destroy at the end of the frame or after a delay), Time, Debug with
// Application.logMessageReceived, Resources (Load reads a Resources folder beside the program) and
// the SceneManager's events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<float, Object>> pending = new List<KeyValuePair<float, Object>>();
        private static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();

        /// <summary>Destroys everything and starts the clock again, as a fresh start of the game.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) if (!go.destroyed) Kill(go, false);
            objects.Clear();
            coroutines.Clear();
            pending.Clear();
            Time.Reset();
            SceneManagement.SceneManager.Reset();
            Application.Reset();
        }

        internal static void Register(GameObject go) { objects.Add(go); }

        /// <summary>One frame: physics, Start and Update, coroutines, particles, LateUpdate, end of frame.</summary>
        public static void Step()
        {
            Time.Advance(FrameTime);
            Resume(w => w is WaitForFixedUpdate);
            // Physics runs once per frame with the frame's time, and no FixedUpdate message is
            // sent; Unity steps physics and FixedUpdate at a fixed timestep, zero or more times
            // per frame.
            foreach (var rb in Live<Rigidbody2D>()) rb.Simulate(FrameTime);

            var behaviours = Behaviours();
            foreach (var b in behaviours) if (!b.started && Running(b)) { b.started = true; Send(b, "Start"); }
            foreach (var b in behaviours) if (Running(b)) Send(b, "Update");
            Resume(w => !(w is WaitForFixedUpdate) && !(w is WaitForEndOfFrame));
            foreach (var ps in Live<ParticleSystem>()) ps.Simulate(FrameTime);
            foreach (var b in Behaviours()) if (b.started && Running(b)) Send(b, "LateUpdate");
            Resume(w => w is WaitForEndOfFrame);
            Flush();
        }

        /// <summary>Carries out the Destroy calls that are due, as at the end of a frame.</summary>
        public static void Flush()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = pending.Where(p => p.Key <= Time.time).ToList();
                if (due.Count == 0) return;
                foreach (var p in due) pending.Remove(p);
                foreach (var p in due) if (!p.Value.destroyed) Kill(p.Value, true);
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if ((object)obj == null || obj.destroyed) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            pending.Add(new KeyValuePair<float, Object>(Time.time + Mathf.Max(0f, t), obj));
        }

        private static void Kill(Object obj, bool messages)
        {
            var go = obj as GameObject;
            if ((object)go == null)
            {
                var c = (Component)obj;
                if (messages && c.gameObject.activeInHierarchy && c.awoken)
                {
                    var b = c as Behaviour;
                    if (b != null && b._enabled) Send(b, "OnDisable");
                    Send(c, "OnDestroy");
                }
                c.destroyed = true;
                StopCoroutinesOf(c);
                c.gameObject.components.Remove(c);
                return;
            }
            foreach (var child in go.transform.children.ToList()) Kill(child.gameObject, messages);
            if (messages && go.activeInHierarchy)
                foreach (var b in go.components.OfType<Behaviour>().ToList()) if (b._enabled && b.awoken) Send(b, "OnDisable");
            if (messages)
                foreach (var c in go.components.ToList()) if (c.awoken) Send(c, "OnDestroy");
            foreach (var c in go.components) { c.destroyed = true; StopCoroutinesOf(c); }
            go.destroyed = true;
            var parent = go.transform.parent;
            if (parent != null) parent.children.Remove(go.transform);
            objects.Remove(go);
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToList()) Wake(c);
            foreach (var child in go.transform.children.ToList()) Activate(child.gameObject);
        }

        internal static void Wake(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken) { c.awoken = true; Send(c, "Awake"); }
            var b = c as Behaviour;
            if (b != null && b._enabled && !c.destroyed) Send(b, "OnEnable");
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var g in Tree(go))
                foreach (var c in g.components.ToList())
                {
                    var b = c as Behaviour;
                    if (b != null && b._enabled && b.awoken && g.activeSelf) Send(b, "OnDisable");
                    StopCoroutinesOf(c);
                }
        }

        private static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToList())
                foreach (var g in Tree(child.gameObject)) yield return g;
        }

        private static void StopCoroutinesOf(Component c) { foreach (var co in coroutines) if (co.owner == c) co.done = true; }

        private static bool Running(Behaviour b) { return !b.destroyed && b._enabled && b.gameObject.activeInHierarchy; }

        private static List<MonoBehaviour> Behaviours()
        {
            return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>())
                .OrderBy(b => { var o = b.GetType().GetCustomAttribute<DefaultExecutionOrder>(); return o == null ? 0 : o.order; })
                .ToList();
        }

        internal static List<T> Live<T>() where T : Component
        {
            return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).Where(c => !c.destroyed).ToList();
        }

        private static void Resume(Func<object, bool> due)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done) continue;
                var w = co.waitingFor;
                if (!due(w)) continue;
                if (w is WaitForSeconds && Time.time < co.resumeAt) continue;
                co.Advance();
            }
            coroutines.RemoveAll(co => co.done);
        }

        /// <summary>Sends a Unity message (a parameterless method of that name, of any access) to a script.</summary>
        internal static void Send(Component c, string message)
        {
            if (!(c is MonoBehaviour)) return;
            var type = c.GetType();
            var key = type.AssemblyQualifiedName + "." + message;
            MethodInfo m;
            if (!messages.TryGetValue(key, out m))
            {
                for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }

        /// <summary>
        /// There is no timeScale here, so time and unscaledTime move together by the fixed frame
        /// step, unlike Unity, where both follow the real frame time.
        /// </summary>
        internal static void Advance(float dt)
        {
            unscaledTime += dt;
            deltaTime = dt;
            time += dt;
        }

        internal static void Reset() { time = deltaTime = unscaledTime = 0f; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void Log(object message, LogType type)
        {
            var handler = logMessageReceived;
            if (handler != null) handler(message == null ? "Null" : message.ToString(), "", type);
        }

        internal static void Reset() { logMessageReceived = null; }
    }

    public static class Debug
    {
        public static void Log(object message) { Application.Log(message, LogType.Log); }
        public static void LogWarning(object message) { Application.Log(message, LogType.Warning); }
        public static void LogError(object message) { Application.Log(message, LogType.Error); }
        public static void LogException(Exception exception) { Application.Log(exception, LogType.Exception); }
    }

    public static class Resources
    {
        /// <summary>Reads Resources/PATH.png beside the running program, as Unity reads its Resources folders.</summary>
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
            // Only sprites from PNG files load here, and any other type gives null; Unity's
            // Resources.Load returns any asset type stored in a Resources folder of the build.
            if (typeof(T) != typeof(Sprite) || !File.Exists(file)) return null;
            var tex = new Texture2D(2, 2);
            tex.LoadImage(File.ReadAllBytes(file));
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) as T;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            // Only live GameObjects and their components are searched here; Unity's version also
            // returns loaded assets such as sprites, textures and materials.
            var all = Engine.objects.Cast<Object>().Concat(Engine.objects.SelectMany(g => g.components));
            return all.Where(o => !o.destroyed).OfType<T>().ToArray();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        private static Scene active = new Scene { name = "Main" };

        /// <summary>A map loaded beside the game's scene: the events fire, the objects stay.</summary>
        public static void LoadScene(string name)
        {
            var old = active;
            active = new Scene { name = name };
            // Unity's LoadScene(string) loads in Single mode, unloading the old scene's objects,
            // and completes on the next frame; here the events fire at once with Additive and
            // nothing is unloaded.
            if (sceneLoaded != null) sceneLoaded(active, LoadSceneMode.Additive);
            if (activeSceneChanged != null) activeSceneChanged(old, active);
        }

        internal static void Reset() { sceneLoaded = null; activeSceneChanged = null; active = new Scene { name = "Main" }; }
    }
}
