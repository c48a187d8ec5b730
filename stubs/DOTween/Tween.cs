// Stand-in for DOTween's Tween and Tweener (DG.Tweening): a timeline with delay, loops, ease and callbacks.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Position runs from 0 to Duration per loop; Yoyo loops run back. A tween on its own is advanced by
    /// TweenManager on the frame loop; one inside a Sequence is moved by that Sequence.
    /// </summary>
    public abstract class Tween
    {
        public float timeScale = 1f;

        public bool active { get; internal set; } = true;

        internal object target;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal float delay;
        internal bool delayComplete = true;
        internal float elapsedDelay;
        internal Ease easeType;
        internal float easeOvershoot = 1.70158f;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool isIndependentUpdate;
        internal bool isRelative;
        internal bool isSpeedBased;
        internal bool autoKill = true;
        internal GameObject linkTarget;
        internal LinkBehaviour linkBehaviour = LinkBehaviour.KillOnDestroy;
        internal bool pausedByLink;
        internal Sequence sequenceParent;

        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool startupDone;
        internal bool playedOnce;
        internal float position;
        internal int currentLoop;

        internal TweenCallback onStart;
        internal TweenCallback onUpdate;
        internal TweenCallback onStepComplete;
        internal TweenCallback onComplete;
        internal TweenCallback onKill;
        private List<Action> _endWaiters;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        /// <summary>Index of the loop being played (the last one once complete) and the position inside it.</summary>
        internal float FullPosition => currentLoop * duration + position;

        /// <summary>Takes the start values (first time the tween is reached); false if the target is gone.</summary>
        internal virtual bool Startup()
        {
            startupDone = true;
            return true;
        }

        /// <summary>Shows the tween at a position inside one loop, already turned back for a Yoyo loop.</summary>
        internal abstract void Apply(float loopPosition, bool internalCallbacks);

        /// <summary>Called when a Restart loop begins again.</summary>
        internal virtual void OnLoopRestart()
        {
        }

        internal void Advance(float deltaTime)
        {
            if (!delayComplete)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay)
                    return;
                deltaTime = elapsedDelay - delay;
                delayComplete = true;
            }
            GotoFull(FullPosition + deltaTime, true);
        }

        /// <summary>
        /// Moves to a position counted over all loops, firing OnStart, OnStepComplete for each loop ended, OnUpdate
        /// and OnComplete at the end (then a lone autoKill tween dies).
        /// </summary>
        internal void GotoFull(float to, bool internalCallbacks)
        {
            if (!active)
                return;
            if (!startupDone && !Startup())
            {
                TweenManager.KillForMissingTarget(this);
                return;
            }
            if (!playedOnce)
            {
                playedOnce = true;
                Invoke(onStart);
                if (!active)
                    return;
            }

            if (to < 0f)
                to = 0f;
            bool toEnd = duration <= 0f || (loops >= 0 && to >= FullDuration);
            int targetLoop;
            float targetPosition;
            if (toEnd)
            {
                targetLoop = Math.Max(0, loops - 1);
                targetPosition = duration;
            }
            else
            {
                targetLoop = (int)(to / duration);
                targetPosition = to - targetLoop * duration;
            }

            if (targetLoop < currentLoop)
            {
                currentLoop = targetLoop;
                isComplete = false;
            }
            while (currentLoop < targetLoop)
            {
                RenderLoop(currentLoop, duration, internalCallbacks);
                if (!active)
                    return;
                currentLoop++;
                Invoke(onStepComplete);
                if (!active)
                    return;
                if (loopType == LoopType.Restart)
                    OnLoopRestart();
            }

            position = targetPosition;
            RenderLoop(currentLoop, targetPosition, internalCallbacks);
            if (!active)
                return;
            Invoke(onUpdate);
            if (!active)
                return;

            if (!toEnd)
            {
                isComplete = false;
                return;
            }
            if (isComplete)
                return;
            isComplete = true;
            isPlaying = false;
            Invoke(onStepComplete);
            if (!active)
                return;
            Invoke(onComplete);
            if (!active)
                return;
            NotifyEnd();
            if (autoKill && sequenceParent == null)
                Kill(false);
        }

        private void RenderLoop(int loopIndex, float loopPosition, bool internalCallbacks)
        {
            bool backwards = loopType == LoopType.Yoyo && loopIndex % 2 == 1;
            try
            {
                Apply(backwards ? duration - loopPosition : loopPosition, internalCallbacks);
            }
            catch (Exception)
            {
                // As DOTween's safe mode: a setter that fails (its target is gone) kills the tween.
                TweenManager.KillForMissingTarget(this);
            }
        }

        internal void Kill(bool complete)
        {
            if (!active)
                return;
            if (complete && loops >= 0)
            {
                CompleteNow(false);
                if (!active)
                    return;
            }
            active = false;
            isPlaying = false;
            Invoke(onKill);
            NotifyEnd();
            OnKilled();
        }

        internal virtual void OnKilled()
        {
        }

        /// <summary>Jumps to the end (no effect with infinite loops); OnComplete fires.</summary>
        internal void CompleteNow(bool internalCallbacks)
        {
            if (!active || loops < 0)
                return;
            delayComplete = true;
            GotoFull(FullDuration, internalCallbacks);
        }

        internal void Rewind()
        {
            if (!active)
                return;
            isPlaying = false;
            delayComplete = delay <= 0f;
            elapsedDelay = 0f;
            if (startupDone && (currentLoop > 0 || position > 0f))
                GotoFull(0f, false);
            currentLoop = 0;
            position = 0f;
            isComplete = false;
            playedOnce = false;
            OnLoopRestart();
        }

        internal void Restart()
        {
            if (!active)
                return;
            Rewind();
            isPlaying = true;
        }

        /// <summary>Registers an action run once when the tween completes or is killed.</summary>
        internal void WhenEnded(Action action)
        {
            if (!active || isComplete)
            {
                action();
                return;
            }
            (_endWaiters ??= new List<Action>()).Add(action);
        }

        private void NotifyEnd()
        {
            if (_endWaiters == null)
                return;
            var waiters = _endWaiters;
            _endWaiters = null;
            foreach (var waiter in waiters)
                waiter();
        }

        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null)
                return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                DOTween.Log(LogType.Warning,
                    "An error inside a tween callback was taken care of (" + e.GetType().Name + ": " + e.Message + ")\n" + e);
            }
        }

        internal float EaseProgress(float loopPosition)
        {
            float t = duration > 0f ? Mathf.Clamp01(loopPosition / duration) : 1f;
            return EaseManager.Evaluate(easeType, t, easeOvershoot);
        }
    }

    /// <summary>A tween that moves one value from a start to an end.</summary>
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
            easeType = Ease.OutQuad;
        }
    }
}
