// Stand-in for UniTask's async method builders (Cysharp.Threading.Tasks.CompilerServices): run `async UniTask` methods.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    /// <summary>Holds the boxed state machine of a suspended async method; MoveNext resumes it.</summary>
    internal sealed class StateMachineBox<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine StateMachine;
        public readonly Action MoveNext;

        public StateMachineBox()
        {
            MoveNext = Run;
        }

        private void Run() => StateMachine.MoveNext();
    }

    internal static class BuilderHelper
    {
        /// <summary>
        /// Boxes the state machine on its first suspension. The builder's own fields are set before the copy, so the
        /// boxed copy shares the promise and the box.
        /// </summary>
        public static Action GetContinuation<TStateMachine>(ref object box, ref TStateMachine stateMachine)
            where TStateMachine : IAsyncStateMachine
        {
            if (box is StateMachineBox<TStateMachine> existing)
                return existing.MoveNext;
            var created = new StateMachineBox<TStateMachine>();
            box = created;
            created.StateMachine = stateMachine;
            return created.MoveNext;
        }
    }

    /// <summary>
    /// UniTask's builder boxes the state machine into a pooled runner that is also the task's
    /// source, while this stub allocates a new promise and box for each call that suspends and
    /// never pools them.
    /// </summary>
    public struct AsyncUniTaskMethodBuilder
    {
        private UniTaskPromise _promise;
        private object _box;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task => new UniTask(_promise);

        public void SetException(Exception exception)
        {
            _promise ??= new UniTaskPromise();
            _promise.TrySetException(exception);
        }

        public void SetResult() => _promise?.TrySetResult();

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new UniTaskPromise();
            awaiter.OnCompleted(BuilderHelper.GetContinuation(ref _box, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new UniTaskPromise();
            awaiter.UnsafeOnCompleted(BuilderHelper.GetContinuation(ref _box, ref stateMachine));
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private UniTaskPromise<T> _promise;
        private object _box;
        private T _result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task => _promise != null ? new UniTask<T>(_promise) : new UniTask<T>(_result);

        public void SetException(Exception exception)
        {
            _promise ??= new UniTaskPromise<T>();
            _promise.TrySetException(exception);
        }

        public void SetResult(T result)
        {
            if (_promise == null)
                _result = result;
            else
                _promise.TrySetResult(result);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new UniTaskPromise<T>();
            awaiter.OnCompleted(BuilderHelper.GetContinuation(ref _box, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new UniTaskPromise<T>();
            awaiter.UnsafeOnCompleted(BuilderHelper.GetContinuation(ref _box, ref stateMachine));
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }
    }

    /// <summary>Builder of `async UniTaskVoid`: nobody awaits, so an error other than cancellation is logged.</summary>
    public struct AsyncUniTaskVoidMethodBuilder
    {
        private object _box;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void SetException(Exception exception) => UniTaskScheduler.PublishUnobservedTaskException(exception);

        public void SetResult()
        {
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(BuilderHelper.GetContinuation(ref _box, ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(BuilderHelper.GetContinuation(ref _box, ref stateMachine));

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
            => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }
    }
}
