// Stand-in for the Unity engine core (UnityEngine): object tree, life cycle, frame loop, coroutines, time, math, PlayerPrefs, JsonUtility, Resources; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        int id = System.Threading.Interlocked.Increment(ref lastId);
        string objName = "";
        internal bool destroyed;

        public virtual string name { get { return objName; } set { objName = value; } }
        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other == null ? destroyed : other is Object o && this == o;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool Dead(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Dead(obj))
                EngineLoop.pendingDestroy.Add((obj, EngineLoop.time + t));
        }
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);
        /// <summary>
        /// Does nothing: there are no scene loads here, and EngineLoop.Reset destroys such objects
        /// along with the rest.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => EngineLoop.FindAll(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => EngineLoop.FindAll(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => EngineLoop.FindAll(type).ToArray();

        public static Object Instantiate(Object original) => EngineLoop.Clone(original, null, false);
        public static Object Instantiate(Object original, Transform parent) => EngineLoop.Clone(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => EngineLoop.Clone(original, parent, instantiateInWorldSpace);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Instantiate(original, position, rotation, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var copy = EngineLoop.Clone(original, parent, false, true);
            var t = copy is GameObject g ? g.transform : ((Component)copy).transform;
            t.position = position;
            t.rotation = rotation;
            EngineLoop.Wake(t.gameObject);
            return copy;
        }
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        internal Object CloneAsset()
        {
            var c = (Object)MemberwiseClone();
            c.id = System.Threading.Interlocked.Increment(ref lastId);
            return c;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            // Every GameObject gets a RectTransform, even outside a canvas, where Unity gives a
            // plain Transform unless a UI component needs a RectTransform.
            components.Add(new RectTransform { go = this });
            EngineLoop.roots.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components)
                AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parentT == null || transform.parentT.go.activeInHierarchy);
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (active == value || destroyed)
                return;
            bool was = activeInHierarchy;
            active = value;
            if (was)
                EngineLoop.Deactivate(this);
            else if (activeInHierarchy)
                EngineLoop.Wake(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && GetComponent(req) == null)
                        AddComponent(req);
            var c = (Component)Activator.CreateInstance(type, true);
            EngineLoop.Attach(this, c);
            EngineLoop.FillDefaults(c, 0);
            if (c is MonoBehaviour mb && activeInHierarchy)
                EngineLoop.Wake(mb);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(type.IsInstanceOfType).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
                return new T[0];
            return EngineLoop.Tree(this, includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parentT)
            {
                var c = t.go.GetComponent<T>();
                if (c != null && t.go.activeInHierarchy)
                    return c;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            if (!name.Contains("/"))
                return (GameObject)EngineLoop.FindAll(typeof(GameObject)).FirstOrDefault(g => g.name == name);
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var root in EngineLoop.roots.ToArray())
                if (root.name == parts[0] && root.activeInHierarchy)
                {
                    var t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
                    if (t != null && t.go.activeInHierarchy)
                        return t.go;
                }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public bool CompareTag(string tag) => go.tag == tag;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && go != null && go.activeInHierarchy)
                {
                    if (value)
                        EngineLoop.Wake(mb);
                    else
                        EngineLoop.Disable(mb);
                }
            }
        }
        public bool isActiveAndEnabled => m_Enabled && !destroyed && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;
        internal MethodInfo[] hooks;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.done = true;
        }
        public void StopCoroutine(IEnumerator routine) => EngineLoop.coroutines.ForEach(c => c.done |= c.owner == this && c.root == routine);
        public void StopAllCoroutines() => EngineLoop.StopAll(this);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.invokes.Add(new EngineLoop.Invocation { owner = this, method = methodName, at = EngineLoop.time + time, repeat = repeatRate });
        public void CancelInvoke() => EngineLoop.invokes.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => EngineLoop.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        public bool IsInvoking(string methodName) => EngineLoop.invokes.Any(i => i.owner == this && i.method == methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => EngineLoop.CreateAsset(type, null);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, eof;
        internal int frame;
        internal double until = -1;
        internal Func<bool> ready;
        internal Coroutine waitOn;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double until;
        public WaitForSecondsRealtime(float time) { until = EngineLoop.realTime + time; }
        public override bool keepWaiting => EngineLoop.realTime + 1e-6 < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> onCompleted;
        public bool isDone { get; private set; }
        /// <summary>
        /// progress jumps straight from 0 to 1, with none of the in-between values Unity reports
        /// while loading.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation = true;
        public int priority;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else onCompleted += value; }
            remove { onCompleted -= value; }
        }
        internal void Finish()
        {
            isDone = true;
            onCompleted?.Invoke(this);
        }
    }

    // The frame loop that Unity runs; the host and the tests drive it.
    public static class EngineLoop
    {
        internal const int AWAKE = 0, ONENABLE = 1, START = 2, UPDATE = 3, LATEUPDATE = 4, FIXEDUPDATE = 5, ONDISABLE = 6, ONDESTROY = 7, QUIT = 8, PAUSE = 9;
        static readonly string[] hookNames = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "FixedUpdate", "OnDisable", "OnDestroy", "OnApplicationQuit", "OnApplicationPause" };
        static readonly ConcurrentDictionary<Type, MethodInfo[]> hookCache = new ConcurrentDictionary<Type, MethodInfo[]>();
        static readonly ConcurrentDictionary<(Type, bool), FieldInfo[]> fieldCache = new ConcurrentDictionary<(Type, bool), FieldInfo[]>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

        internal sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double at;
            public float repeat;
        }

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<(Object obj, double at)> pendingDestroy = new List<(Object, double)>();
        internal static double time, unscaledTime, realTime;

        public static void Step(float dt = 1f / 30f)
        {
            // A request on this machine answers within the frame it was sent in (waiting at most 5 s of real time).
            for (var until = DateTime.UtcNow.AddSeconds(5); UnityEngine.Networking.Http.InFlight > 0 && DateTime.UtcNow < until; )
                System.Threading.Thread.Sleep(1);
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            time += Time.deltaTime;
            unscaledTime += dt;
            // realTime grows by dt like the other clocks. Wall-clock time spent between or inside
            // steps never counts, unlike Unity's realtimeSinceStartup and WaitForSecondsRealtime.
            realTime += dt;
            Input.BeginFrame();
            behaviours.RemoveAll(b => b.destroyed);
            var snap = behaviours.ToArray();
            foreach (var b in snap)
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Call(b, START);
                }
            // FixedUpdate runs exactly once per Step whatever dt and Time.fixedDeltaTime are.
            // Unity runs it as many times as fixed steps fit into the elapsed time, which may be
            // zero or several.
            CallAll(snap, FIXEDUPDATE);
            CallAll(snap, UPDATE);
            RunCoroutines(false);
            RunInvokes();
            CallAll(snap, LATEUPDATE);
            RunCoroutines(true);
            var due = pendingDestroy.Where(p => p.at <= time + 1e-6).ToList();
            pendingDestroy.RemoveAll(due.Contains);
            foreach (var p in due)
                DestroyNow(p.obj);
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var action); n--)
                Guard(action);
            Input.EndFrame();
        }

        public static void Run(float seconds)
        {
            for (int n = (int)Math.Round(seconds * 30.0); n > 0; n--)
                Step();
        }

        public static void Post(Action a) => posted.Enqueue(a);

        public static void Reset()
        {
            for (int i = 0; i < 10 && roots.Count > 0; i++)
                foreach (var go in roots.ToArray())
                    DestroyNow(go);
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            while (posted.TryDequeue(out _)) { }
            time = unscaledTime = realTime = 0;
            Time.frameCount = 0;
            Time.deltaTime = Time.unscaledDeltaTime = 0;
            Time.timeScale = 1f;
            Input.EndFrame();
        }

        public static void Quit()
        {
            foreach (var b in behaviours.ToArray())
                if (b.awoken && !b.destroyed)
                    Call(b, QUIT);
        }

        public static void Pause(bool paused)
        {
            foreach (var b in behaviours.ToArray())
                if (b.isActiveAndEnabled)
                    Call(b, PAUSE, paused);
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void CallAll(MonoBehaviour[] snap, int hook)
        {
            foreach (var b in snap)
                if (b.started && b.isActiveAndEnabled)
                    Call(b, hook);
        }

        internal static MethodInfo[] Hooks(Type type) => hookCache.GetOrAdd(type, t => hookNames.Select((n, i) => FindMethod(t, n, i == PAUSE ? new[] { typeof(bool) } : Type.EmptyTypes)).ToArray());

        internal static MethodInfo FindMethod(Type type, string name, Type[] args)
        {
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (m != null)
                    return m;
            }
            return null;
        }

        internal static void Call(Object target, int hook, params object[] args)
        {
            var m = (target is MonoBehaviour mb ? mb.hooks : null) ?? Hooks(target.GetType());
            Invoke(target, m[hook], args);
        }

        static void Invoke(Object target, MethodInfo m, params object[] args)
        {
            if (m == null)
                return;
            try
            {
                // A hook that returns IEnumerator is run as a coroutine even for Awake, OnEnable,
                // Update, LateUpdate, FixedUpdate, OnDisable and OnDestroy, which Unity does not
                // run as coroutines.
                if (m.Invoke(target, args.Length == 0 ? null : args) is IEnumerator e && target is MonoBehaviour b)
                    b.StartCoroutine(e);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.go = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb)
            {
                mb.hooks = Hooks(mb.GetType());
                behaviours.Add(mb);
            }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, AWAKE);
            }
            if (mb.enabled && !mb.onEnabled && !mb.destroyed && mb.go.activeInHierarchy)
            {
                mb.onEnabled = true;
                Call(mb, ONENABLE);
            }
        }

        internal static void Wake(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && go.activeInHierarchy)
                    Wake(mb);
            foreach (var t in go.transform.children.ToArray())
                if (t.go.activeInHierarchy)
                    Wake(t.go);
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnabled)
                return;
            mb.onEnabled = false;
            Call(mb, ONDISABLE);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    StopAll(mb);
                }
            foreach (var t in go.transform.children.ToArray())
                if (t.go.active)
                    Deactivate(t.go);
        }

        internal static void StopAll(MonoBehaviour mb) => coroutines.ForEach(c => c.done |= c.owner == mb);

        internal static void DestroyNow(Object o)
        {
            if ((object)o == null || o.destroyed)
                return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy)
                    Deactivate(go);
                DestroyTree(go);
                if (go.transform.parentT != null)
                    go.transform.parentT.children.Remove(go.transform);
                else
                    roots.Remove(go);
            }
            else if (o is Component c)
            {
                // Destroying a Transform is ignored without the error Unity logs.
                if (c is Transform)
                    return;
                if (c is MonoBehaviour mb)
                    DestroyBehaviour(mb);
                c.go.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                if (o is ScriptableObject)
                {
                    Call(o, ONDISABLE);
                    Call(o, ONDESTROY);
                }
                o.destroyed = true;
            }
        }

        static void DestroyBehaviour(MonoBehaviour mb)
        {
            Disable(mb);
            StopAll(mb);
            invokes.RemoveAll(i => i.owner == mb);
            if (mb.awoken)
                Call(mb, ONDESTROY);
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var t in go.transform.children.ToArray())
                DestroyTree(t.go);
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                    DestroyBehaviour(mb);
                c.destroyed = true;
            }
            go.destroyed = true;
        }

        internal static IEnumerable<GameObject> Tree(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.active)
                yield break;
            yield return go;
            foreach (var t in go.transform.children.ToArray())
                foreach (var g in Tree(t.go, includeInactive))
                    yield return g;
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (var root in roots.ToArray())
                foreach (var go in Tree(root, false))
                {
                    if (type.IsInstanceOfType(go))
                        yield return go;
                    foreach (var c in go.components)
                        if (type.IsInstanceOfType(c))
                            yield return c;
                }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            c.until = -1;
            c.ready = null;
            c.waitOn = null;
            c.eof = false;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    break;
                }
                if (c.done)
                    break;
                if (!more)
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    if (c.done)
                        foreach (var waiter in coroutines.Where(x => x.waitOn == c && !x.done).ToArray())
                            Advance(waiter);
                    continue;
                }
                object y = top.Current;
                c.frame = Time.frameCount;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                // A WaitForFixedUpdate, null or any other yielded value resumes in the next Step's
                // pass after Update. So WaitForFixedUpdate does not wait for a fixed update as in
                // Unity.
                if (y is WaitForSeconds w)
                    c.until = time + w.seconds;
                else if (y is WaitForEndOfFrame)
                    c.eof = true;
                else if (y is Coroutine other && !other.done)
                {
                    c.waitOn = other;
                    c.ready = () => other.done;
                }
                else if (y is AsyncOperation op)
                    c.ready = () => op.isDone;
                return;
            }
        }

        static void RunCoroutines(bool eof)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.eof != eof || (!eof && c.frame >= Time.frameCount))
                    continue;
                if ((c.until >= 0 && time + 1e-6 < c.until) || (c.ready != null && !c.ready()))
                    continue;
                Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.at > time + 1e-6 || !invokes.Contains(i))
                    continue;
                if (i.repeat > 0)
                    i.at += i.repeat;
                else
                    invokes.Remove(i);
                // A method that is not found is skipped silently, where Unity logs an error that
                // it could not be called.
                Invoke(i.owner, FindMethod(i.owner.GetType(), i.method, Type.EmptyTypes));
            }
        }

        internal static ScriptableObject CreateAsset(Type type, Action<ScriptableObject> fill)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            FillDefaults(so, 0);
            fill?.Invoke(so);
            Call(so, AWAKE);
            Call(so, ONENABLE);
            return so;
        }

        // Unity's serialization rule: public or [SerializeField], not static/readonly/const/[NonSerialized]; JSON also leaves out scene objects.
        internal static FieldInfo[] Fields(Type type, bool json) => fieldCache.GetOrAdd((type, json), k =>
        {
            var levels = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                levels.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && Storable(f.FieldType, json)));
            return levels.ToArray();
        });

        static bool Storable(Type t, bool json)
        {
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t == typeof(object) || t.IsPointer)
                return false;
            var e = t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : t;
            if (e.IsGenericType && e.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                return false;
            return !json || !(typeof(GameObject).IsAssignableFrom(e) || typeof(Component).IsAssignableFrom(e));
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        // A deserialized Unity object never has null strings, lists, arrays or [Serializable] class fields.
        internal static void FillDefaults(object o, int depth)
        {
            foreach (var f in Fields(o.GetType(), false))
            {
                var t = f.FieldType;
                if (f.GetValue(o) != null || t.IsValueType)
                    continue;
                if (t == typeof(string))
                    f.SetValue(o, "");
                else if (t.IsArray)
                    f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (depth < 7 && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && (IsList(t) || typeof(IDictionary).IsAssignableFrom(t) || t.IsDefined(typeof(SerializableAttribute), false))
                    && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    try
                    {
                        var v = Activator.CreateInstance(t, true);
                        FillDefaults(v, depth + 1);
                        f.SetValue(o, v);
                    }
                    catch (TargetInvocationException) { }
                }
            }
        }

        internal static Object Clone(Object original, Transform parent, bool worldStays, bool deferWake = false)
        {
            if (original is ScriptableObject so)
            {
                var copy = CreateAsset(so.GetType(), c => CopyFields(so, c, new Dictionary<Object, Object>(), 0));
                copy.name = so.name + "(Clone)";
                return copy;
            }
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var src = original is Component oc ? oc.go : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(src, null, map);
            root.name = src.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component sc && !(sc is Transform))
                {
                    CopyFields(sc, pair.Value, map, 0);
                    FillDefaults(pair.Value, 0);
                }
            if (parent != null)
                root.transform.SetParent(parent, worldStays);
            root.active = src.active;
            if (!deferWake && root.activeInHierarchy)
                Wake(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, GameObject parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer, active = parent != null && src.active };
            map[src] = g;
            map[src.transform] = g.transform;
            g.transform.CopyFrom(src.transform);
            if (parent != null)
            {
                roots.Remove(g);
                g.transform.parentT = parent.transform;
                parent.transform.children.Add(g.transform);
            }
            foreach (var c in src.components)
                if (!(c is Transform))
                {
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    Attach(g, copy);
                    map[c] = copy;
                }
            foreach (var t in src.transform.children)
                CopyTree(t.go, g, map);
            return g;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType(), false))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsValueType)
                return v;
            if (v is Object o)
                return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    r.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return r;
            }
            if (depth > 10)
                return null;
            var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            // A field holding an object of a class without [Serializable] ends up shared between
            // original and clone. Unity does not serialize such a field, so its clone keeps what
            // its constructor and initializers set.
            if (v is IDictionary d)
                foreach (DictionaryEntry e in d)
                    ((IDictionary)copy)[e.Key] = CopyValue(e.Value, map, depth + 1);
            else if (IsList(t))
                foreach (var item in (IList)v)
                    ((IList)copy).Add(CopyValue(item, map, depth + 1));
            else if (t.IsDefined(typeof(SerializableAttribute), false))
                CopyFields(v, copy, map, depth + 1);
            else
                return v;
            return copy;
        }
    }

    public static class Time
    {
        public static float time => (float)EngineLoop.time;
        /// <summary>
        /// There are no level loads here, so this always equals Time.time.
        /// </summary>
        public static float timeSinceLevelLoad => (float)EngineLoop.time;
        public static float unscaledTime => (float)EngineLoop.unscaledTime;
        public static float realtimeSinceStartup => (float)EngineLoop.realTime;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }
        public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }
        public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 position
        {
            // Position composes only the parent's position and scale, and parent rotation is
            // ignored, unlike Unity. TransformPoint, InverseTransformPoint and GetWorldCorners
            // follow the same rule.
            get { return parentT == null ? lp : parentT.position + Vector3.Scale(parentT.lossyScale, lp); }
            set { lp = parentT == null ? value : Divide(value - parentT.position, parentT.lossyScale); }
        }
        public Quaternion rotation
        {
            get { return parentT == null ? lr : parentT.rotation * lr; }
            set { lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == null)
                p = null;
            if (p == parentT)
                return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = go.activeInHierarchy;
            if (parentT != null)
                parentT.children.Remove(this);
            else
                EngineLoop.roots.Remove(go);
            parentT = p;
            if (p != null)
                p.children.Add(this);
            else
                EngineLoop.roots.Add(go);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                ls = p == null ? scale : Divide(scale, p.lossyScale);
            }
            if (was && !go.activeInHierarchy)
                EngineLoop.Deactivate(go);
            else if (!was && go.activeInHierarchy)
                EngineLoop.Wake(go);
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.go.name == part)) == null)
                    return null;
            return t;
        }

        public void DetachChildren()
        {
            foreach (var c in children.ToArray())
                c.SetParent(null);
        }

        List<Transform> Siblings => parentT != null ? parentT.children : EngineLoop.roots.Select(g => g.transform).ToList();
        public int GetSiblingIndex() => Siblings.IndexOf(this);
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetSiblingIndex(int index)
        {
            if (parentT != null)
            {
                parentT.children.Remove(this);
                parentT.children.Insert(Math.Max(0, Math.Min(index, parentT.children.Count)), this);
            }
            else
            {
                EngineLoop.roots.Remove(go);
                EngineLoop.roots.Insert(Math.Max(0, Math.Min(index, EngineLoop.roots.Count)), go);
            }
        }

        public void Translate(Vector3 translation) => position += rotation * translation;
        /// <summary>
        /// Leaves the rotation unchanged, whereas Unity turns the forward axis toward the point.
        /// </summary>
        public void LookAt(Vector3 worldPosition) { }
        public Vector3 TransformPoint(Vector3 p) => position + Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p) => Divide(p - position, lossyScale);

        internal virtual void CopyFrom(Transform t)
        {
            lp = t.lp;
            lr = t.lr;
            ls = t.ls;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// anchoredPosition is taken as localPosition itself, while Unity measures it from the
        /// anchor reference point. The two agree only when that point coincides with the parent's
        /// pivot, as with the default centred anchors and pivots.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }
        public Rect rect
        {
            get
            {
                var size = sizeDelta;
                if (parent is RectTransform p)
                    size += Vector2.Scale(p.rect.size, anchorMax - anchorMin);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            Vector3 p = position, s = lossyScale;
            corners[0] = p + Vector3.Scale(s, new Vector3(r.xMin, r.yMin));
            corners[1] = p + Vector3.Scale(s, new Vector3(r.xMin, r.yMax));
            corners[2] = p + Vector3.Scale(s, new Vector3(r.xMax, r.yMax));
            corners[3] = p + Vector3.Scale(s, new Vector3(r.xMax, r.yMin));
        }
        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            var r = (RectTransform)t;
            sizeDelta = r.sizeDelta;
            pivot = r.pivot;
            anchorMin = r.anchorMin;
            anchorMax = r.anchorMax;
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        /// <summary>
        /// cam is ignored and world corners are read as screen points, with edges counting as
        /// inside. Unity projects through the camera when one is given.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            var c = new Vector3[4];
            rect.GetWorldCorners(c);
            return screenPoint.x >= c[0].x && screenPoint.x <= c[2].x && screenPoint.y >= c[0].y && screenPoint.y <= c[2].y;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Always returns true, with cam ignored, whereas Unity returns false when the point
            // cannot be projected onto the rectangle's plane.
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }

    [Serializable]
    public struct Vector2 : IEquatable<Vector2>
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float this[int i] { get { return i == 0 ? x : y; } set { if (i == 0) x = value; else y = value; } }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 down => new Vector2(0, -1);
        public static Vector2 left => new Vector2(-1, 0);
        public static Vector2 right => new Vector2(1, 0);
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
        public static Vector2 LerpUnclamped(Vector2 a, Vector2 b, float t) => a + (b - a) * t;
        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDelta)
        {
            var d = target - current;
            return d.magnitude <= maxDelta || d.magnitude == 0 ? target : current + d / d.magnitude * maxDelta;
        }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(Vector2 a, Vector2 b) => Scale(a, b);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.x / b.x, a.y / b.y);
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public bool Equals(Vector2 o) => x.Equals(o.x) && y.Equals(o.y);
        public override bool Equals(object o) => o is Vector2 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
    }

    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }
        public float this[int i] { get { return i == 0 ? x : i == 1 ? y : z; } set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; } }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
        public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDelta)
        {
            var d = target - current;
            return d.magnitude <= maxDelta || d.magnitude == 0 ? target : current + d / d.magnitude * maxDelta;
        }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public bool Equals(Vector3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
        public override bool Equals(object o) => o is Vector3 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
    }

    [Serializable]
    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Vector4 zero => new Vector4(0, 0, 0, 0);
    }

    [Serializable]
    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * Math.PI / 360, hy = y * Math.PI / 360, hz = z * Math.PI / 360;
            var qx = new Quaternion((float)Math.Sin(hx), 0, 0, (float)Math.Cos(hx));
            var qy = new Quaternion(0, (float)Math.Sin(hy), 0, (float)Math.Cos(hy));
            var qz = new Quaternion(0, 0, (float)Math.Sin(hz), (float)Math.Cos(hz));
            return qy * qx * qz;
        }
        public Vector3 eulerAngles
        {
            get
            {
                double ex = Math.Asin(Math.Max(-1, Math.Min(1, 2 * (w * x - y * z))));
                double ey = Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                double ez = Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
                Func<double, float> deg = r => (float)((r * 180 / Math.PI + 360) % 360);
                return new Vector3(deg(ex), deg(ey), deg(ez));
            }
            set { this = Euler(value); }
        }
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float s = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -1f : 1f;
            var q = new Quaternion(a.x + (s * b.x - a.x) * t, a.y + (s * b.y - a.y) * t, a.z + (s * b.z - a.z) * t, a.w + (s * b.w - a.w) * t);
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = 2f * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }
        public static bool operator ==(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w > 0.999999f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
        public override bool Equals(object o) => o is Quaternion q && x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
    }

    [Serializable]
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color clear => new Color(0, 0, 0, 0);
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color yellow => new Color(1, 0.92156863f, 0.015686275f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color grey => gray;
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
        public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
        public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
        public static Color operator -(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
        /// <summary>
        /// Compares the components exactly, where Unity's Color equality allows a tiny difference.
        /// </summary>
        public static bool operator ==(Color a, Color b) => a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
        public static bool operator !=(Color a, Color b) => !(a == b);
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public override bool Equals(object o) => o is Color c && this == c;
        public override int GetHashCode() => r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    [Serializable]
    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color32(Color c) => new Color32(To(c.r), To(c.g), To(c.b), To(c.a));
        static byte To(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
    }

    [Serializable]
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
        public static Rect zero => new Rect(0, 0, 0, 0);
        public Vector2 position => new Vector2(x, y);
        public Vector2 size => new Vector2(width, height);
        public Vector2 center => new Vector2(x + width / 2, y + height / 2);
        public Vector2 min => new Vector2(xMin, yMin);
        public Vector2 max => new Vector2(xMax, yMax);
        public float xMin => Math.Min(x, x + width);
        public float xMax => Math.Max(x, x + width);
        public float yMin => Math.Min(y, y + height);
        public float yMax => Math.Max(y, y + height);
        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
        public bool Contains(Vector3 p) => Contains((Vector2)p);
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Min(params float[] v) => v.Min();
        public static int Min(params int[] v) => v.Min();
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Max(params float[] v) => v.Max();
        public static int Max(params int[] v) => v.Max();
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Asin(float f) => (float)Math.Asin(f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static int Range(int min, int max) => min >= max ? min : rng.Next(min, max);
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
        public static float value => (float)rng.NextDouble();
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German,
        Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian,
        SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        static string persistent;
        public static string persistentDataPath
        {
            get
            {
                // Unless a test sets a path, this is one shared folder under the system temp path,
                // unlike Unity's per-application folder. Files and PlayerPrefs written there
                // outlive each run.
                var p = persistent ?? Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
                Directory.CreateDirectory(p);
                return p;
            }
            set { persistent = value; }
        }
        public static string temporaryCachePath
        {
            get
            {
                var p = Path.Combine(persistentDataPath, "cache");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        /// <summary>
        /// The platform defaults to Android and can be set, so isMobilePlatform is true unless a
        /// test changes it.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.example.solitaire";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;
        public static event Action quitting;
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// The URL is only recorded in OpenedUrls, not opened.
        /// </summary>
        public static void OpenURL(string url) => OpenedUrls.Add(url);
        /// <summary>
        /// Only records the request and raises quitting. No OnApplicationQuit hook runs and nothing
        /// stops, whereas Unity shuts the player down; EngineLoop.Quit is what calls those hooks
        /// here.
        /// </summary>
        public static void Quit()
        {
            QuitRequested = true;
            quitting?.Invoke();
        }
        internal static void Log(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                // The identifier is a random value kept in a file under persistentDataPath. It
                // changes when that folder is cleared or the path is set elsewhere, while Unity
                // takes it from the device.
                var file = Path.Combine(Application.persistentDataPath, "device-id.txt");
                if (!File.Exists(file))
                    File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(file).Trim();
            }
        }
    }

    public static class Screen
    {
        static Rect? safe;
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 420f;
        /// <summary>
        /// Screen size and dpi are fixed defaults that a test can set, and safeArea is the whole
        /// screen until set.
        /// </summary>
        public static Rect safeArea { get { return safe ?? new Rect(0, 0, width, height); } set { safe = value; } }
    }

    public static class Debug
    {
        static void Write(LogType type, object message, string stackTrace = "")
        {
            var text = message == null ? "Null" : message.ToString();
            Application.Log(text, stackTrace, type);
            // Every message reaches logMessageReceived, but it reaches the console only when the
            // UNITY_LOG environment variable is 1. Context objects are ignored throughout.
            if (Environment.GetEnvironmentVariable("UNITY_LOG") == "1")
                Console.Error.WriteLine((type == LogType.Log ? "" : type + ": ") + text + (string.IsNullOrEmpty(stackTrace) ? "" : "\n" + stackTrace));
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition, object message = null)
        {
            if (!condition)
                Write(LogType.Assert, message ?? "Assertion failed");
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public float deltaTime;
        public int tapCount;
        public TouchPhase phase;
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Mouse0 = 323 }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), current = new HashSet<KeyCode>();
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>
        /// No touch or mouse input ever arrives: counts are zero, mousePosition is zero and every
        /// mouse button reads false.
        /// </summary>
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static Touch GetTouch(int index) => touches[index];
        public static Vector3 mousePosition => Vector3.zero;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        /// <summary>
        /// A key queued with PressKey reads as held, pressed and released all in the next Step's
        /// frame and never after. In Unity, GetKeyDown and GetKeyUp mark separate frames and GetKey
        /// lasts while the key is down.
        /// </summary>
        public static bool GetKey(KeyCode key) => current.Contains(key);
        public static bool GetKeyDown(KeyCode key) => current.Contains(key);
        public static bool GetKeyUp(KeyCode key) => current.Contains(key);
        public static void PressKey(KeyCode key) => pressed.Add(key);
        internal static void BeginFrame()
        {
            current.UnionWith(pressed);
            pressed.Clear();
        }
        internal static void EndFrame() => current.Clear();
    }

    public static class PlayerPrefs
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        static Dictionary<string, object> data;
        static string file;

        static Dictionary<string, object> Data
        {
            get
            {
                var f = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (data == null || f != file)
                {
                    file = f;
                    data = File.Exists(f) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(f), settings) : null;
                    data = data ?? new Dictionary<string, object>();
                }
                return data;
            }
        }

        static void Set(string key, object value)
        {
            Data[key] = value;
            // Each change is written to disk at once, where Unity holds changes until Save or
            // quitting.
            Save();
        }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out var v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.TryGetValue(key, out var v) && (v is double || v is float) ? Convert.ToSingle(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteKey(string key)
        {
            if (Data.Remove(key))
                Save();
        }
        public static void DeleteAll()
        {
            Data.Clear();
            Save();
        }
        public static void Save()
        {
            var d = Data;
            File.WriteAllText(file, JsonConvert.SerializeObject(d, Formatting.Indented));
        }
    }

    public static class JsonUtility
    {
        sealed class UnityRules : DefaultContractResolver
        {
            public UnityRules()
            {
                IgnoreSerializableInterface = true;
            }
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) => EngineLoop.Fields(objectType, true).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        sealed class AssetConverter : JsonConverter
        {
            public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var o = (Object)value;
                // An asset reference is written as its name and a scene object as null, whereas
                // Unity's JsonUtility writes an instanceID for any Object reference. ReadJson
                // turns the name back into an object through Resources.Placeholder.
                if (o == null || o is GameObject || o is Component)
                    writer.WriteNull();
                else
                    writer.WriteValue(o.name);
            }
            public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.String)
                    return Resources.Placeholder((string)reader.Value, t);
                reader.Skip();
                return null;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityRules(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new AssetConverter() }
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return "";
            var format = prettyPrint ? Formatting.Indented : Formatting.None;
            if (!(obj is Object))
                return JsonConvert.SerializeObject(obj, format, settings);
            var s = JsonSerializer.Create(settings);
            var jo = new JObject();
            foreach (var f in EngineLoop.Fields(obj.GetType(), true))
                jo[f.Name] = f.GetValue(obj) == null ? JValue.CreateNull() : JToken.FromObject(f.GetValue(obj), s);
            return jo.ToString(format);
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        /// <summary>
        /// Json.NET builds the object directly, so a MonoBehaviour or ScriptableObject type gets no
        /// GameObject, Awake or defaults. Unity's JsonUtility rejects those types here.
        /// </summary>
        public static object FromJson(string json, Type type) => JsonConvert.DeserializeObject(json, type, settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) => registry[path] = asset;

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (registry.TryGetValue(path, out var found) && type.IsInstanceOfType(found) && found != null)
                return found;
            // Assets are read from a Resources folder beside the program, as path.json for a
            // ScriptableObject or path.png or path.json for a Sprite, Texture2D or AudioClip,
            // instead of Unity's imported assets.
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            Object asset = null;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(file + ".json"))
                asset = EngineLoop.CreateAsset(type, so =>
                {
                    so.name = Path.GetFileName(path);
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(file + ".json"), so);
                });
            else if ((type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(AudioClip)) && (File.Exists(file + ".png") || File.Exists(file + ".json")))
            {
                var texture = new Texture2D(2, 2) { name = Path.GetFileName(path) };
                if (File.Exists(file + ".png"))
                    texture.LoadImage(File.ReadAllBytes(file + ".png"));
                asset = type == typeof(Texture2D) ? texture
                    : type == typeof(Sprite) ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f))
                    : (Object)new AudioClip();
                asset.name = texture.name;
            }
            if (asset != null)
                registry[path] = asset;
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".json") || f.EndsWith(".png"))
                .Select(f => Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "Resources"), f).Replace('\\', '/'))
                .Select(f => f.Substring(0, f.LastIndexOf('.'))) : new string[0];
            var keys = registry.Keys.Where(k => path == "" || k.StartsWith(path.TrimEnd('/') + "/"));
            return keys.Concat(files).Distinct().OrderBy(k => k, StringComparer.Ordinal).Select(k => Load(k, typeof(T))).OfType<T>().ToArray();
        }

        // A serialized asset reference by name: the registered asset, else a blank placeholder of that name.
        internal static Object Placeholder(string name, Type type)
        {
            if (registry.TryGetValue(name, out var found) && type.IsInstanceOfType(found))
                return found;
            if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                return null;
            var o = typeof(ScriptableObject).IsAssignableFrom(type) ? EngineLoop.CreateAsset(type, null) : (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; }
        Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            // Only data passing the signature and IHDR checks is accepted, and only width and
            // height are read from it. Unity also decodes the pixels and accepts JPG data.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(sig) || System.Text.Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
                return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
        /// <summary>
        /// Does nothing, as there are no pixels to upload.
        /// </summary>
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        Sprite()
        {
            texture = new Texture2D(2, 2);
            rect = new Rect(0, 0, 2, 2);
            pivot = new Vector2(1, 1);
        }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite
        {
            texture = texture,
            rect = rect,
            pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
            pixelsPerUnit = pixelsPerUnit,
            name = texture != null ? texture.name : ""
        };
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Always 0, where Unity reports the clip's duration.
        /// </summary>
        public float length => 0f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, mute, playOnAwake = true;
        /// <summary>
        /// No sound is played, and isPlaying stays false even right after Play, unlike Unity.
        /// </summary>
        public bool isPlaying => false;
        public void Play() { }
        public void Stop() { }
        public void Pause() { }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed = 1f;
        public string playedState { get; private set; }
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters[name] = false;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        /// <summary>
        /// There is no state machine. Play only records the state name, and triggers and parameters
        /// are just stored, with no transitions or automatic trigger reset as in Unity.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => playedState = stateName;
        public void Rebind()
        {
            parameters.Clear();
            playedState = null;
        }
    }

    public class AnimationEvent
    {
        public string functionName;
        public float time;
    }

    public class AnimationClip : Object
    {
        public float length;
        public AnimationEvent[] events = new AnimationEvent[0];
        public void AddEvent(AnimationEvent e) => events = events.Append(e).ToArray();
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public bool isPlaying => false;
        // Nothing moves; the clip's events call their methods on this object's scripts at their times.
        public bool Play()
        {
            // Only parameterless methods are matched, and e.time counts as seconds from now in
            // scaled time. Unity can also pass an event's parameter to a method that takes one.
            foreach (var e in clip?.events ?? new AnimationEvent[0])
                foreach (var script in GetComponents<MonoBehaviour>().Where(m => EngineLoop.FindMethod(m.GetType(), e.functionName, Type.EmptyTypes) != null))
                    script.Invoke(e.functionName, e.time);
            return true;
        }
        /// <summary>
        /// Plays nothing and fires no events, yet returns true.
        /// </summary>
        public bool Play(string animation) => true;
        public void Stop() { }
        public void Rewind() { }
        public void Sample() { }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
        public bool overrideSorting;
        public float scaleFactor = 1f;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }

    public class Camera : Behaviour
    {
        public static Camera main => EngineLoop.FindAll(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
        public float orthographicSize = 5f;
        public bool orthographic;
        /// <summary>
        /// Both conversions return the point unchanged, where Unity projects through the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Material() { }
        public Material(Material source)
        {
            color = source.color;
            mainTexture = source.mainTexture;
        }
    }

    public class Renderer : Component
    {
        Material instance;
        public bool enabled = true;
        public int sortingOrder;
        public Material sharedMaterial;
        public Material material
        {
            get { return instance ?? (instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material()); }
            set { instance = value; }
        }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
        public float characterSize = 1f;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    public abstract class PropertyAttribute : Attribute { }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : PropertyAttribute
    {
        public readonly float height;
        public SpaceAttribute() : this(8f) { }
        public SpaceAttribute(float height) { this.height = height; }
    }

    public sealed class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    public sealed class TextAreaAttribute : PropertyAttribute
    {
        public readonly int minLines, maxLines;
        public TextAreaAttribute() : this(3, 3) { }
        public TextAreaAttribute(int minLines, int maxLines) { this.minLines = minLines; this.maxLines = maxLines; }
    }

    public sealed class MultilineAttribute : PropertyAttribute
    {
        public readonly int lines;
        public MultilineAttribute() : this(3) { }
        public MultilineAttribute(int lines) { this.lines = lines; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;
        public ContextMenu(string itemName) { menuItem = itemName; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
