// Stand-in for UniTask's extension methods (Cysharp.Threading.Tasks): Forget, cancellation helpers, conversions.
using System;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        /// <summary>Lets the task run unobserved; its error is logged, a cancellation is not.</summary>
        public static void Forget(this UniTask task)
        {
            var awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted)
                Observe(awaiter);
            else
                awaiter.OnCompleted(() => Observe(awaiter));
        }

        /// <summary>Completes with true instead of throwing when the task is canceled.</summary>
        public static async UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            try
            {
                await task;
                return false;
            }
            catch (OperationCanceledException)
            {
                return true;
            }
        }

        /// <summary>Ends as canceled when the token fires first; the task itself goes on.</summary>
        public static UniTask AttachExternalCancellation(this UniTask task, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled)
                return task;
            if (cancellationToken.IsCancellationRequested)
                return UniTask.FromCanceled(cancellationToken);
            var awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted)
                return task;
            var promise = new UniTaskPromise();
            var registration = cancellationToken.Register(() => promise.TrySetCanceled(cancellationToken));
            awaiter.OnCompleted(() =>
            {
                registration.Dispose();
                try
                {
                    awaiter.GetResult();
                    promise.TrySetResult();
                }
                catch (Exception e)
                {
                    promise.TrySetException(e);
                }
            });
            return new UniTask(promise);
        }

        /// <summary>Completes when the operation is done, reporting its progress on each update.</summary>
        public static UniTask ToUniTask(this AsyncOperation asyncOperation, IProgress<float> progress = null,
            PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (asyncOperation == null)
                throw new ArgumentNullException(nameof(asyncOperation));
            if (cancellationToken.IsCancellationRequested)
                return UniTask.FromCanceled(cancellationToken);
            if (asyncOperation.isDone)
                return UniTask.CompletedTask;
            var promise = new UniTaskPromise();
            PlayerLoopRunner.AddAction(timing, new AsyncOperationItem(asyncOperation, progress, promise, cancellationToken));
            return new UniTask(promise);
        }

        private static void Observe(UniTask.Awaiter awaiter)
        {
            try
            {
                awaiter.GetResult();
            }
            catch (Exception e)
            {
                UniTaskScheduler.PublishUnobservedTaskException(e);
            }
        }

        private sealed class AsyncOperationItem : IPlayerLoopItem
        {
            private readonly AsyncOperation _operation;
            private readonly IProgress<float> _progress;
            private readonly UniTaskPromise _promise;
            private readonly CancellationToken _cancellationToken;

            public AsyncOperationItem(AsyncOperation operation, IProgress<float> progress, UniTaskPromise promise,
                CancellationToken cancellationToken)
            {
                _operation = operation;
                _progress = progress;
                _promise = promise;
                _cancellationToken = cancellationToken;
            }

            public bool MoveNext()
            {
                if (_cancellationToken.IsCancellationRequested)
                {
                    _promise.TrySetCanceled(_cancellationToken);
                    return false;
                }
                _progress?.Report(_operation.progress);
                if (!_operation.isDone)
                    return true;
                _promise.TrySetResult();
                return false;
            }
        }
    }
}
