// Stand-in for UniRx.ObservableExtensions (UniRx): Subscribe with delegates, as UniRx offers them.
using System;

namespace UniRx
{
    /// <summary>Without onError an error is rethrown to whoever pushed it, as UniRx does.</summary>
    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
            => source.Subscribe(new AnonymousObserver<T>(onNext, null, null));

        public static IDisposable SubscribeWithState<T, TState>(this IObservable<T> source, TState state,
            Action<T, TState> onNext)
            => source.Subscribe(new AnonymousObserver<T>(x => onNext(x, state), null, null));

        public static IDisposable SubscribeWithState2<T, TState1, TState2>(this IObservable<T> source, TState1 state1,
            TState2 state2, Action<T, TState1, TState2> onNext)
            => source.Subscribe(new AnonymousObserver<T>(x => onNext(x, state1, state2), null, null));
    }
}
