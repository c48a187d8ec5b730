// Stand-in for UnityTimer.Timer (akbiggs/UnityTimer): timers ticked by the engine's frame loop on scaled or real time.
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks.Internal;
using UnityEngine;

namespace UnityTimer
{
    public class Timer
    {
        private static readonly List<Timer> Timers = new List<Timer>();
        private static readonly List<Timer> TimersToAdd = new List<Timer>();

        static Timer()
        {
            EngineEpoch.OnReset(() =>
            {
                Timers.Clear();
                TimersToAdd.Clear();
            });
        }

        private readonly Action _onComplete;
        private readonly Action<float> _onUpdate;
        private readonly MonoBehaviour _autoDestroyOwner;
        private readonly bool _hasAutoDestroyOwner;
        private float _startTime;

        public float duration { get; private set; }
        public bool isLooped { get; set; }
        public bool isCompleted { get; private set; }
        public bool usesRealTime { get; private set; }
        public bool isCancelled { get; private set; }
        public bool isDone => isCompleted || isCancelled || (_hasAutoDestroyOwner && _autoDestroyOwner == null);

        private Timer(float duration, Action onComplete, Action<float> onUpdate, bool isLooped, bool usesRealTime,
            MonoBehaviour autoDestroyOwner)
        {
            this.duration = duration;
            _onComplete = onComplete;
            _onUpdate = onUpdate;
            this.isLooped = isLooped;
            this.usesRealTime = usesRealTime;
            _autoDestroyOwner = autoDestroyOwner;
            _hasAutoDestroyOwner = !ReferenceEquals(autoDestroyOwner, null);
            _startTime = GetWorldTime();
        }

        /// <summary>Starts a timer; it is first checked in the engine's next update pass.</summary>
        public static Timer Register(float duration, Action onComplete, Action<float> onUpdate = null,
            bool isLooped = false, bool useRealTime = false, MonoBehaviour autoDestroyOwner = null)
        {
            EngineEpoch.Check();
            var timer = new Timer(duration, onComplete, onUpdate, isLooped, useRealTime, autoDestroyOwner);
            TimersToAdd.Add(timer);
            // Removing first keeps a single subscription, and renews it after Engine.Reset cleared the hooks.
            Engine.OnUpdate -= UpdateAllTimers;
            Engine.OnUpdate += UpdateAllTimers;
            return timer;
        }

        public static void Cancel(Timer timer)
        {
            timer?.Cancel();
        }

        public void Cancel()
        {
            if (isDone)
                return;
            isCancelled = true;
        }

        public float GetTimeElapsed()
        {
            if (isCompleted || GetWorldTime() >= GetFireTime())
                return duration;
            return GetWorldTime() - _startTime;
        }

        public float GetTimeRemaining() => duration - GetTimeElapsed();

        public float GetRatioComplete() => duration > 0f ? GetTimeElapsed() / duration : 1f;

        private float GetWorldTime() => usesRealTime ? Time.realtimeSinceStartup : Time.time;

        private float GetFireTime() => _startTime + duration;

        private void Update()
        {
            if (isDone)
                return;

            _onUpdate?.Invoke(GetTimeElapsed());

            if (GetWorldTime() < GetFireTime())
                return;

            if (isLooped)
                _startTime = GetWorldTime();
            else
                isCompleted = true;
            _onComplete?.Invoke();
        }

        private static void UpdateAllTimers()
        {
            if (TimersToAdd.Count > 0)
            {
                Timers.AddRange(TimersToAdd);
                TimersToAdd.Clear();
            }

            foreach (var timer in Timers.ToArray())
            {
                try
                {
                    timer.Update();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }

            Timers.RemoveAll(t => t.isDone);
            if (Timers.Count == 0 && TimersToAdd.Count == 0)
                Engine.OnUpdate -= UpdateAllTimers;
        }
    }
}
