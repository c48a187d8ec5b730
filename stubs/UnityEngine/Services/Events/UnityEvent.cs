// Stand-in for UnityEngine.Events.UnityEvent and UnityAction (Unity engine): runtime listeners called in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized data: Instantiate and JsonUtility leave them behind, as in Unity.
        [NonSerialized]
        private List<Delegate> _listeners;

        private protected void Add(Delegate listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("call");
            }
            (_listeners ??= new List<Delegate>()).Add(listener);
        }

        private protected void Remove(Delegate listener)
        {
            if (_listeners == null || listener == null)
            {
                return;
            }
            _listeners.RemoveAll(l => l.Equals(listener));
        }

        public void RemoveAllListeners()
        {
            _listeners?.Clear();
        }

        // A snapshot, so listeners may add or remove listeners while the event runs.
        private protected Delegate[] Listeners() => _listeners == null || _listeners.Count == 0 ? Array.Empty<Delegate>() : _listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (Delegate listener in Listeners())
            {
                ((UnityAction)listener)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate listener in Listeners())
            {
                ((UnityAction<T0>)listener)(arg0);
            }
        }
    }
}
