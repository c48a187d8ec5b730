/*
 * Declares a generic flag set over T with Set, Clear and Has queries, plus callbacks on set, clear
 * or change, optionally fired once, each returning an IDisposable subscription handle.
 */
using System;

namespace AI.Agents
{
    public interface IFlagsContainer<T>
    {
        IDisposable OnSet(T flag, Action callback, bool once = false);
        IDisposable OnClear(T flag, Action callback, bool once = false);
        IDisposable OnChanged(T flag, FlagsContainer<T>.OnChangedDelegate callback, bool once = false);
        void Set(T flag);
        void TryClear(T flag);
        void Clear(T flag);
        bool Has(params T[] flags);
        bool HasAny(params T[] flags);
        void Reset();
    }
}
