// Stand-in for UnityTimer.Timer (akbiggs/UnityTimer): timers ticked by the engine's frame loop on scaled or real time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityTimer
{
    /// <summary>
    /// As in UnityTimer, the timers are held by a "TimerManager" object created in the active scene, so loading
    /// another scene drops them with it; they are advanced on each Engine.OnUpdate.
    /// </summary>
    public class Timer
    {
        private static TimerManager _manager;

        private readonly Action _onComplete;
        private readonly Action<float> _onUpdate;
        private readonly MonoBehaviour _autoDestroyOwner;
        private readonly bool _hasAutoDestroyOwner;
        private readonly bool _isLooped;
        private readonly bool _usesRealTime;
        private float _startTime;

        public float duration { get; private set; }
        public bool isCompleted { get; private set; }
        public bool isCancelled { get; private set; }
        public bool isDone => isCompleted || isCancelled || (_hasAutoDestroyOwner && _autoDestroyOwner == null);

        private Timer(float duration, Action onComplete, Action<float> onUpdate, bool isLooped, bool usesRealTime,
            MonoBehaviour autoDestroyOwner)
        {
            this.duration = duration;
            _onComplete = onComplete;
            _onUpdate = onUpdate;
            _isLooped = isLooped;
            _usesRealTime = usesRealTime;
            _autoDestroyOwner = autoDestroyOwner;
            _hasAutoDestroyOwner = !ReferenceEquals(autoDestroyOwner, null);
            _startTime = GetWorldTime();
        }

        /// <summary>Starts a timer; it is first checked in the engine's next update pass.</summary>
        public static Timer Register(float duration, Action onComplete, Action<float> onUpdate = null,
            bool isLooped = false, bool useRealTime = false, MonoBehaviour autoDestroyOwner = null)
        {
            if (_manager == null)
                _manager = new GameObject("TimerManager").AddComponent<TimerManager>();
            var timer = new Timer(duration, onComplete, onUpdate, isLooped, useRealTime, autoDestroyOwner);
            _manager.TimersToAdd.Add(timer);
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

        public float GetRatioComplete() => duration > 0f ? GetTimeElapsed() / duration : 1f;

        private float GetWorldTime() => _usesRealTime ? Time.realtimeSinceStartup : Time.time;

        private float GetFireTime() => _startTime + duration;

        private void Update()
        {
            if (isDone)
                return;

            _onUpdate?.Invoke(GetTimeElapsed());

            if (GetWorldTime() < GetFireTime())
                return;

            if (_isLooped)
                _startTime = GetWorldTime();
            else
                isCompleted = true;
            _onComplete?.Invoke();
        }

        private static void UpdateAllTimers()
        {
            if (_manager == null)
            {
                // The manager went with its scene (or Engine.Reset), and its timers with it.
                _manager = null;
                Engine.OnUpdate -= UpdateAllTimers;
                return;
            }
            var manager = _manager;
            if (manager.TimersToAdd.Count > 0)
            {
                manager.Timers.AddRange(manager.TimersToAdd);
                manager.TimersToAdd.Clear();
            }

            foreach (var timer in manager.Timers.ToArray())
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

            manager.Timers.RemoveAll(t => t.isDone);
        }

        /// <summary>The scene object that holds the timers.</summary>
        private sealed class TimerManager : MonoBehaviour
        {
            [NonSerialized] public readonly List<Timer> Timers = new List<Timer>();
            [NonSerialized] public readonly List<Timer> TimersToAdd = new List<Timer>();
        }
    }
}
