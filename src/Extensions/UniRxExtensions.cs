/*
 * Subscription helpers for UniRx: collection add and remove events unwrapped to the affected item,
 * and an observable delivered as previous/current pairs.
 */
using System;
using UniRx;

namespace Extensions
{
    public static class UniRxExtensions
    {
        #region ReactiveCollection

        /// <summary>
        /// The callback is passed as state, so the lambda uses only its parameters and captures no
        /// closure.
        /// </summary>
        public static IDisposable SubscribeOnAdd<T>(this IReadOnlyReactiveCollection<T> collection, Action<T> callback)
            => collection.ObserveAdd().SubscribeWithState(callback, (eventInfo, a) => a(eventInfo.Value));

        /// <summary>
        /// The extra state, such as an owner object, is forwarded to the callback without being
        /// captured.
        /// </summary>
        public static IDisposable SubscribeOnAdd<T, TState>(this IReadOnlyReactiveCollection<T> collection, TState state, Action<T, TState> callback)
            => collection.ObserveAdd().SubscribeWithState2(callback, state, (eventInfo, a, b) => a(eventInfo.Value, b));

        public static IDisposable SubscribeOnRemove<T>(this IReadOnlyReactiveCollection<T> collection, Action<T> callback)
            => collection.ObserveRemove().SubscribeWithState(callback, (eventInfo, action) => action(eventInfo.Value));

        public static IDisposable SubscribeOnRemove<T, TState>(this IReadOnlyReactiveCollection<T> collection, TState state, Action<T, TState> callback)
            => collection.ObserveRemove().SubscribeWithState2(callback, state, (eventInfo, a, b) => a(eventInfo.Value, b));

        #endregion

        #region Observable

        public delegate void CallbackDelegate<in T>(T previous, T current);

        /// <summary>
        /// Pairwise emits nothing for the first value, so the source 1, 2, 3 gives the calls (1,2)
        /// and (2,3). Disposing the result ends the subscription.
        /// </summary>
        public static IDisposable SubscribeWithChange<T>(this IObservable<T> source, Action<T, T> callback)
            => source.Pairwise().Subscribe(pair => callback(pair.Previous, pair.Current));

        #endregion
    }
}
