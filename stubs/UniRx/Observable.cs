// Stand-in for UniRx.Observable (UniRx): the factories and operators the game uses, run on the engine's frame loop.
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks.Internal;
using UnityEngine;

namespace UniRx
{
    public static class Observable
    {
        /// <summary>Pushes 0, 1, 2... once per engine update, starting with the next update pass.</summary>
        public static IObservable<long> EveryUpdate()
            => new AnonymousObservable<long>(observer =>
            {
                long count = 0;
                return FrameLoop.Add(() =>
                {
                    observer.OnNext(count++);
                    return true;
                });
            });

        /// <summary>Pushes 0 once dueTime of game time (scaled) has passed, then completes.</summary>
        public static IObservable<long> Timer(TimeSpan dueTime)
            => new AnonymousObservable<long>(observer =>
            {
                float due = (float)dueTime.TotalSeconds;
                float elapsed = 0f;
                return FrameLoop.Add(() =>
                {
                    elapsed += Time.deltaTime;
                    if (elapsed < due)
                        return true;
                    observer.OnNext(0L);
                    observer.OnCompleted();
                    return false;
                });
            });

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
            => Operator<T, T>(source, (observer, value) =>
            {
                if (Call(predicate, value))
                    observer.OnNext(value);
                return true;
            });

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
            => Operator<T, TR>(source, (observer, value) =>
            {
                observer.OnNext(Call(selector, value));
                return true;
            });

        public static IObservable<T> Skip<T>(this IObservable<T> source, int count)
            => new AnonymousObservable<T>(observer =>
            {
                // A negative count lets every value through here, as zero would; UniRx throws
                // ArgumentOutOfRangeException for it.
                int remaining = count;
                return Operator<T, T>(source, (o, value) =>
                {
                    if (remaining > 0)
                        remaining--;
                    else
                        o.OnNext(value);
                    return true;
                }).Subscribe(observer);
            });

        public static IObservable<T> Take<T>(this IObservable<T> source, int count)
            => new AnonymousObservable<T>(observer =>
            {
                // A negative count also completes at once here; UniRx throws
                // ArgumentOutOfRangeException for it.
                if (count <= 0)
                {
                    observer.OnCompleted();
                    return Disposable.Empty;
                }
                int remaining = count;
                return Operator<T, T>(source, (o, value) =>
                {
                    remaining--;
                    o.OnNext(value);
                    if (remaining > 0)
                        return true;
                    o.OnCompleted();
                    return false;
                }).Subscribe(observer);
            });

        /// <summary>The first value, then completion; an error if the source completes empty.</summary>
        public static IObservable<T> First<T>(this IObservable<T> source)
            => Operator<T, T>(source, (observer, value) =>
            {
                observer.OnNext(value);
                observer.OnCompleted();
                return false;
            }, observer => observer.OnError(new InvalidOperationException("sequence is empty")));

        public static IObservable<Pair<T>> Pairwise<T>(this IObservable<T> source)
            => new AnonymousObservable<Pair<T>>(observer =>
            {
                bool hasPrevious = false;
                T previous = default;
                return Operator<T, Pair<T>>(source, (o, value) =>
                {
                    // The pair is taken and the previous value moved on before it goes out, so a value
                    // pushed from inside a subscriber pairs with this one.
                    bool had = hasPrevious;
                    T before = previous;
                    hasPrevious = true;
                    previous = value;
                    if (had)
                        o.OnNext(new Pair<T>(before, value));
                    return true;
                }).Subscribe(observer);
            });

        /// <summary>Leaves out the value a reactive property pushes while being subscribed to.</summary>
        public static IObservable<T> SkipLatestValueOnSubscribe<T>(this IReadOnlyReactiveProperty<T> source)
            => new AnonymousObservable<T>(observer =>
            {
                bool subscribing = true;
                var subscription = Operator<T, T>(source, (o, value) =>
                {
                    if (!subscribing)
                        o.OnNext(value);
                    return true;
                }).Subscribe(observer);
                subscribing = false;
                return subscription;
            });

        /// <summary>Runs an operator's own function; what it throws ends the stream as OnError.</summary>
        private static TR Call<T, TR>(Func<T, TR> function, T value)
        {
            try
            {
                return function(value);
            }
            catch (Exception e)
            {
                throw new OperatorFunctionException(e);
            }
        }

        private sealed class OperatorFunctionException : Exception
        {
            public OperatorFunctionException(Exception inner) : base(inner.Message, inner)
            {
            }
        }

        /// <summary>
        /// Subscribes to source with onNext deciding whether to go on; errors of the observer's own code are not caught.
        /// Once stopped the upstream subscription is disposed, even if that happens while subscribing.
        /// </summary>
        private static IObservable<TR> Operator<T, TR>(IObservable<T> source, Func<IObserver<TR>, T, bool> onNext,
            Action<IObserver<TR>> onCompleted = null)
            => new AnonymousObservable<TR>(observer =>
            {
                bool stopped = false;
                IDisposable upstream = null;
                void Stop()
                {
                    stopped = true;
                    upstream?.Dispose();
                }
                upstream = source.Subscribe(new AnonymousObserver<T>(
                    value =>
                    {
                        if (stopped)
                            return;
                        bool goOn;
                        try
                        {
                            goOn = onNext(observer, value);
                        }
                        catch (OperatorFunctionException e)
                        {
                            Stop();
                            observer.OnError(e.InnerException);
                            return;
                        }
                        if (!goOn)
                            Stop();
                    },
                    error =>
                    {
                        if (stopped)
                            return;
                        Stop();
                        observer.OnError(error);
                    },
                    () =>
                    {
                        if (stopped)
                            return;
                        Stop();
                        if (onCompleted != null)
                            onCompleted(observer);
                        else
                            observer.OnCompleted();
                    }));
                if (stopped)
                    upstream.Dispose();
                return Disposable.Create(Stop);
            });

        /// <summary>Frame-loop steps for EveryUpdate and Timer; a step returning false is finished.</summary>
        private static class FrameLoop
        {
            private static readonly List<Step> Steps = new List<Step>();

            static FrameLoop()
            {
                EngineEpoch.OnReset(Steps.Clear);
            }

            public static IDisposable Add(Func<bool> tick)
            {
                EngineEpoch.Check();
                var step = new Step(tick);
                Steps.Add(step);
                // Removing first keeps one subscription, and renews it after Engine.Reset cleared the hooks.
                Engine.OnUpdate -= Tick;
                Engine.OnUpdate += Tick;
                return step;
            }

            private static void Tick()
            {
                foreach (var step in Steps.ToArray())
                {
                    if (step.Done)
                        continue;
                    try
                    {
                        if (!step.Run())
                            step.Done = true;
                    }
                    catch (Exception e)
                    {
                        step.Done = true;
                        Debug.LogException(e);
                    }
                }
                Steps.RemoveAll(s => s.Done);
                if (Steps.Count == 0)
                    Engine.OnUpdate -= Tick;
            }

            private sealed class Step : IDisposable
            {
                public readonly Func<bool> Run;
                public bool Done;

                public Step(Func<bool> run)
                {
                    Run = run;
                }

                public void Dispose() => Done = true;
            }
        }
    }
}
