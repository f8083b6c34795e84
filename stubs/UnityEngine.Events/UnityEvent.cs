// Stand-in for the Unity engine (UnityEngine.Events): events holding listeners called in order.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [System.Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added from code are held here, whereas Unity's events also invoke the
        /// persistent listeners set in the inspector; this stub has none.
        /// </summary>
        protected readonly List<System.Delegate> listeners = new List<System.Delegate>();

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        protected void Add(System.Delegate call)
        {
            if (call != null)
                listeners.Add(call);
        }

        protected void Remove(System.Delegate call)
        {
            listeners.Remove(call);
        }

        // A copy, so a listener may add or remove listeners while the event runs.
        protected System.Delegate[] Snapshot()
        {
            return listeners.ToArray();
        }
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (System.Delegate d in Snapshot())
                ((UnityAction)d)();
        }
    }

    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (System.Delegate d in Snapshot())
                ((UnityAction<T0>)d)(arg0);
        }
    }
}
