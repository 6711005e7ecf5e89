// Stand-in for the engine's GameObject and Component: components, activation, tags and layers, lookups over the hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> comps = new List<Component>();
        [NonSerialized] internal bool dontDestroy, asset;
        internal bool active = true;
        string tagName = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)))
        {
            foreach (var t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            var tr = rect ? new RectTransform() : new Transform();
            tr.go = this;
            comps.Add(tr);
            Eng.objects.Add(this);
        }

        public Transform transform => (Transform)comps[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted here; Unity throws a UnityException when a tag not defined in the
        /// project's tag list is assigned.
        /// </summary>
        public string tag { get => tagName; set => tagName = value; }
        public bool CompareTag(string t) => tagName == t;
        public bool activeSelf => active;
        public bool activeInHierarchy
        {
            get
            {
                if (dead || !active) return false;
                var p = transform.parent;
                return p == null ? !asset : p.gameObject.activeInHierarchy;
            }
        }
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Eng.Reconcile(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return transform is RectTransform r ? r : transform.ToRect();
            if (type == typeof(Transform)) return transform;
            // Only each attribute's first required type is added; Unity's RequireComponent can
            // name up to three types and adds each missing one.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Eng.Fill(c, 0);
            Eng.Attach(this, c);
            if (c is MonoBehaviour mb) Eng.Sync(mb, activeInHierarchy);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c) && !c.dead) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => comps.Where(c => c is T && !c.dead).Cast<T>().ToArray();

        internal IEnumerable<Component> Below(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in comps.ToArray()) if (!c.dead) yield return c;
            foreach (var ch in transform.children.ToArray())
                foreach (var c in ch.gameObject.Below(includeInactive)) yield return c;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => Below(includeInactive).OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Below(includeInactive).OfType<T>().ToArray();

    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name ?? base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.CompareTag(t);
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public bool TryGetComponent<T>(out T c) => go.TryGetComponent(out c);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; if (this is MonoBehaviour mb && go != null) Eng.Sync(mb, go.activeInHierarchy); }
        }
        public bool isActiveAndEnabled => on && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, live, started;

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            if (routine == null) return null;
            if (go == null || !go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Eng.coroutines.Add(c);
            c.Step();
            return c;
        }
        /// <summary>
        /// Internal in this stub, so game scripts can't call it; Unity's StopAllCoroutines is
        /// public.
        /// </summary>
        internal void StopAllCoroutines() { foreach (var c in Eng.coroutines) if (c.owner == this) c.done = true; }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) => this.seconds = seconds; }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Starts done here, so a coroutine that yields one resumes on the next frame; Unity's
        /// operations report false until their work completes.
        /// </summary>
        public bool isDone { get; internal set; } = true;
    }

    // One running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits on.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<System.Collections.IEnumerator> stack = new Stack<System.Collections.IEnumerator>();
        internal bool done;
        object wait; float resumeAt; int readyFrame;

        internal Coroutine(MonoBehaviour owner, System.Collections.IEnumerator root) { this.owner = owner; stack.Push(root); }

        internal bool Ready()
        {
            if (done || Time.frameCount < readyFrame) return false;
            switch (wait)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case Coroutine c: return c.done;
                case AsyncOperation a: return a.isDone;
                // Any other yielded value, null included, resumes on the next frame's pass after
                // Update; in Unity, WaitForFixedUpdate and WaitForEndOfFrame resume at their own
                // points in the frame instead.
                default: return true;
            }
        }

        internal void Step()
        {
            while (!done)
            {
                var e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); done = true; return; }
                if (done) return;
                if (!more) { stack.Pop(); if (stack.Count == 0) { done = true; return; } continue; }
                var y = e.Current;
                if (y is System.Collections.IEnumerator inner) { stack.Push(inner); continue; }
                wait = y;
                readyFrame = Time.frameCount + 1;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }
}
