// Stand-in for Unity's object and component model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform, RectTransform) and its frame loop. Time.RunFrame is the one
// member Unity lacks: the host calls it to run one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        private static int _nextId;
        private static readonly List<Object> PendingDestroy = new List<Object>();
        private int _id = ++_nextId;
        private string _name = "";
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
        public override int GetHashCode() => _id;

        public static void Destroy(Object obj)
        {
            if (!(obj is null) && !obj.destroyed && !PendingDestroy.Contains(obj)) PendingDestroy.Add(obj);
        }

        /// <summary>
        /// Does nothing here, where Unity keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only attached components are searched, so FindObjectsOfType<GameObject>() gives an
            // empty array here, where Unity returns the active GameObjects.
            return Scene.Components.OfType<T>()
                .Where(c => !c.destroyed && (!(c is Component comp) || comp.gameObject.activeInHierarchy))
                .ToArray();
        }

        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform._parent = null;
            copy.transform.SetParent(parent, false);
            // Fields that point into the copied hierarchy are pointed at the copies; runtime
            // listeners of events are not copied, as in Unity.
            foreach (Object clone in map.Values)
            {
                for (Type t = clone.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = f.GetValue(clone);
                        if (value is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(clone, mapped);
                        else if (value is Events.UnityEventBase) f.SetValue(clone, Activator.CreateInstance(value.GetType()));
                    }
                }
            }
            foreach (MonoBehaviour b in map.Values.OfType<MonoBehaviour>().ToList()) b.Wake();
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source);
            map[source] = copy;
            foreach (Component c in source.components)
            {
                // MemberwiseClone copies every field, private ones too, and leaves List or array
                // fields shared by original and copy; Unity copies serialized fields only, into
                // new collections.
                var clone = (Component)c.MemberwiseClone();
                clone._id = ++_nextId;
                clone.gameObject = copy;
                if (clone is MonoBehaviour b) b.ResetLifecycle();
                copy.Attach(clone);
                map[c] = clone;
            }
            copy.transform._children = new List<Transform>();
            foreach (Transform child in source.transform._children)
            {
                Transform childCopy = CloneTree(child.gameObject, map).transform;
                childCopy._parent = copy.transform;
                copy.transform._children.Add(childCopy);
            }
            return copy;
        }

        internal static void FlushDestroys()
        {
            while (PendingDestroy.Count > 0)
            {
                Object obj = PendingDestroy[0];
                PendingDestroy.RemoveAt(0);
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow() => destroyed = true;
    }

    /// <summary>
    /// The one scene: every component ever attached and not yet destroyed, in creation order.
    /// </summary>
    internal static class Scene
    {
        internal static readonly List<Component> Components = new List<Component>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Calls a Unity message (Awake, Update, ...) found by name at any access level; an
        /// exception is logged and the frame goes on, as in Unity.
        /// </summary>
        internal static void Send(Component target, string message)
        {
            Type type = target.GetType();
            if (!Messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                // A Start declared as IEnumerator is invoked but never stepped, so none of its
                // body runs, where Unity runs it as a coroutine.
                method.Invoke(target, null);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogError(ex.InnerException);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;

        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            Attach(transform);
            foreach (Type t in components)
            {
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
            }
        }

        // Used by Instantiate: the copy gets its components from the original.
        internal GameObject(GameObject original)
        {
            name = original.name;
            _active = original._active;
        }

        internal void Attach(Component c)
        {
            if (c is Transform t) transform = t;
            components.Add(c);
            Scene.Components.Add(c);
        }

        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool wasActive = activeInHierarchy;
            _active = value;
            if (wasActive == activeInHierarchy) return;
            foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (b.enabled && b.gameObject.activeInHierarchy == value) Scene.Send(b, value ? "OnEnable" : "OnDisable");
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Attach(c);
            if (c is MonoBehaviour b) b.Wake();
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t._parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
            foreach (Transform child in go.transform._children) Collect(child.gameObject, includeInactive, found);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform._children.ToList()) child.gameObject.DestroyNow();
            foreach (Component c in components.ToList()) c.DestroyNow();
            transform._parent?._children.Remove(transform);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Only OnDestroy is sent; Unity first sends OnDisable to an enabled behaviour on an
            // active GameObject.
            if (this is MonoBehaviour b && b.awoken) Scene.Send(this, "OnDestroy");
            gameObject.components.Remove(this);
            Scene.Components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour && gameObject.activeInHierarchy) Scene.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => _enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal float wakeAt;
        internal int yieldedFrame;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        private List<Coroutine> _routines = new List<Coroutine>();

        internal void ResetLifecycle()
        {
            awoken = started = false;
            _routines = new List<Coroutine>();
        }

        // Awake, then OnEnable, at once, as AddComponent and Instantiate do in Unity.
        internal void Wake()
        {
            awoken = true;
            // Awake runs here even on an inactive GameObject, where Unity holds Awake back until
            // the object first becomes active.
            Scene.Send(this, "Awake");
            if (enabled && gameObject.activeInHierarchy) Scene.Send(this, "OnEnable");
        }

        /// <summary>
        /// Runs the routine up to its first yield now; Time.RunFrame resumes it in later frames.
        /// A destroyed behaviour throws, as Unity does.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // An inactive GameObject is not checked, where Unity refuses to start a coroutine on
            // it and logs an error.
            if (destroyed) throw new NullReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
            var co = new Coroutine { routine = routine };
            Step(co);
            return co;
        }

        private void Step(Coroutine co)
        {
            if (!co.routine.MoveNext())
            {
                _routines.Remove(co);
                return;
            }
            // Any yielded value but WaitForSeconds waits one frame, a yielded Coroutine or
            // IEnumerator too, where Unity waits until a yielded coroutine has finished.
            co.wakeAt = Time.time + (co.routine.Current is WaitForSeconds w ? w.seconds : 0f);
            co.yieldedFrame = Time.frameCount;
            if (!_routines.Contains(co)) _routines.Add(co);
        }

        internal void ResumeCoroutines()
        {
            foreach (Coroutine co in _routines.ToList())
            {
                if (co.yieldedFrame < Time.frameCount && Time.time >= co.wakeAt - 0.0001f) Step(co);
            }
        }
    }

    public class Transform : Component
    {
        internal Transform _parent;
        internal List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            // World position here is the sum of local positions up the chain, where Unity also
            // applies each parent's rotation and scale.
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);
            if (worldPositionStays) position = world;
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current._children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Insert(Mathf.Clamp(index, 0, _parent._children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        /// <summary>
        /// Size is sizeDelta alone, as in Unity only when anchorMin equals anchorMax. E.g. pivot
        /// (0.5, 0.5) and sizeDelta (100, 100) give a 100 by 100 rect at (-50, -50).
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public static class Time
    {
        private static float _fixedAccumulator;

        public static float deltaTime { get; private set; }
        public static float fixedDeltaTime { get; private set; } = 0.02f;
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>
        /// Runs one frame of the given length: Start once before a component's first Update, then
        /// FixedUpdate (per 0.02 s step), Update, coroutines, LateUpdate and the frame's Destroys.
        /// </summary>
        public static void RunFrame(float seconds)
        {
            deltaTime = unscaledDeltaTime = seconds;
            time += seconds;
            timeSinceLevelLoad += seconds;
            frameCount++;
            List<MonoBehaviour> live = Scene.Components.OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToList();
            foreach (MonoBehaviour b in live.Where(b => !b.started))
            {
                b.started = true;
                Scene.Send(b, "Start");
            }
            // No cap on catch-up steps: RunFrame(1f) sends FixedUpdate 50 times, where Unity
            // limits a frame's steps through Time.maximumDeltaTime.
            for (_fixedAccumulator += seconds; _fixedAccumulator >= fixedDeltaTime - 0.0001f; _fixedAccumulator -= fixedDeltaTime)
            {
                // Time.deltaTime keeps the frame's length inside FixedUpdate, where Unity returns
                // fixedDeltaTime there.
                Each(live, b => Scene.Send(b, "FixedUpdate"));
            }
            Each(live, b => Scene.Send(b, "Update"));
            // Disabling a behaviour pauses its coroutines here, and deactivating its GameObject
            // pauses rather than stops them; Unity keeps the former running and stops the latter.
            Each(live, b => b.ResumeCoroutines());
            Each(live, b => Scene.Send(b, "LateUpdate"));
            Object.FlushDestroys();
        }

        private static void Each(List<MonoBehaviour> live, Action<MonoBehaviour> run)
        {
            foreach (MonoBehaviour b in live)
            {
                if (b.isActiveAndEnabled) run(b);
            }
        }
    }
}
