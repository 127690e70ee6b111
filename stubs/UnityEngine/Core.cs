// Stand-in for the Unity engine: objects, game objects, components, transforms, the life cycle, coroutines and invokes.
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

        public virtual string name { get; set; } = "";

        /// <summary>False for null and for destroyed objects ("fake null").</summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => !a || !b ? !a && !b : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal virtual void Kill() => destroyed = true;

        public static void Destroy(Object obj)
        {
            // Destruction happens at once, with OnDisable and OnDestroy sent right away; Unity
            // puts off the actual destruction of an object until after the current Update loop.
            if (obj)
            {
                obj.Kill();
            }
        }

        /// <summary>Keeps the object's root across scene loads.</summary>
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go)
            {
                go.transform.root.gameObject.kept = true;
            }
        }

        /// <summary>The first component of type T on an active scene object, in creation order.</summary>
        public static T FindObjectOfType<T>() where T : Object =>
            Runtime.objects.Where(go => go.activeInHierarchy).SelectMany(go => go.comps).OfType<T>().FirstOrDefault();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>
        /// Copies a game object tree (or a component's, returning the matching component): names, active flags,
        /// transforms and component fields. The copy wakes before this returns.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new ArgumentException("Instantiate copies game objects and components");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            Runtime.building++;
            try
            {
                root = CopyTree(src, map);
                root.name = src.name + "(Clone)";
                foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                {
                    CopyFields((Component)pair.Key, (Component)pair.Value, map);
                }
                root.transform.Attach(parent);
            }
            finally
            {
                Runtime.building--;
            }
            if (Runtime.building == 0 && root.activeInHierarchy)
            {
                root.Activate();
            }
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject s, Dictionary<Object, Object> map)
        {
            var d = new GameObject(s.name) { layer = s.layer, selfActive = s.selfActive };
            map[s] = d;
            map[s.transform] = d.transform;
            d.transform.CopyFrom(s.transform);
            foreach (Component c in s.comps.Where(c => !(c is Transform)))
            {
                map[c] = d.AddComponent(c.GetType());
            }
            foreach (Transform child in s.transform.children)
            {
                CopyTree(child.gameObject, map).transform.Attach(d.transform);
            }
            return d;
        }

        static void CopyFields(Component s, Component d, Dictionary<Object, Object> map)
        {
            if (s is Behaviour b)
            {
                ((Behaviour)d).enabledField = b.enabledField;
            }
            for (Type t = s.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every instance field of the script's own classes is copied, private ones
                    // included, unless readonly or NonSerialized; Unity's Instantiate copies only
                    // serialized fields, so a private field without SerializeField comes back at
                    // its initial value there but not here.
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        f.SetValue(d, CopyValue(f.GetValue(s), map));
                    }
                }
            }
        }

        /// <summary>References into the copied tree point at the copies; arrays and lists of plain values are copied.</summary>
        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            Type type = v?.GetType();
            switch (v)
            {
                case Object o:
                    return map.TryGetValue(o, out Object copy) ? copy : o;
                // A UnityEvent field becomes a new, empty event, so listeners set up on the
                // original do not reach the copy; Unity copies the persistent listeners and points
                // them into the clone where they referred to the original.
                case Events.UnityEventBase _:
                    return Activator.CreateInstance(type);
                case Array a when a.Rank == 1 && Plain(type.GetElementType()):
                    var na = (Array)a.Clone();
                    for (int i = 0; i < na.Length; i++)
                    {
                        na.SetValue(CopyValue(a.GetValue(i), map), i);
                    }
                    return na;
                case IList l when type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && Plain(type.GetGenericArguments()[0]):
                    var nl = (IList)Activator.CreateInstance(type);
                    foreach (object x in l)
                    {
                        nl.Add(CopyValue(x, map));
                    }
                    return nl;
                // Other references, such as instances of plain classes and arrays or lists of
                // them, are shared between original and copy; Unity gives the clone its own copy
                // of serializable class instances.
                default:
                    return v;
            }
        }

        static bool Plain(Type t) => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool selfActive = true;
        internal bool template;
        internal bool kept;
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            // Every game object gets a RectTransform as its transform, unlike Unity, where it is a
            // plain Transform unless the object is a UI element.
            transform = new RectTransform { gameObject = this };
            comps.Add(transform);
            Runtime.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => !destroyed && !template && selfActive && (transform.parentT?.gameObject.activeInHierarchy ?? true);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            selfActive = value;
            Runtime.Changed(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            comps.Add(c);
            if (Runtime.building == 0 && activeInHierarchy)
            {
                c.Wake();
            }
            return c;
        }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (includeInactive || selfActive)
            {
                list.AddRange(comps.OfType<T>());
                transform.children.ForEach(c => c.gameObject.Collect(list, includeInactive));
            }
        }

        internal void Activate()
        {
            foreach (Component c in comps.ToArray())
            {
                if (Runtime.building == 0 && activeInHierarchy && !c.destroyed)
                {
                    c.Wake();
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    child.gameObject.Activate();
                }
            }
        }

        internal void Deactivate()
        {
            foreach (Component c in comps.ToArray())
            {
                c.Sleep();
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.selfActive)
                {
                    child.gameObject.Deactivate();
                }
            }
        }

        internal override void Kill()
        {
            if (activeInHierarchy)
            {
                Deactivate();
            }
            DestroyAll();
            transform.Attach(null);
        }

        void DestroyAll()
        {
            foreach (Component c in comps.ToArray())
            {
                if (c is Behaviour b && b.awoken)
                {
                    Runtime.Send(b, "OnDestroy");
                }
                c.destroyed = true;
                Runtime.Forget(c);
            }
            destroyed = true;
            Runtime.objects.Remove(this);
            transform.children.ToList().ForEach(c => c.gameObject.DestroyAll());
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal virtual void Wake()
        {
        }

        internal virtual void Sleep()
        {
        }

        internal override void Kill()
        {
            // Destroying a Transform is silently ignored here; Unity refuses it and logs an error.
            if (this is Transform)
            {
                return;
            }
            if (gameObject.activeInHierarchy)
            {
                Sleep();
            }
            if (this is Behaviour b && b.awoken)
            {
                Runtime.Send(this, "OnDestroy");
            }
            destroyed = true;
            gameObject.comps.Remove(this);
            Runtime.Forget(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool awoken;
        internal bool onEnabled;
        internal bool started;

        public bool enabled
        {
            get => enabledField;
            set
            {
                enabledField = value;
                if (value && awoken && gameObject.activeInHierarchy)
                {
                    Wake();
                }
                else if (!value)
                {
                    Disable();
                }
            }
        }

        internal bool Ready => !destroyed && enabledField && onEnabled && gameObject.activeInHierarchy;

        internal override void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Runtime.Send(this, "Awake");
            }
            if (enabledField && !onEnabled && !destroyed && gameObject.activeInHierarchy)
            {
                onEnabled = true;
                Runtime.Send(this, "OnEnable");
            }
        }

        void Disable()
        {
            if (onEnabled)
            {
                onEnabled = false;
                Runtime.Send(this, "OnDisable");
            }
        }

        internal override void Sleep()
        {
            Disable();
            Runtime.StopCoroutines(this, null);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine?.owner == this)
            {
                routine.done = true;
            }
        }

        public void StopCoroutine(IEnumerator routine) => Runtime.StopCoroutines(this, routine);
        public void StopAllCoroutines() => Runtime.StopCoroutines(this, null);
        public void Invoke(string methodName, float time) => Runtime.Invoke(this, methodName, time, 0f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Runtime.Invoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Runtime.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Runtime.CancelInvoke(this, methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Quaternion rotation
        {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 w = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return parentT == null ? w : parentT.TransformPoint(w);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            p = parentT == null ? p : parentT.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
        }

        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        public Transform parent { get => parentT; set => SetParent(value, true); }

        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>With worldPositionStays the world position, rotation and scale are kept; otherwise the local ones.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            Attach(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                localScale = p == null ? scale : Div(scale, p.lossyScale);
            }
            Runtime.Changed(gameObject, was);
        }

        internal void Attach(Transform p)
        {
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
        }

        internal void CopyFrom(Transform s)
        {
            (localPosition, localRotation, localScale) = (s.localPosition, s.localRotation, s.localScale);
            ((RectTransform)this).sizeDelta = ((RectTransform)s).sizeDelta;
        }

        /// <summary>Finds a child by name, or a descendant by a path such as "a/b"; inactive ones too.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t?.children.Find(c => c.name == part);
            }
            return t;
        }

        public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(x, y, z);
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        public Vector2 anchoredPosition
        {
            // Maps straight onto localPosition's x and y; in Unity the anchored position is
            // measured from the anchors and pivot, so it equals localPosition only for some anchor
            // settings.
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;
        internal int yieldFrame;
        internal int endFrame;
        internal double until;

        internal bool Ready(bool endOfFrame)
        {
            if (done || endOfFrame != (wait is WaitForEndOfFrame))
            {
                return false;
            }
            return endOfFrame ? endFrame <= Runtime.frame : Runtime.frame > yieldFrame && wait switch
            {
                WaitForSeconds _ => Runtime.now + 1e-6 >= until,
                Coroutine c => c.done,
                AsyncOperation op => op.isDone,
                _ => true
            };
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    public static class Debug
    {
        /// <summary>A line on standard output (Console.Out, looked up each call).</summary>
        public static void Log(object message) => Console.Out.WriteLine(message?.ToString() ?? "Null");
        /// <summary>
        /// Errors go to standard output exactly like Log, with no error level; Unity logs them as
        /// errors.
        /// </summary>
        public static void LogError(object message) => Log(message);
    }

    public static class Time
    {
        public static float deltaTime => Runtime.delta;
        public static float time => (float)Runtime.now;
        public static int frameCount => Runtime.frame;
        /// <summary>
        /// Returns Runtime.now, the same value as Time.time; Unity's realtimeSinceStartup is real
        /// elapsed time, unaffected by time scale.
        /// </summary>
        public static float realtimeSinceStartup => (float)Runtime.now;
    }

    public static class Resources
    {
        /// <summary>The asset the host registered at path, or that component of a registered template; else null.</summary>
        public static T Load<T>(string path) where T : Object
        {
            Engine.assets.TryGetValue(path, out Object a);
            return a as T ?? (a is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent<T>() : null);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute
    {
    }

    internal sealed class Invocation
    {
        public MonoBehaviour owner;
        public string name;
        public MethodInfo method;
        public double due;
        public float rate;
        public bool cancelled;
    }

    internal static class Runtime
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int building;
        internal static bool inFrame;
        internal static double now;
        internal static float delta;
        internal static int frame;

        internal static MethodInfo Find(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(Object); t = t.BaseType)
                {
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }
                methods[(type, name)] = m;
            }
            return m;
        }

        internal static void Send(Component c, string message)
        {
            MethodInfo m = Find(c.GetType(), message);
            if (m != null)
            {
                Call(c, m);
            }
        }

        /// <summary>Calls game code; an exception is logged and kept in Engine.Errors, and the frame goes on.</summary>
        internal static void Call(Component target, MethodInfo m)
        {
            try
            {
                if (m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null) is IEnumerator routine && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (Exception ex)
            {
                Report(ex);
            }
        }

        internal static void Report(Exception ex)
        {
            List<Exception> errors = Engine.Errors ??= new List<Exception>();
            errors.Add(ex);
            if (errors.Count > 100)
            {
                errors.RemoveAt(0);
            }
            var stack = (ex.StackTrace ?? "").Split('\n').TakeWhile(l => !l.Contains(" System.Reflection.") && !l.Contains(" UnityEngine.Runtime."));
            Console.Out.WriteLine(ex.GetType().Name + ": " + ex.Message + Environment.NewLine + string.Join("\n", stack).TrimEnd());
        }

        internal static void Changed(GameObject go, bool was)
        {
            if (go.activeInHierarchy && !was)
            {
                go.Activate();
            }
            else if (was && !go.activeInHierarchy)
            {
                go.Deactivate();
            }
        }

        internal static void WakeAll()
        {
            foreach (GameObject go in objects.ToArray())
            {
                foreach (Component c in go.comps.ToArray())
                {
                    if (go.activeInHierarchy && !c.destroyed)
                    {
                        c.Wake();
                    }
                }
            }
        }

        internal static void Forget(Component c)
        {
            StopCoroutines(c, null);
            CancelInvoke(c, null);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception ex)
                {
                    Report(ex);
                    co.done = true;
                    return;
                }
                if (co.done || !more)
                {
                    co.stack.Pop();
                    co.done |= co.stack.Count == 0;
                }
                else if (top.Current is IEnumerator inner)
                {
                    co.stack.Push(inner);
                }
                else
                {
                    (co.wait, co.yieldFrame, co.endFrame) = (top.Current, frame, inFrame ? frame : frame + 1);
                    co.until = now + (top.Current is WaitForSeconds ws ? ws.seconds : 0);
                    return;
                }
            }
        }

        internal static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.Ready(endOfFrame))
                {
                    Step(co);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void StopCoroutines(Component owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.Where(co => co.owner == owner && (routine == null || co.root == routine)))
            {
                co.done = true;
            }
        }

        internal static void Invoke(MonoBehaviour owner, string name, float time, float rate)
        {
            MethodInfo m = Find(owner.GetType(), name);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            invokes.Add(new Invocation { owner = owner, name = name, method = m, due = now + time, rate = rate });
        }

        internal static void CancelInvoke(Component owner, string name)
        {
            foreach (Invocation i in invokes.Where(i => i.owner == owner && (name == null || i.name == name)))
            {
                i.cancelled = true;
            }
        }

        internal static void RunInvokes()
        {
            foreach (Invocation i in invokes.Where(i => !i.cancelled && now + 1e-6 >= i.due).ToList())
            {
                i.due += i.rate;
                i.cancelled = i.rate <= 0;
                Call(i.owner, i.method);
            }
            invokes.RemoveAll(i => i.cancelled);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal string sceneName;
        public string name => sceneName ?? "";
    }

    public static class SceneManager
    {
        internal static Scene active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName) => Engine.RequestLoad(sceneName);

        public static Scene GetActiveScene() => active;

        internal static void Loaded()
        {
            // Handlers always get LoadSceneMode.Single, as LoadScene here takes no mode; Unity
            // passes the mode the scene was loaded with.
            foreach (Delegate d in sceneLoaded?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    ((UnityAction<Scene, LoadSceneMode>)d)(active, LoadSceneMode.Single);
                }
                catch (Exception ex)
                {
                    Runtime.Report(ex);
                }
            }
        }

        internal static void Clear()
        {
            sceneLoaded = null;
            active = default;
        }
    }
}
