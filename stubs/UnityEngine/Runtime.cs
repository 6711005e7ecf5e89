// Stand-in for the engine's object runtime: live objects, messages to scripts, activation, destruction and Instantiate's copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Eng
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly HashSet<Object> dying = new HashSet<Object>();
        internal static bool inFrame;

        // ---- messages: the scripts' own methods by name, any visibility, no parameters
        static readonly Dictionary<(Type, string), MethodInfo> msgs = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo Msg(Type t, string name)
        {
            if (msgs.TryGetValue((t, name), out var m)) return m;
            for (var b = t; m == null && b != null && b != typeof(Object); b = b.BaseType)
                m = b.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return msgs[(t, name)] = m;
        }
        internal static object Send(object target, string name)
        {
            var m = Msg(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        // ---- activation: Awake once when first active, OnEnable/OnDisable as enabled-and-active changes
        internal static void Attach(GameObject go, Component c)
        {
            c.go = go; go.comps.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
        }
        internal static void Sync(MonoBehaviour mb, bool active)
        {
            if (mb.dead) return;
            if (active && !mb.awoken)
            {
                mb.awoken = true; Send(mb, "Awake");
                if (mb.dead) return;
                active = mb.go.activeInHierarchy;
            }
            bool want = active && mb.enabled;
            if (want && !mb.live)
            {
                mb.live = true; Send(mb, "OnEnable");
                if (!mb.started) pendingStart.Add(mb);
            }
            else if (!want && mb.live) { mb.live = false; Send(mb, "OnDisable"); }
            if (!active) mb.StopAllCoroutines();
        }
        internal static void Reconcile(GameObject go)
        {
            if (go == null || go.dead) return;
            foreach (var c in go.comps.ToArray())
                if (c is MonoBehaviour mb && !mb.dead) Sync(mb, go.activeInHierarchy);
            foreach (var ch in go.transform.children.ToArray()) Reconcile(ch.go);
        }
        internal static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var batch = pendingStart.ToArray(); pendingStart.Clear();
                foreach (var mb in batch)
                    if (!mb.dead && mb.live && !mb.started)
                    {
                        mb.started = true;
                        if (Send(mb, "Start") is IEnumerator e) mb.StartCoroutine(e);
                    }
            }
        }

        // ---- destruction
        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o) || !dying.Add(o)) return;
            try
            {
                switch (o)
                {
                    case GameObject g:
                        foreach (var c in g.comps.ToArray()) if (c is MonoBehaviour mb) End(mb);
                        foreach (var ch in g.transform.children.ToArray()) DestroyNow(ch.go);
                        g.transform.parentT?.children.Remove(g.transform);
                        objects.Remove(g);
                        foreach (var c in g.comps) c.dead = true;
                        g.dead = true;
                        break;
                    case Transform _:
                        Debug.LogError("Destroying the transform component is not allowed.");
                        break;
                    case Component c:
                        if (c is MonoBehaviour m) End(m);
                        c.go?.comps.Remove(c);
                        c.dead = true;
                        break;
                    default:
                        // Other objects, such as a ScriptableObject, are only marked dead here.
                        // Unity also sends a ScriptableObject OnDisable and OnDestroy when it is
                        // destroyed.
                        o.dead = true;
                        break;
                }
            }
            finally { dying.Remove(o); }
        }
        static void End(MonoBehaviour mb)
        {
            if (mb.dead) return;
            mb.StopAllCoroutines();
            if (mb.live) { mb.live = false; Send(mb, "OnDisable"); }
            if (mb.awoken) Send(mb, "OnDestroy");
            behaviours.Remove(mb);
            mb.dead = true;
        }
        internal static void RunDestroys()
        {
            for (bool any = true; any;)
            {
                any = false;
                var due = pendingDestroy.FindAll(p => p.at <= Time.time);
                if (due.Count == 0) break;
                pendingDestroy.RemoveAll(p => p.at <= Time.time);
                foreach (var p in due) { DestroyNow(p.obj); any = true; }
            }
        }

        // ---- Instantiate: copy the tree, then the serialized fields with references into the tree remapped
        internal static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }
        internal static Object Clone(Object orig, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? pose)
        {
            if (!Object.Alive(orig)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var src = orig as GameObject ?? (orig as Component)?.go;
            if (src == null)
            {
                var copy = (Object)Create(orig.GetType());
                map[orig] = copy;
                CopyFields(orig, copy, map, 0);
                copy.name = orig.name + "(Clone)";
                return copy;
            }
            var root = CloneTree(src, map);
            foreach (var kv in map) if (kv.Key is Component c) CopyFields(c, kv.Value, map, 0);
            root.name = src.name + "(Clone)";
            var st = src.transform; var rt = root.transform;
            if (parent != null) { rt.parentT = parent; parent.children.Add(rt); }
            if (pose != null) { rt.position = pose.Value.pos; rt.rotation = pose.Value.rot; }
            else if (parent == null || worldStays) { rt.rotation = st.rotation; rt.position = st.position; if (parent == null) rt.ls = st.lossyScale; }
            Reconcile(root);
            return (Object)map[orig];
        }
        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name, src.transform is RectTransform) { tag = src.tag, layer = src.layer };
            g.active = src.active;
            map[src] = g; map[src.transform] = g.transform;
            for (int i = 1; i < src.comps.Count; i++)
            {
                var c = src.comps[i];
                if (c.dead) continue;
                var n = (Component)Create(c.GetType());
                Attach(g, n);
                map[c] = n;
            }
            foreach (var ch in src.transform.children)
            {
                var cg = CloneTree(ch.go, map);
                cg.transform.parentT = g.transform; g.transform.children.Add(cg.transform);
            }
            return g;
        }

        static readonly Assembly StubAsm = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> serFields = new Dictionary<Type, FieldInfo[]>();
        // The fields the engine serializes: public or [SerializeField] (every field of an engine type; plug-ins count as scripts), not [NonSerialized], of a type it can copy.
        static FieldInfo[] SerFields(Type t)
        {
            if (serFields.TryGetValue(t, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var b = t; b != null && b != typeof(object) && b != typeof(Object); b = b.BaseType)
                foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && !f.IsLiteral && Copyable(f.FieldType)
                        && (IsEngine(b) || f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        list.Add(f);
            return serFields[t] = list.ToArray();
        }
        static bool IsEngine(Type b) => b.Assembly == StubAsm && (b.Namespace ?? "").StartsWith("Unity");
        static bool Copyable(Type t)
        {
            // Any struct counts as copyable here, so Instantiate copies struct fields whole; Unity
            // serializes only structs marked [Serializable] and leaves others at their defaults in
            // the clone.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return !t.IsPointer && !t.IsByRefLike;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            // An array or List whose elements are themselves arrays or Lists passes this check and
            // is copied; Unity doesn't serialize such nested collections.
            if (t.IsArray) return t.GetArrayRank() == 1 && Copyable(t.GetElementType());
            if (IsList(t)) return Copyable(t.GetGenericArguments()[0]);
            if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            foreach (var f in SerFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }
        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return n;
            }
            if (IsList(t))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) n.Add(CopyValue(x, map, depth));
                return n;
            }
            // Plain class values nested past this depth come back null; Unity's serializer allows
            // nesting up to ten levels.
            if (depth > 7 || !Copyable(t)) return null;
            var c = Create(t);
            CopyFields(v, c, map, depth + 1);
            return c;
        }
        // An added component's serialized fields of a serializable class type are never null.
        internal static void Fill(object o, int depth)
        {
            if (depth > 7) return;
            foreach (var f in SerFields(o.GetType()))
            {
                var t = f.FieldType;
                if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || f.GetValue(o) != null) continue;
                object n;
                if (t.IsArray) n = Array.CreateInstance(t.GetElementType(), 0);
                else if (IsList(t)) n = Activator.CreateInstance(t);
                else { n = Create(t); Fill(n, depth + 1); }
                f.SetValue(o, n);
            }
        }
    }
}
