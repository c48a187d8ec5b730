// Stand-in for UniTask's static factory (Cysharp.Threading.Tasks.UniTask): waits driven by the engine's frame loop.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        public static UniTask CompletedTask => default;

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(delayTimeSpan, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming,
                cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (delayTimeSpan < TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(delayTimeSpan), "Delay does not allow minus delayTimeSpan.");
            float seconds = (float)delayTimeSpan.TotalSeconds;
            float elapsed = 0f;
            int initialFrame = Time.frameCount;
            float startRealtime = Time.realtimeSinceStartup;
            return Wait(delayTiming, cancellationToken, () =>
            {
                if (delayType == DelayType.Realtime)
                    return Time.realtimeSinceStartup - startRealtime >= seconds;
                // The frame the delay began in does not count, as in UniTask.
                if (elapsed == 0f && initialFrame == Time.frameCount)
                    return false;
                elapsed += delayType == DelayType.DeltaTime ? Time.deltaTime : Time.unscaledDeltaTime;
                return elapsed >= seconds;
            });
        }

        public static UniTask WaitForSeconds(float duration, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromSeconds(duration), ignoreTimeScale, delayTiming, cancellationToken);

        /// <summary>Completes once delayFrameCount frames have begun after the current one.</summary>
        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            if (delayFrameCount < 0)
                throw new ArgumentOutOfRangeException(nameof(delayFrameCount));
            int initialFrame = Time.frameCount;
            int counted = 0;
            return Wait(delayTiming, cancellationToken, () =>
            {
                if (counted == 0)
                {
                    if (delayFrameCount == 0)
                        return true;
                    if (initialFrame == Time.frameCount)
                        return false;
                }
                return ++counted >= delayFrameCount;
            });
        }

        /// <summary>Continues at the next pass of the timing (EndOfFrame: the end of this frame).</summary>
        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
            => Wait(timing, cancellationToken, () => true);

        /// <summary>Continues at the first pass of the timing in a later frame.</summary>
        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            int frame = Time.frameCount;
            return Wait(timing, cancellationToken, () => Time.frameCount != frame);
        }

        public static UniTask WaitForEndOfFrame(CancellationToken cancellationToken = default)
            => Yield(PlayerLoopTiming.EndOfFrame, cancellationToken);

        /// <summary>
        /// The coroutineRunner argument is ignored here: UniTask runs a coroutine on it that waits
        /// for Unity's WaitForEndOfFrame, while this stub only yields to its own EndOfFrame timing.
        /// </summary>
        public static UniTask WaitForEndOfFrame(MonoBehaviour coroutineRunner,
            CancellationToken cancellationToken = default)
            => Yield(PlayerLoopTiming.EndOfFrame, cancellationToken);

        /// <summary>Checks the predicate from the next pass on; its exception fails the task.</summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
            => Wait(timing, cancellationToken, predicate);

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
            => Wait(timing, cancellationToken, () => !predicate());

        /// <summary>Completes with the monitored value once it differs; canceled if a Unity target is destroyed.</summary>
        public static UniTask<U> WaitUntilValueChanged<T, U>(T target, Func<T, U> monitorFunction,
            PlayerLoopTiming monitorTiming = PlayerLoopTiming.Update, IEqualityComparer<U> equalityComparer = null,
            CancellationToken cancellationToken = default) where T : class
        {
            if (cancellationToken.IsCancellationRequested)
                return FromCanceled<U>(cancellationToken);
            var comparer = equalityComparer ?? EqualityComparer<U>.Default;
            var unityTarget = target as UnityEngine.Object;
            bool isUnityObject = !ReferenceEquals(unityTarget, null);
            U current = monitorFunction(target);
            var promise = new UniTaskPromise<U>();
            PlayerLoopRunner.AddAction(monitorTiming, new WaitItem(promise, cancellationToken, () =>
            {
                if (isUnityObject && unityTarget == null)
                {
                    promise.TrySetCanceled(cancellationToken);
                    return true;
                }
                U next = monitorFunction(target);
                if (comparer.Equals(current, next))
                    return false;
                promise.TrySetResult(next);
                return true;
            }));
            return new UniTask<U>(promise);
        }

        /// <summary>Completes when all have; the first error or cancellation ends it.</summary>
        public static UniTask WhenAll(params UniTask[] tasks)
        {
            if (tasks.Length == 0)
                return CompletedTask;
            var promise = new UniTaskPromise();
            int remaining = tasks.Length;
            foreach (var task in tasks)
            {
                var awaiter = task.GetAwaiter();
                awaiter.OnCompleted(() =>
                {
                    try
                    {
                        awaiter.GetResult();
                    }
                    catch (Exception e)
                    {
                        promise.TrySetException(e);
                        return;
                    }
                    if (Interlocked.Decrement(ref remaining) == 0)
                        promise.TrySetResult();
                });
            }
            return new UniTask(promise);
        }

        /// <summary>
        /// Runs the action on the thread pool. With configureAwait the awaiting code continues on the main thread, in
        /// the next frame (Engine.Post); without it, on the pool thread.
        /// </summary>
        public static UniTask RunOnThreadPool(Action action, bool configureAwait = true,
            CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
                return FromCanceled(cancellationToken);
            _ = PlayerLoopRunner.IsMainThread;
            var promise = new UniTaskPromise();
            System.Threading.Tasks.Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
                void Complete()
                {
                    if (error != null)
                        promise.TrySetException(error);
                    else
                        promise.TrySetResult();
                }
                if (configureAwait)
                    Engine.Post(Complete);
                else
                    Complete();
            });
            return new UniTask(promise);
        }

        /// <summary>Already done on the main thread; from another thread it continues in the next frame.</summary>
        public static UniTask SwitchToMainThread(CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested)
                return FromCanceled(cancellationToken);
            if (PlayerLoopRunner.IsMainThread)
                return CompletedTask;
            var promise = new UniTaskPromise();
            Engine.Post(() => promise.TrySetResult());
            return new UniTask(promise);
        }

        /// <summary>
        /// UniTask makes FromCanceled public; this stub keeps it and its generic form internal.
        /// </summary>
        internal static UniTask FromCanceled(CancellationToken cancellationToken = default)
        {
            var promise = new UniTaskPromise();
            promise.TrySetCanceled(cancellationToken);
            return new UniTask(promise);
        }

        internal static UniTask<T> FromCanceled<T>(CancellationToken cancellationToken = default)
        {
            var promise = new UniTaskPromise<T>();
            promise.TrySetCanceled(cancellationToken);
            return new UniTask<T>(promise);
        }

        /// <summary>A task that completes on the first pass of the timing where done() is true.</summary>
        private static UniTask Wait(PlayerLoopTiming timing, CancellationToken cancellationToken, Func<bool> done)
        {
            if (cancellationToken.IsCancellationRequested)
                return FromCanceled(cancellationToken);
            var promise = new UniTaskPromise();
            PlayerLoopRunner.AddAction(timing, new WaitItem(promise, cancellationToken, () =>
            {
                if (!done())
                    return false;
                promise.TrySetResult();
                return true;
            }));
            return new UniTask(promise);
        }

        /// <summary>Loop item: cancellation is noticed at the next pass; a throwing step fails the promise.</summary>
        private sealed class WaitItem : IPlayerLoopItem
        {
            private readonly UniTaskPromise _promise;
            private readonly CancellationToken _cancellationToken;
            private readonly Func<bool> _step;

            public WaitItem(UniTaskPromise promise, CancellationToken cancellationToken, Func<bool> step)
            {
                _promise = promise;
                _cancellationToken = cancellationToken;
                _step = step;
            }

            public bool MoveNext()
            {
                if (_promise.IsCompleted)
                    return false;
                if (_cancellationToken.IsCancellationRequested)
                {
                    _promise.TrySetCanceled(_cancellationToken);
                    return false;
                }
                try
                {
                    return !_step();
                }
                catch (Exception e)
                {
                    _promise.TrySetException(e);
                    return false;
                }
            }
        }
    }
}
