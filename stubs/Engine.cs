/*
 * Stand-in for the Unity engine's object model: GameObject, Component, Transform, MonoBehaviour,
 * coroutines, scenes and the frame loop. Only the members the game calls, plus Engine, the part
 * the start and the console drive.
 */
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
        string objName = string.Empty;

        public virtual string name { get { return objName; } set { objName = value; } }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Engine.Instantiate(original);
        }

        public static void Destroy(Object obj)
        {
            if (obj != null)
                Engine.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? ((Component)obj).gameObject;
            go.transform.root.gameObject.sceneName = Engine.DontDestroyScene;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.LiveObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components).OfType<T>().ToArray();
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            return IsNull(a) && IsNull(b) || ReferenceEquals(a, b) && !IsNull(a);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return ReferenceEquals(this, o);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public struct Scene
    {
        public string name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal string sceneName;
        bool active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            sceneName = Engine.NewObjectScene;
            // Every object gets a RectTransform here, whereas Unity gives a plain Transform unless
            // it is a UI object.
            var t = new RectTransform();
            t.gameObject = this;
            components.Add(t);
            Engine.all.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public Scene scene { get { return new Scene { name = transform.root.gameObject.sceneName }; } }

        public void SetActive(bool value)
        {
            // This stub never sends OnEnable or OnDisable, unlike Unity; activating an object only
            // sends Awake to behaviours that have not had it yet.
            active = value;
            if (value && activeInHierarchy)
                Engine.AwakeTree(this);
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Engine.Walk(this, go => { if (go.activeInHierarchy) found.AddRange(go.components.OfType<T>()); });
            return found.ToArray();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            c.gameObject = this;
            components.Add(c);
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                Engine.behaviours.Add(mb);
                // While a scene is being built, Awake waits until the build ends; Unity calls
                // Awake inside AddComponent on an active object.
                if (Engine.building != null)
                    Engine.toAwake.Add(mb);
                else if (activeInHierarchy && sceneName != null)
                    Engine.AwakeOne(mb);
            }
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Transform : Component
    {
        Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// A plain field: unlike Unity, a child's position does not follow its parent and is not a
        /// world position.
        /// </summary>
        public Vector3 position;

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }
        public Transform root { get { return parentT == null ? this : parentT.root; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// worldPositionStays is ignored; since position is a plain field, reparenting never
        /// changes it, whichever value is passed.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (parentT != null)
                parentT.children.Remove(this);
            parentT = p;
            if (p != null)
            {
                p.children.Add(this);
                if (gameObject.activeInHierarchy)
                    Engine.AwakeTree(gameObject);
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class YieldInstruction
    {
    }

    public class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal object waitingOn;
        internal long tick;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            Engine.coroutines.Add(co);
            Engine.Step(co);
            return co;
        }

        public void StopCoroutine(Coroutine co)
        {
            if (co != null)
                co.done = true;
        }
    }

    /// <summary>The stand-in's own engine side: scenes, the frame loop and object copies.</summary>
    public static class Engine
    {
        public const string DontDestroyScene = "DontDestroyOnLoad";
        internal static List<GameObject> all = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<MonoBehaviour> toAwake = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static List<Action> sceneOps = new List<Action>();
        internal static List<Action> tickers = new List<Action>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string building, activeScene;
        static bool makingPrefabs, copying;
        static long tick;
        public static bool Running { get; internal set; }

        internal static string NewObjectScene
        {
            get { return makingPrefabs ? null : building ?? activeScene; }
        }

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>Objects made inside build are prefabs: outside every scene, they get no messages.</summary>
        public static T MakePrefab<T>(Func<T> build)
        {
            makingPrefabs = true;
            try { return build(); } finally { makingPrefabs = false; }
        }

        /// <summary>Forgets every object, scene and coroutine, then loads the first scene.</summary>
        public static void Start(string firstScene)
        {
            foreach (var go in LiveObjects().ToList())
                DestroyNow(go);
            all.Clear(); behaviours.Clear(); coroutines.Clear(); destroyQueue.Clear(); sceneOps.Clear(); tickers.Clear();
            Running = true;
            activeScene = firstScene;
            BuildScene(firstScene);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return all.Where(go => !go.destroyed && go.transform.root.gameObject.sceneName != null);
        }

        internal static IEnumerable<GameObject> Roots()
        {
            return LiveObjects().Where(go => go.transform.parent == null);
        }

        internal static void Walk(GameObject go, Action<GameObject> visit)
        {
            visit(go);
            foreach (var t in go.transform.children.ToList())
                Walk(t.gameObject, visit);
        }

        static void BuildScene(string name)
        {
            Action build;
            if (!scenes.TryGetValue(name, out build))
            {
                Debug.LogErrorFormat("Scene '{0}' is not registered", name);
                return;
            }
            building = name;
            try { build(); } finally { building = null; }
            var list = toAwake.ToList();
            toAwake.Clear();
            foreach (var mb in list)
                if (!mb.awoken && mb.gameObject.activeInHierarchy)
                    AwakeOne(mb);
        }

        public static void LoadScene(string name, bool additive, AsyncOperation op)
        {
            sceneOps.Add(() =>
            {
                if (!additive)
                {
                    foreach (var go in LiveObjects().Where(o => o.transform.parent == null && o.sceneName != DontDestroyScene).ToList())
                        DestroyNow(go);
                    activeScene = name;
                }
                BuildScene(name);
                op.isDone = true;
            });
        }

        public static void UnloadScene(string name, AsyncOperation op)
        {
            sceneOps.Add(() =>
            {
                foreach (var go in Roots().Where(o => o.sceneName == name).ToList())
                    DestroyNow(go);
                op.isDone = true;
            });
        }

        internal static void AwakeTree(GameObject root)
        {
            if (building != null || copying || root.transform.root.gameObject.sceneName == null)
                return;
            Walk(root, go =>
            {
                if (go.activeInHierarchy)
                    foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                        if (!mb.awoken)
                            AwakeOne(mb);
            });
        }

        internal static void AwakeOne(MonoBehaviour mb)
        {
            mb.awoken = true;
            Send(mb, "Awake");
        }

        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        public static void Send(Component c, string message)
        {
            MethodInfo m;
            var key = (c.GetType(), message);
            if (!messageCache.TryGetValue(key, out m))
            {
                for (Type t = c.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messageCache[key] = m;
            }
            if (m == null)
                return;
            try
            {
                // Only parameterless methods are found, and their return value is dropped, so a
                // Start written as an IEnumerator does not run as a coroutine as it would in
                // Unity.
                m.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static bool Alive(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabled && mb.awoken && mb.gameObject.activeInHierarchy
                && mb.gameObject.transform.root.gameObject.sceneName != null;
        }

        /// <summary>One frame of game time: Start, FixedUpdate, Update, coroutines, LateUpdate, end of frame.</summary>
        public static void Frame()
        {
            var live = behaviours.Where(Alive).ToList();
            foreach (var mb in live.Where(b => !b.started))
            {
                mb.started = true;
                Send(mb, "Start");
            }
            // FixedUpdate runs exactly once per Frame, before Update; Unity runs it on its own
            // fixed step, zero or several times per frame.
            foreach (var message in new[] { "FixedUpdate", "Update" })
                foreach (var mb in live.Where(Alive))
                    Send(mb, message);
            ResumeCoroutines(false);
            foreach (var mb in live.Where(Alive))
                Send(mb, "LateUpdate");
            foreach (var t in tickers.ToList())
                t();
            ResumeCoroutines(true);
            EndOfFrame();
            Input.keysDown.Clear();
        }

        internal static void EndOfFrame()
        {
            while (destroyQueue.Count > 0 || sceneOps.Count > 0)
            {
                var dq = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (var o in dq)
                {
                    var go = o as GameObject;
                    if (go != null)
                        DestroyNow(go);
                    else if (!o.destroyed)
                    {
                        var c = (Component)o;
                        c.gameObject.components.Remove(c);
                        Kill(c);
                    }
                }
                var ops = sceneOps.ToList();
                sceneOps.Clear();
                foreach (var op in ops)
                    op();
            }
        }

        static void Kill(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb != null && mb.awoken)
                Send(mb, "OnDestroy");
            c.destroyed = true;
        }

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed)
                return;
            Walk(go, o =>
            {
                foreach (var c in o.components.ToList())
                    Kill(c);
                o.destroyed = true;
            });
            go.transform.SetParent(null);
            behaviours.RemoveAll(b => b.destroyed);
            all.RemoveAll(o => o.destroyed);
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            long passTick = ++tick;
            foreach (var co in coroutines.ToList())
            {
                if (co.done || co.owner.destroyed)
                {
                    coroutines.Remove(co);
                    continue;
                }
                if (co.tick >= passTick || (co.waitingOn is WaitForEndOfFrame) != endOfFrame)
                    continue;
                var op = co.waitingOn as AsyncOperation;
                var inner = co.waitingOn as Coroutine;
                if (op != null && !op.isDone || inner != null && !inner.done)
                    continue;
                Step(co);
            }
        }

        internal static void Step(Coroutine co)
        {
            co.tick = tick;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                var nested = top.Current as IEnumerator;
                if (nested != null)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingOn = top.Current;
                return;
            }
            co.done = true;
        }

        internal static Object Instantiate(Object original)
        {
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            copying = true;
            GameObject copy;
            try { copy = CopyTree(srcGo, null, map); } finally { copying = false; }
            copy.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields(pair.Key, pair.Value, map, true);
            if (building != null)
                toAwake.AddRange(copy.GetComponentsInChildren<MonoBehaviour>());
            else if (copy.activeInHierarchy)
                AwakeTree(copy);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.SetActive(src.activeSelf);
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.position = src.transform.position;
            ((RectTransform)go.transform).anchoredPosition = ((RectTransform)src.transform).anchoredPosition;
            foreach (var c in src.components.Skip(1))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType());
                nc.gameObject = go;
                go.components.Add(nc);
                if (nc is MonoBehaviour)
                    behaviours.Add((MonoBehaviour)nc);
                map[c] = nc;
            }
            if (parent != null)
                go.transform.SetParent(parent, false);
            foreach (var child in src.transform.children)
                CopyTree(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, bool component)
        {
            for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // UnityEvent fields are not copied, so a clone keeps the listeners its own
                    // construction gives it; Unity copies serialized persistent listeners.
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType))
                        continue;
                    if (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField)))
                        continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            object mapped;
            if (v == null || v is string || v.GetType().IsValueType)
                return v;
            if (v is Object)
                return map.TryGetValue(v, out mapped) ? mapped : v;
            var arr = v as Array;
            if (arr != null)
            {
                var na = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                    na.SetValue(CopyValue(arr.GetValue(i), map), i);
                return na;
            }
            var list = v as IList;
            if (list != null)
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in list)
                    nl.Add(CopyValue(e, map));
                return nl;
            }
            if (v.GetType().IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate))
            {
                var copy = Activator.CreateInstance(v.GetType());
                CopyFields(v, copy, map, false);
                return copy;
            }
            return v;
        }
    }
}
