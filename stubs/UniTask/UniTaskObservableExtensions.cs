// Stand-in for UniTask's observable bridge (Cysharp.Threading.Tasks.UniTaskObservableExtensions): await an IObservable<T>.
using System;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskObservableExtensions
    {
        /// <summary>
        /// Completes with the last value when the source completes (with the first value if useFirstValue);
        /// a source that completes empty fails with InvalidOperationException.
        /// </summary>
        public static UniTask<T> ToUniTask<T>(this IObservable<T> source, bool useFirstValue = false,
            CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
                return UniTask.FromCanceled<T>(cancellationToken);
            var promise = new UniTaskPromise<T>();
            var observer = new PromiseObserver<T>(promise, useFirstValue);
            var subscription = source.Subscribe(observer);
            CancellationTokenRegistration registration = default;
            if (cancellationToken.CanBeCanceled)
                registration = cancellationToken.Register(() =>
                {
                    subscription.Dispose();
                    promise.TrySetCanceled(cancellationToken);
                });
            promise.OnCompleted(() =>
            {
                registration.Dispose();
                subscription.Dispose();
            });
            return new UniTask<T>(promise);
        }

        private sealed class PromiseObserver<T> : IObserver<T>
        {
            private readonly UniTaskPromise<T> _promise;
            private readonly bool _useFirstValue;
            private bool _hasValue;
            private T _latest;

            public PromiseObserver(UniTaskPromise<T> promise, bool useFirstValue)
            {
                _promise = promise;
                _useFirstValue = useFirstValue;
            }

            public void OnNext(T value)
            {
                if (_useFirstValue)
                {
                    _promise.TrySetResult(value);
                    return;
                }
                _hasValue = true;
                _latest = value;
            }

            public void OnError(Exception error) => _promise.TrySetException(error);

            public void OnCompleted()
            {
                if (_hasValue)
                    _promise.TrySetResult(_latest);
                else
                    _promise.TrySetException(new InvalidOperationException("Exception: Sequence is empty"));
            }
        }
    }
}
