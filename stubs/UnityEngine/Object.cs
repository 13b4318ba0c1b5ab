// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour. Not the engine; written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objName;
        static int nextId;
        readonly int id = ++nextId;

        public virtual string name { get => objName; set => objName = value; }
        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool Alive(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return la == lb;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object o) => o is null ? !Alive(this) : ReferenceEquals(this, o);
        public override int GetHashCode() => id;

        public static Object Instantiate(Object original) => Engine.Instantiate(original, null, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Instantiate(original, position, rotation, null);
        public static Object Instantiate(Object original, Transform parent) => Engine.Instantiate(original, null, null, parent);
        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Instantiate(original, null, null, parent);

        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float t) { if (Alive(obj)) Engine.DestroyLater(obj, t); }
        public static void DestroyImmediate(Object obj) { if (Alive(obj)) Engine.DestroyNow(obj); }
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) { foreach (Object o in Engine.FindAll(type)) return o; return null; }
        public static T[] FindObjectsOfType<T>() where T : Object { var l = new List<T>(); foreach (Object o in Engine.FindAll(typeof(T))) l.Add((T)o); return l.ToArray(); }
        public static Object[] FindObjectsOfType(Type type) => new List<Object>(Engine.FindAll(type)).ToArray();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset;      // a prefab or a template: dormant, it and its children
        internal bool registered;
        internal bool selfActive = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false) { foreach (Type t in components) AddComponent(t); }
        internal GameObject(string name, bool asAsset)
        {
            this.name = name;
            asset = asAsset;
            components.Add(new Transform { gameObjectRef = this });
            if (!asAsset) { registered = true; Engine.objects.Add(this); }
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        internal bool InScene { get { Transform t = transform; while (t.parentRef != null) t = t.parentRef; return !t.gameObject.asset; } }
        public bool activeSelf => selfActive;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentRef) if (!t.gameObject.selfActive || t.gameObject.asset) return false;
                return true;
            }
        }
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            Engine.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(MonoBehaviour)) { Debug.LogError("Can't add a bare MonoBehaviour to " + name + ": a script derives from it."); return null; } // as Unity refuses it
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in r.types) if (GetComponent(t) == null && !t.IsAbstract) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectRef = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) { foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c; return null; }
        public Component GetComponent(string type) { foreach (Component c in components) if (!c.destroyed && c.GetType().Name == type) return c; return null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (Component c in components) if (!c.destroyed && c is T t) l.Add(t); return l.ToArray(); }
        public Component[] GetComponents(Type type) { var l = new List<Component>(); foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) l.Add(c); return l.ToArray(); }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { foreach (T t in GetComponentsInChildren<T>(includeInactive)) return t; return default; }
        public Component GetComponentInChildren(Type type) { foreach (Component c in Engine.InChildren(this, type, false)) return c; return null; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); foreach (Component c in Engine.InChildren(this, typeof(T), includeInactive)) l.Add((T)(object)c); return l.ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => new List<Component>(Engine.InChildren(this, type, includeInactive)).ToArray();
        internal bool ActiveChain { get { for (Transform t = transform; t != null; t = t.parentRef) if (!t.gameObject.selfActive) return false; return true; } }

        public void SendMessage(string method) => Engine.Send(this, method, null, false);
        public void BroadcastMessage(string method, SendMessageOptions options) => Engine.Send(this, method, null, true);

        public static GameObject Find(string name) => Engine.Find(name);
    }

    public class Component : Object
    {
        internal GameObject gameObjectRef;
        public GameObject gameObject => gameObjectRef;
        public Transform transform => gameObjectRef?.transform;
        public override string name { get => gameObjectRef?.name; set { if (gameObjectRef != null) gameObjectRef.name = value; } }
        public string tag { get => gameObjectRef.tag; set => gameObjectRef.tag = value; }
        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectRef.GetComponent(type);
        public Component GetComponent(string type) => gameObjectRef.GetComponent(type);
        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();
        public Component[] GetComponents(Type type) => gameObjectRef.GetComponents(type);
        public T GetComponentInChildren<T>() => gameObjectRef.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => gameObjectRef.GetComponentInChildren(type);
        public T[] GetComponentsInChildren<T>() => gameObjectRef.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObjectRef.GetComponentsInChildren(type, includeInactive);
    }

    public class Behaviour : Component
    {
        bool enabledSelf = true;
        public bool enabled
        {
            get => enabledSelf;
            set { if (enabledSelf == value) return; enabledSelf = value; Engine.Sync(this); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started, filled;
        internal readonly List<Coroutine> routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Start(this, routine);
        public Coroutine StartCoroutine(string method) => StartCoroutine(method, null);
        public Coroutine StartCoroutine(string method, object value)
        {
            var m = Engine.FindMethod(GetType(), method, value == null ? 0 : 1);
            return Engine.Start(this, (IEnumerator)m.Invoke(this, value == null ? null : new[] { value }));
        }
        public void StopAllCoroutines() { foreach (Coroutine c in routines.ToArray()) c.Stop(); }

        public void Invoke(string method, float time) => Engine.AddTimer(this, method, time);
        public void CancelInvoke() => Engine.timers.RemoveAll(t => ReferenceEquals(t.owner, this));
        public void CancelInvoke(string method) => Engine.timers.RemoveAll(t => ReferenceEquals(t.owner, this) && t.method == method);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type[] types;
        public RequireComponent(Type t) { types = new[] { t }; }
        public RequireComponent(Type t, Type t2) { types = new[] { t, t2 }; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
}
