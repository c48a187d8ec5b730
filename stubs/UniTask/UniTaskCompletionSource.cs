// Stand-in for UniTask's completion sources (Cysharp.Threading.Tasks): tasks completed by hand.
using System;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        private readonly UniTaskPromise _promise = new UniTaskPromise();

        public UniTask Task => new UniTask(_promise);

        public bool TrySetResult() => _promise.TrySetResult();

        public bool TrySetCanceled(CancellationToken cancellationToken = default)
            => _promise.TrySetCanceled(cancellationToken);
    }

    /// <summary>
    /// Unlike the library's sources, neither offers TrySetException, and this one also lacks
    /// TrySetCanceled.
    /// </summary>
    public class UniTaskCompletionSource<T>
    {
        private readonly UniTaskPromise<T> _promise = new UniTaskPromise<T>();

        public UniTask<T> Task => new UniTask<T>(_promise);

        public bool TrySetResult(T result) => _promise.TrySetResult(result);
    }
}
