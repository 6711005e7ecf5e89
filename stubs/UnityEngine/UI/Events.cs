// Stand-in for the engine's UnityEvent (UnityEngine.Events): runtime listeners, called in order on Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// This stub keeps only runtime listeners; Unity also invokes the persistent ones stored in
        /// the serialized event.
        /// </summary>
        [NonSerialized] internal List<Delegate> calls = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) (calls ??= new List<Delegate>()).Add(d); }
        protected void Remove(Delegate d) => calls?.Remove(d);
        public void RemoveAllListeners() => calls?.Clear();
        protected Delegate[] Snapshot() => calls?.ToArray() ?? Array.Empty<Delegate>();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }
}
