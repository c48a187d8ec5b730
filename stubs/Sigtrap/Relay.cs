// Stand-in for Sigtrap.Relays (Relay, Relay<T>, Relay<T1,T2>): typed events with persistent and one-time listeners.
using System;
using System.Collections.Generic;

namespace Sigtrap.Relays
{
    /// <summary>
    /// Listener bookkeeping shared by every relay arity; dispatch walks a snapshot. Its members are those of the
    /// game's IRelayLinkBase (src/Sigtrap/Relays), which this assembly cannot see (BindListener is left out).
    /// </summary>
    public abstract class RelayBase<TDelegate> where TDelegate : class
    {
        private readonly List<TDelegate> _listeners = new List<TDelegate>();
        private readonly List<TDelegate> _onceListeners = new List<TDelegate>();
        private TDelegate[] _snapshot;

        public bool AddListener(TDelegate listener, bool allowDuplicates = false)
        {
            if (listener == null || (!allowDuplicates && _listeners.Contains(listener)))
                return false;
            _listeners.Add(listener);
            _snapshot = null;
            return true;
        }

        public bool AddOnce(TDelegate listener, bool allowDuplicates = false)
        {
            if (listener == null || (!allowDuplicates && _onceListeners.Contains(listener)))
                return false;
            _onceListeners.Add(listener);
            return true;
        }

        public bool RemoveListener(TDelegate listener)
        {
            if (!_listeners.Remove(listener))
                return false;
            _snapshot = null;
            return true;
        }

        public void RemoveAll(bool removePersistentListeners = true, bool removeOneTimeListeners = true)
        {
            if (removePersistentListeners)
            {
                _listeners.Clear();
                _snapshot = null;
            }
            if (removeOneTimeListeners)
                _onceListeners.Clear();
        }

        /// <summary>
        /// Persistent listeners, then one-time listeners, each newest first as Sigtrap walks its lists from the end,
        /// and each from the list as it stood when the dispatch began; one-time listeners are removed before the call.
        /// </summary>
        protected void DispatchTo(Action<TDelegate> invoke)
        {
            if (_listeners.Count > 0)
            {
                var listeners = _snapshot ??= _listeners.ToArray();
                for (int i = listeners.Length - 1; i >= 0; i--)
                    invoke(listeners[i]);
            }
            if (_onceListeners.Count > 0)
            {
                var once = _onceListeners.ToArray();
                _onceListeners.Clear();
                for (int i = once.Length - 1; i >= 0; i--)
                    invoke(once[i]);
            }
        }
    }

    public class Relay : RelayBase<Action>
    {
        public void Dispatch() => DispatchTo(a => a());
    }

    public class Relay<T> : RelayBase<Action<T>>
    {
        public void Dispatch(T a1) => DispatchTo(a => a(a1));
    }

    public class Relay<T1, T2> : RelayBase<Action<T1, T2>>
    {
        public void Dispatch(T1 a1, T2 a2) => DispatchTo(a => a(a1, a2));
    }
}
