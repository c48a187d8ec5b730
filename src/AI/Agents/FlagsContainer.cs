/*
 * Set adds a flag only once and notifies its listeners, and Clear removes it and notifies them.
 * Notify passes a change only to listeners of that flag whose OnSet matches it: true matches a
 * set, false matches a clear, and null matches both. A listener is dropped when its IDisposable is
 * disposed, or just before its first callback when Once is true. Reset clears flags one at a time,
 * so each cleared flag notifies its listeners separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AI.Agents
{
    /// <summary>
    /// A set of flags with listeners for each flag. Only the set flags are serialized, so saves
    /// hold them and the listeners start empty after a load.
    /// </summary>
    [Serializable]
    public class FlagsContainer<T> : IFlagsContainer<T>
    {
        public delegate void OnChangedDelegate(bool isSet);

        [SerializeField]
        private List<T> _flags = new List<T>();

        [NonSerialized]
        private List<Listener> _listeners;

        /// <summary>
        /// This creates the list on first use, because the field has no initializer.
        /// </summary>
        private List<Listener> Listeners => _listeners ??= new List<Listener>();

        private class Listener : IDisposable
        {
            public T Flag;
            /// <summary>
            /// True fires on set, false fires on clear, and null fires on both.
            /// </summary>
            public bool? OnSet;
            public OnChangedDelegate Callback;
            public bool Once;
            /// <summary>
            /// The list Dispose removes the listener from; disposing twice removes nothing the
            /// second time.
            /// </summary>
            public List<Listener> Owner;

            public void Dispose() => Owner.Remove(this);
        }

        public IDisposable OnSet(T flag, Action callback, bool once = false) => Listen(flag, true, _ => callback(), once);

        public IDisposable OnClear(T flag, Action callback, bool once = false) => Listen(flag, false, _ => callback(), once);

        public IDisposable OnChanged(T flag, OnChangedDelegate callback, bool once = false) => Listen(flag, null, callback, once);

        public void Set(T flag)
        {
            // A flag that is already set causes no notification, so _flags never holds duplicates.
            if (Has(flag))
            {
                return;
            }

            _flags.Add(flag);
            Notify(flag, true);
        }

        public void TryClear(T flag)
        {
            if (Has(flag))
            {
                Clear(flag);
            }
        }

        public void Clear(T flag)
        {
            // Clearing a flag that is not set only logs a warning and notifies no one; TryClear
            // avoids the warning.
            if (!_flags.Remove(flag))
            {
                Debug.LogWarning($"Flag {flag} is not set");
                return;
            }

            Notify(flag, false);
        }

        /// <summary>
        /// With no arguments Has returns true and HasAny returns false.
        /// </summary>
        public bool Has(params T[] flags) => flags.All(_flags.Contains);

        public bool HasAny(params T[] flags) => flags.Any(_flags.Contains);

        public void Reset()
        {
            // This iterates over a copy because Clear removes from _flags.
            foreach (T flag in _flags.ToList())
            {
                Clear(flag);
            }
        }

        private IDisposable Listen(T flag, bool? onSet, OnChangedDelegate callback, bool once)
        {
            var listener = new Listener { Flag = flag, OnSet = onSet, Callback = callback, Once = once, Owner = Listeners };
            Listeners.Add(listener);
            return listener;
        }

        private void Notify(T flag, bool isSet)
        {
            // This iterates over a copy because callbacks may add or dispose listeners during the
            // loop.
            foreach (Listener listener in Listeners.ToList())
            {
                // Example: Clear(X) reaches listeners of X with OnSet false or null, and skips
                // those with OnSet true.
                if (!EqualityComparer<T>.Default.Equals(listener.Flag, flag) || (listener.OnSet.HasValue && listener.OnSet != isSet))
                {
                    continue;
                }

                // The listener is removed before its callback runs, so a callback that changes the
                // same flag does not reach it again.
                if (listener.Once)
                {
                    listener.Dispose();
                }

                listener.Callback(isSet);
            }
        }
    }
}
