// Stand-in for the Unity engine (UnityEngine): the object registry, messages, Instantiate, Destroy, coroutines and Invoke timers behind the frame loop. Not the engine; written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly List<IEnumerator> stack = new List<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int frame = -1;
        internal bool done;
        internal void Stop() { done = true; owner.routines.Remove(this); }
    }

    internal sealed class Timer { public MonoBehaviour owner; public string method; public float at; }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Timer> timers = new List<Timer>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        internal static readonly HashSet<Type> prefabHolders = new HashSet<Type>();
        internal static int building;
        static readonly List<Type> fillPath = new List<Type>();
        internal static readonly List<(MonoBehaviour, FieldInfo, Object)> built = new List<(MonoBehaviour, FieldInfo, Object)>();

        // After a scene build: placeholders whose field the builder set itself go.
        internal static void DropReplaced()
        {
            foreach ((MonoBehaviour mb, FieldInfo f, Object value) in built)
                if (!ReferenceEquals(f.GetValue(mb), value)) DestroyNow((value as Component)?.gameObject ?? value);
            built.Clear();
        }
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Assembly stubs = typeof(Engine).Assembly;
        const BindingFlags All = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(All))
                    if (m.Name == name && (args < 0 || m.GetParameters().Length == args)) { found = m; break; }
            return methods[(type, name, args)] = found;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static void Message(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m == null) return;
            object r = Call(mb, m, null);
            if (r is IEnumerator e && !mb.destroyed) Start(mb, e);
        }

        internal static void Send(GameObject go, string name, object value, bool down)
        {
            var targets = new List<GameObject> { go };
            if (down) for (int i = 0; i < targets.Count; i++) foreach (Transform c in targets[i].transform.children) if (c.gameObject.activeInHierarchy) targets.Add(c.gameObject);
            foreach (GameObject g in targets)
                foreach (Component c in g.components.ToArray())
                {
                    if (!(c is MonoBehaviour) || c.destroyed) continue;
                    MethodInfo m = FindMethod(c.GetType(), name, 1);
                    if (m != null) { Call(c, m, new[] { value }); continue; }
                    m = FindMethod(c.GetType(), name, 0);
                    if (m != null) Call(c, m, null);
                }
        }

        // ---- lifecycle ----
        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            Fill(mb);
            Sync(mb);
        }

        internal static void Sync(GameObject go)
        {
            if (building > 0 || go.destroyed) return;
            foreach (Component c in go.components.ToArray()) Sync(c);
            foreach (Transform t in go.transform.children.ToArray()) Sync(t.gameObject);
        }

        internal static void Sync(Component c)
        {
            if (building > 0 || !(c is MonoBehaviour mb) || mb.destroyed) return;
            bool active = mb.gameObject.activeInHierarchy;
            if (active && !mb.awoken) { mb.awoken = true; Message(mb, "Awake"); if (mb.destroyed) return; active = mb.gameObject.activeInHierarchy; }
            bool want = active && mb.enabled;
            if (want && !mb.onEnabled) { mb.onEnabled = true; Message(mb, "OnEnable"); }
            else if (!want && mb.onEnabled) { mb.onEnabled = false; Message(mb, "OnDisable"); }
            if (!active) mb.StopAllCoroutines();
        }

        internal static void Register(GameObject go)
        {
            if (!go.registered && go.InScene) { go.registered = true; objects.Add(go); }
            foreach (Transform t in go.transform.children) Register(t.gameObject);
        }

        internal static void Reparented(GameObject go) { Register(go); Sync(go); }

        // ---- placeholders for serialized fields never set (no scenes, no prefabs) ----
        static bool Serialized(FieldInfo f) =>
            !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        internal static void Fill(MonoBehaviour mb)
        {
            if (mb.filled) return;
            mb.filled = true;
            Type type = mb.GetType();
            fillPath.Add(type);
            bool holder = false;
            foreach (Type h in prefabHolders) if (h.IsAssignableFrom(type)) holder = true;
            try
            {
                for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    if (t.Assembly == stubs && t.Namespace == "UnityEngine") continue; // tk2d widgets hold their parts, as their prefabs do
                    foreach (FieldInfo f in t.GetFields(All))
                    {
                        Type ft = f.FieldType;
                        // Unity serializes an unset array or list as an empty one, never null.
                        if (Serialized(f) && (ft.IsArray || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) && f.GetValue(mb) == null)
                            f.SetValue(mb, ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft));
                        if (!Serialized(f) || !typeof(Object).IsAssignableFrom(ft) || ft.IsAbstract || fillPath.Contains(ft) || f.GetValue(mb) != null
                            || ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null) continue;
                        // A prefab holder's fields are prefabs (its Transforms are scene containers); a field named
                        // "...Prefab" elsewhere is a dormant template under its owner; anything else is a live child.
                        bool holderPrefab = holder && ft != typeof(Transform);
                        bool template = !holderPrefab && f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
                        Object value;
                        if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
                        {
                            var go = new GameObject(f.Name, true);
                            if (!holderPrefab)
                            {
                                go.asset = template;
                                go.transform.parentRef = mb.transform;
                                mb.transform.children.Add(go.transform);
                                Register(go);
                            }
                            value = ft == typeof(GameObject) ? go : ft == typeof(Transform) ? go.transform : go.AddComponent(ft);
                        }
                        else
                        {
                            value = (Object)Activator.CreateInstance(ft, true);
                            value.name = f.Name;
                        }
                        f.SetValue(mb, value);
                        if (building > 0) built.Add((mb, f, value));
                    }
                }
            }
            finally { fillPath.RemoveAt(fillPath.Count - 1); }
        }

        // ---- Instantiate ----
        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, typeof(Object), new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                copy.name = original.name;
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(src, null, map);
            root.name = src.name + "(Clone)";
            foreach (KeyValuePair<object, object> p in new List<KeyValuePair<object, object>>(map))
                if (p.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, (Component)p.Value, typeof(Component), map);
                    if (c is MonoBehaviour mb) ((MonoBehaviour)p.Value).filled = mb.filled;
                }
            Transform rt = root.transform;
            if (parent != null) { rt.parentRef = parent; parent.children.Add(rt); }
            if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
            foreach (object o in new List<object>(map.Values)) if (o is MonoBehaviour mb) Fill(mb);
            root.asset = false;
            Register(root);
            Sync(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name, true) { tag = src.tag, layer = src.layer, selfActive = src.selfActive };
            map[src] = g;
            Transform st = src.transform, gt = g.transform;
            map[st] = gt;
            gt.localPosition = st.localPosition; gt.localRotation = st.localRotation; gt.localScale = st.localScale;
            if (parent != null) { g.asset = src.asset; gt.parentRef = parent; parent.children.Add(gt); }
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObjectRef = g;
                g.components.Add(n);
                map[c] = n;
            }
            foreach (Transform t in st.children) if (!t.destroyed) CloneTree(t.gameObject, gt, map);
            return g;
        }

        static void CopyFields(object src, object dst, Type stop, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != stop && t != null; t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour)) continue;
                foreach (FieldInfo f in t.GetFields(All))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsInitOnly) continue;
                    if (t.Assembly != stubs && !(Serialized(f) && Copyable(f.FieldType))) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map, 0));
                }
            }
        }

        static bool Copyable(Type t) => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsArray
            || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) || t.IsDefined(typeof(SerializableAttribute), false);

        static object Remap(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object) return map.TryGetValue(v, out object n) ? n : v;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map, depth), i);
                return copy;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in l) copy.Add(Remap(e, map, depth));
                return copy;
            }
            if (depth < 8 && v.GetType().IsDefined(typeof(SerializableAttribute), false) && v.GetType().Assembly != stubs && v.GetType().GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(v.GetType());
                for (Type t = v.GetType(); t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(All)) if (!f.IsInitOnly) f.SetValue(copy, Remap(f.GetValue(v), map, depth + 1));
                return copy;
            }
            return v;
        }

        // ---- Destroy ----
        internal static void DestroyLater(Object obj, float t) => doomed.Add(new KeyValuePair<Object, float>(obj, t <= 0 ? 0 : Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject> { go };
                for (int i = 0; i < all.Count; i++) foreach (Transform t in all[i].transform.children) all.Add(t.gameObject);
                foreach (GameObject g in all) foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour mb && mb.onEnabled) { mb.onEnabled = false; Message(mb, "OnDisable"); }
                foreach (GameObject g in all) foreach (Component c in g.components.ToArray()) Kill(c);
                foreach (GameObject g in all) g.destroyed = true;
                go.transform.parentRef?.children.Remove(go.transform);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb && mb.onEnabled) { mb.onEnabled = false; Message(mb, "OnDisable"); }
                Kill(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.awoken) Message(mb, "OnDestroy");
                mb.StopAllCoroutines();
                timers.RemoveAll(t => ReferenceEquals(t.owner, mb));
            }
            c.destroyed = true;
        }

        // ---- finding ----
        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject g in objects.ToArray())
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                if (type == typeof(GameObject)) { yield return g; continue; }
                foreach (Component c in g.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static IEnumerable<Component> InChildren(GameObject go, Type type, bool includeInactive)
        {
            if (!includeInactive && !go.ActiveChain) yield break;
            foreach (Component c in go.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            foreach (Transform t in go.transform.children.ToArray())
                foreach (Component c in InChildren(t.gameObject, type, includeInactive)) yield return c;
        }

        internal static GameObject Find(string path)
        {
            string[] parts = path.TrimStart('/').Split('/');
            foreach (GameObject g in objects)
            {
                if (g.destroyed || g.name != parts[0] || !g.activeInHierarchy || (path.StartsWith("/") && g.transform.parentRef != null)) continue;
                Transform t = parts.Length == 1 ? g.transform : g.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        // ---- coroutines and timers ----
        internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine)
        {
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb };
            c.stack.Add(routine);
            mb.routines.Add(c);
            routines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.frame = Time.frameCount;
            c.wait = null;
            IEnumerator top = c.stack[c.stack.Count - 1];
            bool more;
            try { more = top.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); c.Stop(); return; }
            if (c.done) return;
            if (!more)
            {
                c.stack.RemoveAt(c.stack.Count - 1);
                if (c.stack.Count == 0) c.Stop(); else Step(c);
                return;
            }
            object y = top.Current;
            if (y is IEnumerator nested) { c.stack.Add(nested); Step(c); return; }
            if (y is WaitForSeconds ws) c.resumeAt = Time.time + ws.seconds;
            c.wait = y;
        }

        static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case WaitForSeconds _: return Time.time >= c.resumeAt;
                case WaitForEndOfFrame _: return false;
                case WWW w: return w.isDone;
                case AsyncOperation a: return a.isDone;
                case Coroutine n: return n.done;
                default: return true;
            }
        }

        internal static void RunRoutines(bool endOfFrame)
        {
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.done) continue;
                if (endOfFrame ? c.wait is WaitForEndOfFrame : c.frame != Time.frameCount && Ready(c)) Step(c);
            }
            routines.RemoveAll(c => c.done);
        }

        internal static void AddTimer(MonoBehaviour mb, string method, float time) =>
            timers.Add(new Timer { owner = mb, method = method, at = Time.time + time });

        internal static void RunTimers()
        {
            foreach (Timer t in timers.ToArray())
            {
                if (t.at > Time.time || !timers.Contains(t)) continue;
                timers.Remove(t);
                if (t.owner.destroyed) continue;
                MethodInfo m = FindMethod(t.owner.GetType(), t.method, 0);
                if (m != null) Call(t.owner, m, null);
            }
        }
    }
}
