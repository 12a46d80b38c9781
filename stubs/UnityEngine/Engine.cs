// This is a plain stand-in for the engine, not the engine, and not a renderer. It holds only the
// members that the project's scripts (and the host program and tests) call, plus the frame loop
// the engine would run: Awake, Start, Update, coroutines, OnGUI, OnDestroy, delayed Destroy,
// trigger calls, key presses, GUI labels kept as text, prefabs by name, a microphone reading a
// WAV file and an AudioSource keeping what it plays. No rendering, no physics, no threads.
// `EngineLoop` is the stand-in's own driver; it is not an engine name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The frame loop of the stand-in. The host (or a test) calls Frame(dt) once per frame.</summary>
    public static class EngineLoop
    {
        const double Eps = 1e-6;
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<KeyCode> s_queued = new List<KeyCode>();
        internal static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<Object, double>> s_pending = new List<KeyValuePair<Object, double>>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        static List<GameObject> s_building;          // non-null while a prefab factory runs
        static bool s_inFrame;
        internal static double clock;
        internal static float deltaTime;
        internal static int frame;

        /// <summary>Texts of every GUILayout.Label of the last OnGUI pass.</summary>
        public static readonly List<string> GuiLabels = new List<string>();
        public static event Action<GameObject> ObjectCreated;
        public static event Action<GameObject> ObjectDestroyed;

        public static void PressKey(KeyCode key) => s_queued.Add(key);

        public static void Frame(float dt)
        {
            if (s_inFrame) throw new InvalidOperationException("EngineLoop.Frame called inside a frame");
            s_inFrame = true;
            try
            {
                frame++; deltaTime = dt; clock += dt;
                Microphone.Advance(dt);
                foreach (var s in Components<AudioSource>()) if (s.enabled) s.Advance(dt);
                s_down.Clear(); foreach (var k in s_queued) s_down.Add(k); s_queued.Clear();
                foreach (var b in Components<MonoBehaviour>())
                    if (!b.started && Ready(b, false)) { b.started = true; Call(b, "Start", false, null); }
                foreach (var b in Components<MonoBehaviour>()) if (Ready(b, true)) Call(b, "Update", false, null);
                RunCoroutines();
                GuiLabels.Clear();
                foreach (var b in Components<MonoBehaviour>()) if (Ready(b, true)) Call(b, "OnGUI", false, null);
                RunDestroys();
            }
            finally { s_down.Clear(); s_inFrame = false; }
        }

        /// <summary>Calls OnTriggerEnter(Collider) or OnTriggerExit(Collider) on every behaviour of target.</summary>
        public static void Trigger(GameObject target, Collider other, bool enter)
        {
            foreach (var c in target.comps.ToArray())
                if (c is MonoBehaviour && c && !c.dying && c.awoken) Call(c, enter ? "OnTriggerEnter" : "OnTriggerExit", true, other);
        }

        /// <summary>Clears the scene (no OnDestroy calls), the clock, keys, coroutines, prefabs, microphone and played audio.</summary>
        public static void Reset()
        {
            foreach (var g in s_objects) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
            s_objects.Clear(); s_pending.Clear(); s_coroutines.Clear(); s_queued.Clear(); s_down.Clear(); GuiLabels.Clear();
            clock = 0; deltaTime = 0; frame = 0; s_building = null; s_inFrame = false;
            Resources.Clear(); Microphone.Reset(); AudioSource.ResetAll();
        }

        /// <summary>Attaches a component built by its own constructor (not by AddComponent) to go; Awake runs if go is live.</summary>
        public static T Attach<T>(GameObject go, T component) where T : Component
        {
            component.go = go;
            go.comps.Add(component);
            if (go.live && go.activeInHierarchy) Awake(component);
            return component;
        }

        // ---- scene ----
        internal static void Created(GameObject g)
        {
            if (s_building != null) { s_building.Add(g); return; }
            g.live = true; s_objects.Add(g);
            ObjectCreated?.Invoke(g);
        }

        internal static GameObject BuildPrefab(Func<GameObject> factory)
        {
            var prev = s_building; s_building = new List<GameObject>();
            try { var g = factory(); if (g != null) g.factory = factory; return g; }
            finally { s_building = prev; }
        }

        internal static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
            var made = new List<GameObject>();
            var prev = s_building; s_building = made;
            GameObject copy;
            // Unlike Unity, which can clone any GameObject, this stub throws for an object with no
            // factory, meaning one that Resources.Load did not build and that was not cloned from
            // such an object.
            if (original.factory == null) throw new ArgumentException("only prefabs from Resources.Load (or their clones) can be instantiated: " + original.name);
            // The copy is rebuilt by running the prefab factory again instead of copying the
            // original, so changes made to the loaded prefab or to a clone after it was built do
            // not reach the new copy; Unity clones the object's current state.
            try { copy = original.factory(); }
            finally { s_building = prev; }
            if (copy == null) throw new InvalidOperationException("prefab factory of " + original.name + " returned null");
            copy.factory = original.factory;
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var g in made) { g.live = true; s_objects.Add(g); }
            foreach (var g in made) ObjectCreated?.Invoke(g);
            foreach (var g in made) if (g.activeInHierarchy) foreach (var c in g.comps.ToArray()) Awake(c);
            return copy;
        }

        internal static void AwakeTree(GameObject g)
        {
            if (!g.live || !g.activeInHierarchy) return;
            foreach (var c in g.comps.ToArray()) Awake(c);
            foreach (var t in g.transform.children.ToArray()) AwakeTree(t.gameObject);
        }

        internal static void Awake(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            Call(c, "Awake", false, null);
        }

        internal static GameObject FindByPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            bool rooted = path.StartsWith("/");
            var parts = path.Trim('/').Split('/');
            foreach (var g in s_objects)
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                var t = g.transform; int i = parts.Length - 1;
                while (i >= 0 && t != null && t.gameObject.name == parts[i]) { t = t.parent; i--; }
                if (i < 0 && (!rooted || t == null)) return g;
            }
            return null;
        }

        internal static List<Object> FindAll(Type type)
        {
            var r = new List<Object>();
            foreach (var g in s_objects)
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) { r.Add(g); continue; }
                foreach (var c in g.comps) if (!c.destroyed && type.IsInstanceOfType(c)) r.Add(c);
            }
            return r;
        }

        static List<T> Components<T>() where T : Component
        {
            var r = new List<T>();
            foreach (var g in s_objects.ToArray())
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (var c in g.comps) if (c is T t && !c.destroyed) r.Add(t);
            return r;
        }

        static bool Ready(MonoBehaviour b, bool started) =>
            !b.destroyed && !b.doomed && !b.dying && b.awoken && b.enabled && (!started || b.started) &&
            b.go != null && b.go.live && !b.go.destroyed && !b.go.doomed && b.go.activeInHierarchy;

        // ---- messages found by name ----
        internal static void Call(Component c, string name, bool oneArg, object arg)
        {
            if (!(c is MonoBehaviour)) return;
            var m = Method(c.GetType(), name, oneArg);
            if (m == null) return;
            try { m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, oneArg ? new[] { arg } : null, null); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static MethodInfo Method(Type type, string name, bool oneArg)
        {
            if (s_methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                foreach (var x in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (x.Name != name || x.IsAbstract || x.IsGenericMethodDefinition) continue;
                    var ps = x.GetParameters();
                    if (ps.Length == (oneArg ? 1 : 0) && (!oneArg || ps[0].ParameterType.IsAssignableFrom(typeof(Collider)))) { m = x; break; }
                }
            s_methods[(type, name)] = m;
            return m;
        }

        // ---- destroy ----
        internal static void Destroy(Object o, float t)
        {
            if (!o || o.dying) return;
            if (t > 0) s_pending.Add(new KeyValuePair<Object, double>(o, clock + t));
            else if (s_inFrame) { o.doomed = true; s_pending.Add(new KeyValuePair<Object, double>(o, double.NegativeInfinity)); }
            else DestroyNow(o);
        }

        static void RunDestroys()
        {
            for (int guard = 0; guard < 1000; guard++)
            {
                var due = s_pending.Where(p => p.Value <= clock + Eps).ToList();
                if (due.Count == 0) return;
                s_pending.RemoveAll(p => p.Value <= clock + Eps);
                foreach (var p in due) DestroyNow(p.Key);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed || o.dying) return;
            o.dying = true;
            if (o is GameObject go)
            {
                var tree = new List<GameObject>();
                Collect(go, tree);
                foreach (var g in tree) g.dying = true;
                foreach (var g in tree) foreach (var c in g.comps.ToArray()) if (c.awoken && !c.destroyed) { c.dying = true; Call(c, "OnDestroy", false, null); }
                go.transform.parent?.children.Remove(go.transform);
                foreach (var g in tree)
                {
                    foreach (var c in g.comps) c.destroyed = true;
                    g.destroyed = true;
                    if (g.live) { s_objects.Remove(g); ObjectDestroyed?.Invoke(g); }
                }
            }
            else if (o is Component c)
            {
                if (c is Transform) { o.dying = false; Debug.LogError("Destroying the Transform of a GameObject is not allowed: " + c.name); return; }
                if (c.awoken) Call(c, "OnDestroy", false, null);
                c.destroyed = true;
                c.go?.comps.Remove(c);
            }
            else o.destroyed = true;
        }

        static void Collect(GameObject g, List<GameObject> into)
        {
            into.Add(g);
            foreach (var t in g.transform.children) Collect(t.gameObject, into);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { co.done = true; co.stack.Clear(); Debug.LogException(e); return; }
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                co.resumeFrame = frame + 1; co.resumeAt = 0; co.waitFor = null;
                if (y is IEnumerator sub) { co.stack.Push(sub); continue; }
                if (y is WaitForSeconds w) co.resumeAt = clock + w.m_Seconds;
                else if (y is Coroutine other) co.waitFor = other;
                return;
            }
            co.done = true;
        }

        static void RunCoroutines()
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (!co.done && (!co.owner || co.owner.dying || co.owner.go == null || !co.owner.go.activeInHierarchy)) co.done = true;
                if (!co.done && frame >= co.resumeFrame && clock + Eps >= co.resumeAt && (co.waitFor == null || co.waitFor.done)) Step(co);
            }
            s_coroutines.RemoveAll(c => c.done);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int resumeFrame;
        internal double resumeAt;
        internal Coroutine waitFor;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>Prefabs by name: the host registers a factory; Load builds the prefab once (not in the scene).</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Func<GameObject>> s_factories = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();

        public static void Register(string path, Func<GameObject> factory) { s_factories[path] = factory; s_prefabs.Remove(path); }

        public static Object Load(string path)
        {
            if (path == null || !s_factories.TryGetValue(path, out var f)) return null;
            if (!s_prefabs.TryGetValue(path, out var p) || !p) s_prefabs[path] = p = EngineLoop.BuildPrefab(f);
            return p;
        }

        public static T Load<T>(string path) where T : Object
        {
            var o = Load(path);
            if (typeof(Component).IsAssignableFrom(typeof(T)) && o is GameObject g) return g.GetComponent(typeof(T)) as T;
            return o as T;
        }

        internal static void Clear() { s_factories.Clear(); s_prefabs.Clear(); }
    }

    /// <summary>Log, LogWarning, LogError: one line on Console.Out (when Echo) and the Logged event (type, message).</summary>
    public static class Debug
    {
        public static event Action<string, string> Logged;
        public static bool Echo = true;
        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);

        static void Write(string type, object message)
        {
            string s = (message == null ? "Null" : message.ToString()).Replace("\r", "").Replace("\n", " | ");
            if (Echo) Console.Out.WriteLine(type == "Log" ? s : type + ": " + s);
            Logged?.Invoke(type, s);
        }
    }

    /// <summary>The simulated clock: every value advances only in EngineLoop.Frame.</summary>
    public static class Time
    {
        public static float time => (float)EngineLoop.clock;
        /// <summary>
        /// Returns the simulated clock, the same value as Time.time, so it stands still between
        /// frames; in Unity it is real time since startup and keeps advancing within a frame.
        /// </summary>
        public static float realtimeSinceStartup => (float)EngineLoop.clock;
        public static float deltaTime => EngineLoop.deltaTime;
    }

    public static class Input
    {
        /// <summary>True only during the frame that EngineLoop.PressKey queued the key for.</summary>
        public static bool GetKeyDown(KeyCode key) => EngineLoop.s_down.Contains(key);
    }

    public static class GUILayout
    {
        /// <summary>
        /// Both methods are empty here, so no layout happens; Unity places the controls between
        /// them in a horizontal row.
        /// </summary>
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        /// <summary>
        /// Only records the text in EngineLoop.GuiLabels and draws nothing, whereas Unity draws a
        /// label on screen.
        /// </summary>
        public static void Label(string text) => EngineLoop.GuiLabels.Add(text);
    }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer here, whatever the host system is; Unity reports the platform the
        /// game actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Gives the host program's base directory without a trailing separator; in Unity this is
        /// the project's Assets folder in the editor or the game's data folder in a player.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string loadedLevelName => SceneManager.GetActiveScene().name;
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type requiredComponent;
        public RequireComponent(Type requiredComponent) { this.requiredComponent = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public readonly string menuName;
        public AddComponentMenu(string menuName) { this.menuName = menuName; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; }
        public Scene(string name) { this.name = name; }
    }

    public static class SceneManager
    {
        /// <summary>
        /// Always a new scene named Main, so loadedLevelName is Main as well; Unity returns the
        /// scene that is actually loaded and active.
        /// </summary>
        public static Scene GetActiveScene() => new Scene("Main");
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
