// Stand-in for the Unity engine: UnityEngine.Events (UnityAction delegates and UnityEvent).
// The events keep their listeners and call them, in the order they were added, on Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>The listener list shared by every UnityEvent: a call sees the listeners as they were when it began.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> _listeners = new List<Delegate>();

        protected void AddDelegate(Delegate p_listener)
        {
            if (p_listener != null)
                _listeners.Add(p_listener);
        }

        protected void RemoveDelegate(Delegate p_listener)
        {
            int __index = _listeners.FindIndex(l => l.Equals(p_listener));
            if (__index >= 0)
                _listeners.RemoveAt(__index);
        }

        protected Delegate[] Snapshot()
        {
            return _listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction p_call) { AddDelegate(p_call); }
        public void RemoveListener(UnityAction p_call) { RemoveDelegate(p_call); }

        public void Invoke()
        {
            foreach (var __listener in Snapshot())
                ((UnityAction)__listener)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> p_call) { AddDelegate(p_call); }
        public void RemoveListener(UnityAction<T0> p_call) { RemoveDelegate(p_call); }

        public void Invoke(T0 p_arg0)
        {
            foreach (var __listener in Snapshot())
                ((UnityAction<T0>)__listener)(p_arg0);
        }
    }
}
