// Stand-in for the Unity engine's UnityEvent types (the engine is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // Persistent listeners (set in the inspector; here added by the host with AddPersistentListener) are kept
    // apart from runtime ones: RemoveAllListeners leaves them, Invoke calls them first.
    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> _persistent = new List<Delegate>();
        [NonSerialized] internal List<Delegate> _runtime = new List<Delegate>();

        public int GetPersistentEventCount() => _persistent.Count;
        public void RemoveAllListeners() => _runtime.Clear();
        protected void AddRuntime(Delegate d) { if (d != null) _runtime.Add(d); }
        protected void RemoveRuntime(Delegate d) => _runtime.RemoveAll(x => x.Equals(d));
        protected void AddPersistent(Delegate d) { if (d != null) _persistent.Add(d); }
        protected Delegate[] Calls()
        {
            var all = new List<Delegate>(_persistent);
            all.AddRange(_runtime);
            return all.ToArray();
        }

        // A copy for Instantiate: persistent listeners whose target lies in the copied hierarchy point at the copy.
        internal UnityEventBase CloneRemapped(Dictionary<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var d in _persistent)
                copy._persistent.Add(d.Target != null && map.TryGetValue(d.Target, out var t) ? Delegate.CreateDelegate(d.GetType(), t, d.Method) : d);
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddRuntime(call);
        public void RemoveListener(UnityAction call) => RemoveRuntime(call);
        // Stand-in for a listener set in the inspector.
        public void AddPersistentListener(UnityAction call) => AddPersistent(call);
        public void Invoke() { foreach (UnityAction a in Calls()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddRuntime(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveRuntime(call);
        public void AddPersistentListener(UnityAction<T0> call) => AddPersistent(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Calls()) a(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddRuntime(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveRuntime(call);
        public void AddPersistentListener(UnityAction<T0, T1> call) => AddPersistent(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Calls()) a(arg0, arg1); }
    }
}
