// Stand-in for the Unity engine (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, ScriptableObject), not the real engine: objects, hierarchy, components and the script
// messages, written from the plug-in's calls and Unity's public documentation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's HideFlags are defined here, with Unity's values. Others, such as None,
    /// are missing.
    /// </summary>
    [Flags]
    public enum HideFlags
    {
        DontUnloadUnusedAsset = 32,
        HideAndDontSave = 61,
    }

    /// <summary>Adds the named components first when a component of this type is added.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponentAttribute : Attribute
    {
        internal readonly Type m_Type0;
        public RequireComponentAttribute(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    /// <summary>Base of every engine object: identity, name, and null when destroyed.</summary>
    public class Object
    {
        static int nextId;
        static readonly Dictionary<int, Object> live = new Dictionary<int, Object>();

        int id;
        internal bool destroyed;
        string objectName = "";

        public Object() { Register(); }

        internal void Register()
        {
            id = ++nextId;
            live[id] = this;
        }

        /// <summary>Every object not yet destroyed (a snapshot).</summary>
        internal static IEnumerable<Object> AllLive => live.Values.ToList();

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }

        public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";
        public override int GetHashCode() => id;
        public override bool Equals(object other) => (other is null || other is Object) && this == (Object)other;

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        /// <summary>Destroys the object at the end of the frame, or after t seconds.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj != null) Engine.pendingDestroys.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj) => DestroyNow(obj);

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) go.ActivationChanged(false);
                    go.MarkDestroyed();
                    go.transform.Detach();
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'.");
                    return;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        if (c.gameObject.activeInHierarchy) mb.Deactivate();
                        if (mb.awoken) Messages.Send(mb, "OnDestroy");
                    }
                    c.gameObject.components.Remove(c);
                    c.Unregister();
                    break;
                default:
                    obj.Unregister();
                    break;
            }
        }

        internal void Unregister()
        {
            destroyed = true;
            live.Remove(id);
        }

        /// <summary>Moves the object's root to the scene that outlives scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            SceneManager.MoveRoot(go.transform.root.gameObject, SceneManager.dontDestroy);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>Loaded objects of the type; components and GameObjects only when active.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            if (typeof(Component).IsAssignableFrom(typeof(T)) || typeof(T) == typeof(GameObject))
                return Engine.ActiveGameObjects().SelectMany(g => g.components.Cast<Object>().Prepend(g)).OfType<T>().ToArray();
            return AllLive.Where(o => !(o is GameObject) && !(o is Component)).OfType<T>().ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject || original is Component)
            {
                var t = Transform.Of(original);
                return Clone.Hierarchy(original, null, t.position, t.rotation, true);
            }
            return Clone.Asset(original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var t = Transform.Of(original);
            return worldPositionStays
                ? Clone.Hierarchy(original, parent, t.position, t.rotation, true)
                : Clone.Hierarchy(original, parent, t.localPosition, t.localRotation, false);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Clone.Hierarchy(original, null, position, rotation, true);
    }

    /// <summary>An asset object that holds data; Awake and OnEnable run on creation.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }

    /// <summary>A scene object: a Transform, components, children, an active state, tag and layer.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene rootScene;
        bool active = true;

        public Transform transform { get; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            SceneManager.MoveRoot(this, SceneManager.GetActiveScene());
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => transform.root.gameObject.rootScene;

        /// <summary>Activates or deactivates; OnEnable / OnDisable (and a first Awake) follow.</summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) ActivationChanged(!was);
        }

        /// <summary>Raw active flag, no messages (copies).</summary>
        internal void SetActiveRaw(bool value) => active = value;

        /// <summary>Sends Awake / OnEnable or OnDisable down the part of the hierarchy that changed.</summary>
        internal void ActivationChanged(bool nowActive)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    if (nowActive) mb.Activate();
                    else mb.Deactivate();
                }
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.active) child.gameObject.ActivationChanged(nowActive);
        }

        /// <summary>OnDestroy on the components that were awake, then the whole hierarchy is null.</summary>
        internal void MarkDestroyed()
        {
            foreach (var c in components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.awoken) Messages.Send(mb, "OnDestroy");
                c.Unregister();
            }
            Unregister();
            foreach (var child in transform.children.ToArray()) child.gameObject.MarkDestroyed();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponentAttribute r in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = AddRaw(type);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
            return c;
        }

        /// <summary>Adds a component without messages (copies).</summary>
        internal Component AddRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform.children) Collect(child.gameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components)
                        if (c is T found) return found;
            return default;
        }

        /// <summary>An active GameObject by name, or by path "a/b" ("/a/b" from a root).</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            foreach (var go in Engine.ActiveGameObjects())
            {
                var t = go.transform;
                int i = parts.Length - 1;
                while (i > 0 && t != null && t.name == parts[i] && parts[i - 1] != "") { t = t.parent; i--; }
                if (t != null && t.name == parts[i] && (i == 0 || t.parent == null)) return go;
            }
            return null;
        }

        /// <summary>
        /// Any tag string is accepted: a tag that is not defined gives null in this stub, unlike
        /// Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.ActiveGameObjects().FirstOrDefault(g => g.tag == tag);
        /// <summary>
        /// Likewise, an undefined tag gives an empty array here, where Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.ActiveGameObjects().Where(g => g.tag == tag).ToArray();
    }

    /// <summary>A part of a GameObject.</summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public bool CompareTag(string tag) => gameObject.tag == tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

        /// <summary>Stand-in hook: the frame loop calls it every frame before Update.</summary>
        internal virtual void EngineTick(float dt) { }
    }

    /// <summary>A component that can be enabled or disabled.</summary>
    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy)
                    Messages.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    /// <summary>A script: messages found by name (Awake, OnEnable, Start, Update...), coroutines and Invoke.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>First activation: Awake once, then OnEnable when enabled.</summary>
        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                Messages.Send(this, "Awake");
            }
            if (isEnabled && !destroyed) Messages.Send(this, "OnEnable");
        }

        /// <summary>Deactivation: OnDisable when enabled; coroutines and Invokes stop.</summary>
        internal void Deactivate()
        {
            if (awoken && isEnabled) Messages.Send(this, "OnDisable");
            StopAllCoroutines();
            CancelInvoke();
        }

        /// <summary>Stand-in hook: sends a message with one argument (OnTriggerStay(Collider)...).</summary>
        internal void SendMessageInternal(string methodName, object arg) => Messages.Send(this, methodName, arg);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Engine.coroutines)
                if (co.owner == this) co.done = true;
        }

        public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.Invocation(this, methodName, Time.time + time, Time.frameCount));
        public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.target == this);
    }

    /// <summary>Position, rotation and scale in a parent/child hierarchy.</summary>
    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => parentTransform;

        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;
        /// <summary>
        /// Enumeration runs over a copy of the children, so reparenting or detaching children
        /// inside a foreach still visits each original child once. Unity's enumerator reads the
        /// live child list by index, where such changes skip children.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>A direct child by name, or a path "a/b" below this one.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }

        /// <summary>Re-parents; the world pose stays unless worldPositionStays is false. Activation follows.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentTransform) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            Attach(parent);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            if (was != gameObject.activeInHierarchy) gameObject.ActivationChanged(!was);
        }

        /// <summary>Moves in the hierarchy without changing local values or sending messages.</summary>
        internal void Attach(Transform parent)
        {
            var scene = gameObject.scene;
            Detach();
            parentTransform = parent;
            if (parent != null) parent.children.Add(this);
            else SceneManager.MoveRoot(gameObject, scene);
        }

        /// <summary>Leaves the parent's children or the scene's roots.</summary>
        internal void Detach()
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            else SceneManager.Roots(gameObject.rootScene)?.Remove(gameObject);
            parentTransform = null;
        }

        internal static Transform Of(Object o) => o as Transform ?? (o as GameObject)?.transform ?? ((Component)o).transform;
    }

    /// <summary>Script messages by name, found on the runtime type (any access, inherited) and cached.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
                m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return cache[(type, name)] = m;
        }

        /// <summary>Calls the message if the type has it; an exception is logged, as the engine does.</summary>
        internal static object Send(Object target, string name, object arg = null)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }

    /// <summary>Instantiate's copy, like the engine's serializer: fields copied, references inside remapped.</summary>
    internal static class Clone
    {
        internal static T Hierarchy<T>(T original, Transform parent, Vector3 pos, Quaternion rot, bool world) where T : Object
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var src = Transform.Of(original).gameObject;
            var copy = Tree(src, map);
            copy.name = src.name + "(Clone)";
            copy.transform.Attach(parent);
            if (world) copy.transform.SetPositionAndRotation(pos, rot);
            else
            {
                copy.transform.localPosition = pos;
                copy.transform.localRotation = rot;
            }
            foreach (var (from, to) in map)
                if (from is Component && !(from is Transform)) CopyFields(from, to, typeof(Behaviour), map);
            if (copy.activeInHierarchy) copy.ActivationChanged(true);
            return (T)map[original];
        }

        static GameObject Tree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
            go.SetActiveRaw(src.activeSelf);
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components)
                if (!(c is Transform)) map[c] = go.AddRaw(c.GetType());
            foreach (var child in src.transform.children) Tree(child.gameObject, map).transform.Attach(go.transform);
            return go;
        }

        internal static T Asset<T>(T original) where T : Object
        {
            var copy = (T)RuntimeHelpers.GetUninitializedObject(original.GetType());
            copy.Register();
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [original] = copy };
            CopyFields(original, copy, typeof(Object), map);
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject)
            {
                Messages.Send(copy, "Awake");
                Messages.Send(copy, "OnEnable");
            }
            return copy;
        }

        /// <summary>Copies the instance fields declared below the type 'stop' (and enabled for behaviours).</summary>
        static void CopyFields(object from, object to, Type stop, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).isEnabled = b.isEnabled;
            // Every instance field is copied here, including private, readonly and [NonSerialized]
            // ones, and this overwrites the values the new component's constructor set. Unity's
            // Instantiate copies only serialized fields (public or [SerializeField]) and leaves
            // the rest at their constructed values.
            for (var t = from.GetType(); t != null && t != stop && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(to, Value(f.GetValue(from), map));
        }

        static object Value(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var c) ? c : o;
                case Array a:
                    if (a.GetType().GetElementType().IsValueType) return a.Clone();
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Value(a.GetValue(i), map), i);
                    return arr;
                // Only arrays, List<T> and [Serializable] classes get new copies. Other
                // references, such as a Dictionary, end up shared between the original and the
                // clone. Unity does not serialize a Dictionary, so there the clone keeps its own
                // initial value.
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in list) copy.Add(Value(item, map));
                    return copy;
            }
            var type = v.GetType();
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && !(v is Delegate))
            {
                var copy = RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(v, copy, typeof(object), map);
                return copy;
            }
            return v;
        }
    }
}
