// Stand-in of Unity's UnityEvent and UnityAction: runtime listeners, invoked in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        List<Delegate> listeners;
        internal void Add(Delegate d) { if (d != null) (listeners ?? (listeners = new List<Delegate>())).Add(d); }
        internal void Remove(Delegate d) { if (listeners != null) listeners.Remove(d); }
        // As Unity: the listeners present when Invoke starts are the ones called.
        internal Delegate[] Snapshot() { return listeners == null ? new Delegate[0] : listeners.ToArray(); }
        // The scene's wiring is what Unity keeps as persistent calls: the host looks a handler up by them.
        public int GetPersistentEventCount() { return listeners == null ? 0 : listeners.Count; }
        public Object GetPersistentTarget(int index) { return listeners[index].Target as Object; }
        public string GetPersistentMethodName(int index) { return listeners[index].Method.Name; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (UnityAction d in Snapshot()) d(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in Snapshot()) d(arg0); }
    }
}
