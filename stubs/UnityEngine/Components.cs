// Engine stand-in (see Engine.cs): objects, components, GameObject, Transform, UI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;   // gone: the bool conversion and == null say so
        internal bool doomed;      // Destroy called during a frame; gone at the frame's end
        internal bool dying;       // OnDestroy is running
        string m_name = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_name;
        internal virtual void SetName(string value) => m_name = value;

        /// <summary>False for null and for a destroyed object.</summary>
        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null) && !exists.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => EngineLoop.Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => EngineLoop.Destroy(obj, t);
        /// <summary>
        /// An empty body: nothing is marked here, unlike Unity, which keeps the object alive across
        /// scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Live components of type T on active objects (or the active GameObjects when T is GameObject).</summary>
        public static T[] FindObjectsOfType<T>() where T : Object => EngineLoop.FindAll(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => EngineLoop.FindAll(type).ToArray();

        /// <summary>A new live copy built by the original's prefab factory, named "name(Clone)"; Awake runs.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => EngineLoop.Instantiate(original, position, rotation);
        public static GameObject Instantiate(GameObject original) => EngineLoop.Instantiate(original, original.transform.position, original.transform.rotation);
    }

    public class Component : Object
    {
        [ThreadStatic] internal static GameObject s_owner;   // set while AddComponent constructs
        internal GameObject go;
        internal bool awoken, started;

        public Component() { go = s_owner; }
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        internal override string GetName() => go != null ? go.name : base.GetName();
        internal override void SetName(string value) { if (go != null) go.name = value; else base.SetName(value); }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>Awake, Start, Update, OnGUI, OnDestroy, OnTriggerEnter/Exit(Collider) are found by name (public or not).</summary>
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object, whereas Unity's CreateInstance also runs Awake and OnEnable
        /// on it.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool live;                 // in the scene (false for a prefab)
        internal Func<GameObject> factory;  // prefab factory that built it
        bool m_active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            base.SetName(name);
            transform = new Transform { go = this, awoken = true };
            comps.Add(transform);
            EngineLoop.Created(this);
        }

        public Transform transform { get; }
        /// <summary>
        /// Any int is accepted here, whereas Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, whereas Unity throws when the tag is not defined in its tag
        /// list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public GameObject gameObject => this;

        public void SetActive(bool value)
        {
            m_active = value;
            if (value) EngineLoop.AwakeTree(this);
        }

        public T GetComponent<T>()
        {
            foreach (var c in comps) if (!c.destroyed && c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in comps) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() => comps.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds missing [RequireComponent] types first; Awake runs at once when the object is live and active.</summary>
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.requiredComponent != null && GetComponent(r.requiredComponent) == null) AddComponent(r.requiredComponent);
            var prev = Component.s_owner;
            Component.s_owner = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { Component.s_owner = prev; }
            return EngineLoop.Attach(this, c);
        }

        /// <summary>"/name" finds an active root object, "name" any active object, "a/b" a child b of a.</summary>
        public static GameObject Find(string name) => EngineLoop.FindByPath(name);
    }

    /// <summary>Position only adds up along parents (no rotation or scale in the hierarchy).</summary>
    public class Transform : Component, IEnumerable
    {
        Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.position + localPosition;
            set => localPosition = m_parent == null ? value : value - m_parent.position;
        }
        public Transform parent { get => m_parent; set => SetParent(value); }
        public Transform root => m_parent == null ? this : m_parent.root;
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var world = position;
            m_parent?.children.Remove(this);
            m_parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        /// <summary>
        /// Matches only a direct child by its exact name, whereas Unity's Transform.Find also takes
        /// paths such as "a/b".
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);
    }

    /// <summary>
    /// Has no members here, whereas Unity's Collider has enabled, isTrigger, bounds and more.
    /// </summary>
    public class Collider : Component
    {
    }

    /// <summary>Keeps its points so a host can read the line back (positionCount, GetPosition).</summary>
    public sealed class LineRenderer : Component
    {
        readonly List<Vector3> m_points = new List<Vector3>();
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int positionCount
        {
            get => m_points.Count;
            set
            {
                int n = Math.Max(0, value);
                if (n < m_points.Count) m_points.RemoveRange(n, m_points.Count - n);
                while (m_points.Count < n) m_points.Add(Vector3.zero);
            }
        }
        public void SetVertexCount(int count) => positionCount = count;
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_points.Count) { Debug.LogError("LineRenderer.SetPosition index out of bounds: " + index); return; }
            m_points[index] = position;
        }
        public Vector3 GetPosition(int index) => m_points[index];
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// Derives from MonoBehaviour here, whereas in Unity, Text and Image derive from Graphic.
    /// </summary>
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Image : MonoBehaviour
    {
        public float fillAmount { get; set; } = 1f;
    }
}
