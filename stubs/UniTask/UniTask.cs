// Stand-in for UniTask's task types (Cysharp.Threading.Tasks): UniTask, UniTask<T>, UniTaskVoid and their awaiters.
using System;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    internal enum UniTaskStatus
    {
        Pending = 0,
        Succeeded = 1,
        Faulted = 2,
        Canceled = 3
    }

    /// <summary>An awaitable that completes on the frame loop; default(UniTask) is already completed.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        internal readonly UniTaskPromise Promise;

        internal UniTask(UniTaskPromise promise)
        {
            Promise = promise;
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTaskPromise _promise;

            public Awaiter(in UniTask task)
            {
                _promise = task.Promise;
            }

            public bool IsCompleted => _promise == null || _promise.IsCompleted;

            /// <summary>
            /// Every GetResult here reports the same outcome again; in the library, a UniTask
            /// backed by a pooled source may be awaited only once.
            /// </summary>
            public void GetResult() => _promise?.ThrowIfNotSucceeded();

            public void OnCompleted(Action continuation)
            {
                if (_promise == null)
                    continuation();
                else
                    _promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly UniTaskPromise<T> Promise;
        private readonly T _result;

        internal UniTask(UniTaskPromise<T> promise)
        {
            Promise = promise;
            _result = default;
        }

        internal UniTask(T result)
        {
            Promise = null;
            _result = result;
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask<T> _task;

            public Awaiter(in UniTask<T> task)
            {
                _task = task;
            }

            public bool IsCompleted => _task.Promise == null || _task.Promise.IsCompleted;

            public T GetResult() => _task.Promise == null ? _task._result : _task.Promise.GetResult();

            public void OnCompleted(Action continuation)
            {
                if (_task.Promise == null)
                    continuation();
                else
                    _task.Promise.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    /// <summary>Return type of fire-and-forget async methods; their errors are logged.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }
}
