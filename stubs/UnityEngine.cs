// Stand-in for the Unity engine (UnityEngine): objects, components, transforms and the player loop
// that runs the game's scripts the way Unity does (messages found by name, Awake/OnEnable of a whole
// scene before any Start, coroutines, Destroy at the end of the frame). Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string m_name = "";
        public virtual string name { get { return m_name; } set { m_name = value; } }

        static bool isnull(Object o) { return (object)o == null || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (isnull(a) || isnull(b)) return isnull(a) && isnull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !isnull(o); }
        public override bool Equals(object o) { return o is Object other ? this == other : o == null && destroyed; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public static void Destroy(Object obj) { if (!isnull(obj)) Engine.destroyqueue.Add(obj); }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
        /// <summary>
        /// Sets the flag on any object, root or not, without the warning Unity gives for non-root
        /// objects; a scene load here reads the flag only on roots, so a kept child is still
        /// destroyed with an unkept root.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.keep = true;
        }
        /// <summary>
        /// Unlike Unity, which clones any object, this stub only copies objects that carry a prefab
        /// factory, as Engine.Load makes them, building a fresh copy through that factory and
        /// throwing ArgumentException for anything else.
        /// </summary>
        public static Object Instantiate(Object original) { return Engine.Instantiate(original); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject go = Engine.Instantiate(original);
            go.transform.position = position;
            go.transform.localRotation = rotation;
            return go;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, keep;
        internal Func<GameObject> factory;
        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null)
        {
            Engine.objects.Add(this);
            if (Engine.building > 0) Engine.built.Add(this);
        }
        internal GameObject(string name, Func<GameObject> prefab)
        {
            this.name = name;
            factory = prefab;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
        }

        public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(c => !c.destroyed); }
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) Engine.behaviours.Add(b);
            if (Engine.building == 0) Engine.Refresh(this, false);
            return c;
        }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (Engine.building == 0) Engine.Refresh(this, true);
        }
        /// <summary>
        /// With no method of that name this stub does nothing, where Unity's default
        /// RequireReceiver option logs an error.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
                Engine.Call(b, methodName);
        }
        /// <summary>
        /// Matches only the plain name and never a path such as "a/b", which Unity's Find also
        /// accepts.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
    }

    public class Transform : Component
    {
        Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// A plain field that does not follow the parent chain or move with the parent, unlike
        /// Unity's position, which is in world space.
        /// </summary>
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get { return m_parent; }
            set
            {
                m_parent?.children.Remove(this);
                m_parent = value;
                value?.children.Add(this);
            }
        }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>Finds a child by name, or by a path such as "a/b", active or not.</summary>
        public Transform FindChild(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; if (Engine.building == 0) Engine.Refresh(gameObject, false); }
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waiting;
        internal bool done;
        internal int frame;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, isenabled;
        /// <summary>
        /// This stub does not check the object's state: Unity refuses to start a coroutine on an
        /// inactive GameObject and logs an error, while this one starts it anyway.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this };
            c.stack.Push(routine);
            Engine.Step(c);
            if (!c.done) Engine.routines.Add(c);
            return c;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }

    /// <summary>The player loop: scenes and prefabs that the host registers, frames, destroys and loads.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> built = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Object> destroyqueue = new List<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static string pendingscene;
        static AsyncOperation pendingop;
        internal static int building;

        public static string loadedscene { get; private set; }
        public static bool quit { get; internal set; }
        public static IEnumerable<GameObject> roots { get { return objects.Where(o => o.transform.parent == null).ToList(); } }

        public static void AddScene(string name, Action build) { scenes[name] = build; }
        public static void AddPrefab(string path, Func<GameObject> build) { prefabs[path] = build; }

        internal static GameObject Load(string path)
        {
            if (!prefabs.ContainsKey(path)) return null;
            if (!assets.ContainsKey(path))
                assets[path] = new GameObject(path.Substring(path.LastIndexOf('/') + 1), prefabs[path]);
            return assets[path];
        }

        internal static GameObject Instantiate(Object original)
        {
            GameObject source = original as GameObject;
            if (source == null || source.factory == null)
                throw new ArgumentException("only prefabs from Resources.Load are instantiated here");
            GameObject go = null;
            Build(() => go = source.factory());
            go.name = source.name + "(Clone)";
            return go;
        }

        static void Build(Action build)
        {
            building++;
            try { build(); }
            finally { building--; }
            if (building > 0) return;
            List<GameObject> list = built.ToList();
            built.Clear();
            foreach (GameObject go in list) Refresh(go, false);
        }

        /// <summary>Calls Awake and OnEnable, or OnDisable, where an object's state has changed.</summary>
        internal static void Refresh(GameObject go, bool children)
        {
            if (go.destroyed) return;
            bool on = go.activeInHierarchy;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (on && !b.awoken) { b.awoken = true; Call(b, "Awake"); }
                bool enable = on && b.enabled && !b.destroyed;
                if (enable == b.isenabled) continue;
                b.isenabled = enable;
                Call(b, enable ? "OnEnable" : "OnDisable");
            }
            if (children)
                foreach (Transform t in go.transform.children.ToList()) Refresh(t.gameObject, true);
        }

        internal static object Call(MonoBehaviour b, string method)
        {
            Type type = b.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, method)] = m;
            }
            if (m == null) return null;
            try
            {
                object result = m.Invoke(b, null);
                // Any message whose method returns an IEnumerator is started as a coroutine here,
                // Awake and Update included, where Unity does this only for Start and some event
                // messages.
                if (result is IEnumerator e) b.StartCoroutine(e);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        /// <summary>Runs a coroutine until it waits: on null for the next frame, on WWW, AsyncOperation or Coroutine until done.</summary>
        internal static void Step(Coroutine c)
        {
            c.frame = Time.frameCount;
            while (!c.done)
            {
                // Any other yielded value, such as Unity's WaitForSeconds or WaitForEndOfFrame,
                // only makes the coroutine resume on the next frame here.
                if (c.waiting is WWW www && !www.isDone) return;
                if (c.waiting is AsyncOperation op && !op.isDone) return;
                if (c.waiting is Coroutine inner && !inner.done) return;
                c.waiting = null;
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!more)
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    continue;
                }
                if (top.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waiting = top.Current;
                return;
            }
        }

        /// <summary>One frame: Start, FixedUpdate, Update, coroutines, then destroys and a pending scene load.</summary>
        public static void Frame()
        {
            Time.frameCount++;
            Input.BeginFrame();
            foreach (MonoBehaviour b in behaviours.ToList())
                if (b.isenabled && !b.started && !b.destroyed) { b.started = true; Call(b, "Start"); }
            // FixedUpdate runs exactly once per frame, right before Update, where Unity runs it
            // zero or more times a frame to keep a fixed timestep.
            foreach (string message in new[] { "FixedUpdate", "Update" })
                foreach (MonoBehaviour b in behaviours.ToList())
                    if (b.isenabled && b.started && !b.destroyed) Call(b, message);
            foreach (Coroutine c in routines.ToList())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
                if (!c.done && c.frame < Time.frameCount) Step(c);
            }
            routines.RemoveAll(c => c.done);
            EndFrame();
            Time.time += Time.deltaTime;
        }

        static void EndFrame()
        {
            while (destroyqueue.Count > 0)
            {
                List<Object> list = destroyqueue.ToList();
                destroyqueue.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            if (pendingscene == null) return;
            string scene = pendingscene;
            AsyncOperation op = pendingop;
            pendingscene = null;
            pendingop = null;
            LoadScene(scene);
            if (op != null) op.isDone = true;
        }

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            if (o is GameObject go)
            {
                foreach (Transform t in go.transform.children.ToList()) DestroyNow(t.gameObject);
                foreach (Component c in go.components.ToList()) DestroyNow(c);
                go.transform.parent = null;
                objects.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (b.isenabled) { b.isenabled = false; Call(b, "OnDisable"); }
                    if (b.awoken) Call(b, "OnDestroy");
                    behaviours.Remove(b);
                }
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        internal static void RequestScene(string name, AsyncOperation op)
        {
            pendingscene = name;
            pendingop = op;
        }

        /// <summary>Unloads the scene now (all but DontDestroyOnLoad objects) and builds the named one.</summary>
        public static void LoadScene(string name)
        {
            if (!scenes.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' is not in the build"); return; }
            foreach (GameObject go in roots.Where(r => !r.keep)) DestroyNow(go);
            loadedscene = name;
            Build(scenes[name]);
        }

        /// <summary>Destroys every object, kept ones too, and clears the loop's state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in roots) DestroyNow(go);
            routines.Clear();
            destroyqueue.Clear();
            pendingscene = null;
            quit = false;
            Input.Clear();
            PlayerPrefs.cache = null;
        }
    }
}
