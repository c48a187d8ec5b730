// Stand-in support for UniTask (Cysharp.Threading.Tasks): the completion object behind a pending UniTask.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Completes once (result, error or cancellation). Continuations run on the thread that completes it, right
    /// away; one registered after completion runs at once. May be awaited any number of times.
    /// </summary>
    internal class UniTaskPromise
    {
        private readonly object _gate = new object();
        private List<Action> _continuations;
        private ExceptionDispatchInfo _error;
        private volatile UniTaskStatus _status;
        public bool IsCompleted => _status != UniTaskStatus.Pending;

        public bool TrySetResult() => TryComplete(UniTaskStatus.Succeeded, null);

        public bool TrySetException(Exception exception)
        {
            if (exception is OperationCanceledException)
                return TryComplete(UniTaskStatus.Canceled, ExceptionDispatchInfo.Capture(exception));
            return TryComplete(UniTaskStatus.Faulted, ExceptionDispatchInfo.Capture(exception));
        }

        public bool TrySetCanceled(CancellationToken cancellationToken = default)
            => TryComplete(UniTaskStatus.Canceled,
                ExceptionDispatchInfo.Capture(new OperationCanceledException(cancellationToken)));

        protected bool TryComplete(UniTaskStatus status, ExceptionDispatchInfo error, Action storeResult = null)
        {
            List<Action> continuations;
            lock (_gate)
            {
                if (_status != UniTaskStatus.Pending)
                    return false;
                storeResult?.Invoke();
                _error = error;
                _status = status;
                continuations = _continuations;
                _continuations = null;
            }
            if (continuations != null)
            {
                foreach (var continuation in continuations)
                    continuation();
            }
            return true;
        }

        public void OnCompleted(Action continuation)
        {
            lock (_gate)
            {
                if (_status == UniTaskStatus.Pending)
                {
                    (_continuations ??= new List<Action>()).Add(continuation);
                    return;
                }
            }
            continuation();
        }

        /// <summary>Throws the error or the OperationCanceledException the promise ended with.</summary>
        public void ThrowIfNotSucceeded()
        {
            if (_status == UniTaskStatus.Pending)
                throw new InvalidOperationException("The task has not completed yet.");
            _error?.Throw();
        }
    }

    internal sealed class UniTaskPromise<T> : UniTaskPromise
    {
        private T _result;

        public bool TrySetResult(T result) => TryComplete(UniTaskStatus.Succeeded, null, () => _result = result);

        public T GetResult()
        {
            ThrowIfNotSucceeded();
            return _result;
        }
    }
}
