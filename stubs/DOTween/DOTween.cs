// Stand-in for DOTween's static API (DG.Tweening.DOTween, DOVirtual): creating, finding and killing tweens.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>Asked before DOTween logs anything; false drops the message.</summary>
        public static Func<LogType, object, bool> onWillLog;

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            TweenManager.Add(sequence);
            return sequence;
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter,
            float endValue, float duration)
            => Create<float, float, FloatOptions>(getter, setter, endValue, duration, FloatPlugin.Plain);

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue,
            float duration)
            => Create<int, int, NoOptions>(getter, setter, endValue, duration, IntPlugin.Instance);

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter,
            DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => Create<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, Vector2Plugin.Plain);

        /// <summary>Kills the tweens with this target (nested ones too); with complete they first jump to the end.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null)
                return 0;
            int count = 0;
            foreach (var tween in new System.Collections.Generic.List<Tween>(TweenManager.Active))
            {
                if (!tween.active)
                    continue;
                // Only the tween's target is compared, here and in IsTweening, Complete and Play;
                // DOTween's own Kill and those calls also match a tween whose id equals
                // targetOrId.
                if (Equals(tween.target, targetOrId))
                {
                    tween.Kill(complete);
                    count++;
                }
                else if (tween is Sequence sequence && sequence.KillNested(targetOrId, complete))
                {
                    count++;
                }
            }
            return count;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            foreach (var tween in TweenManager.Active)
            {
                if (Equals(tween.target, targetOrId) && (!alsoCheckIfIsPlaying || tween.isPlaying))
                    return true;
            }
            return false;
        }

        public static int TotalActiveTweens()
        {
            int count = 0;
            foreach (var _ in TweenManager.Active)
                count++;
            return count;
        }

        public static int TotalPlayingTweens()
        {
            int count = 0;
            foreach (var tween in TweenManager.Active)
            {
                if (tween.isPlaying)
                    count++;
            }
            return count;
        }

        internal static int Complete(object targetOrId, bool withCallbacks)
        {
            int count = 0;
            foreach (var tween in new System.Collections.Generic.List<Tween>(TweenManager.Active))
            {
                if (tween.active && Equals(tween.target, targetOrId) && tween.loops >= 0 && !tween.isComplete)
                {
                    tween.CompleteNow(withCallbacks);
                    count++;
                }
            }
            return count;
        }

        internal static int Play(object targetOrId)
        {
            int count = 0;
            foreach (var tween in TweenManager.Active)
            {
                if (Equals(tween.target, targetOrId) && !tween.isPlaying && !tween.isComplete)
                {
                    tween.isPlaying = true;
                    count++;
                }
            }
            return count;
        }

        internal static TweenerCore<T1, T2, TOptions> Create<T1, T2, TOptions>(DOGetter<T1> getter,
            DOSetter<T1> setter, T2 endValue, float duration, ValuePlugin<T1, T2> plugin) where TOptions : struct
        {
            var tween = new TweenerCore<T1, T2, TOptions>(getter, setter, endValue, duration, plugin);
            TweenManager.Add(tween);
            return tween;
        }

        internal static Tweener CreateCustom(object target, float duration, Func<bool> startup, Action<float> apply,
            Func<float> speedLength = null)
        {
            var tween = new CustomTweener(startup, apply, speedLength) { target = target, duration = duration };
            TweenManager.Add(tween);
            return tween;
        }

        internal static void Log(LogType type, object message)
        {
            if (onWillLog != null && !onWillLog(type, message))
                return;
            string text = "DOTWEEN ► " + message;
            if (type == LogType.Warning)
                Debug.LogWarning(text);
            else if (type == LogType.Log)
                Debug.Log(text);
            else
                Debug.LogError(text);
        }
    }

    public static class DOVirtual
    {
        /// <summary>Tweens a float from one value to another, handing each value to the callback.</summary>
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float value = from;
            return DOTween.To(() => value, x =>
            {
                value = x;
                onVirtualUpdate(x);
            }, to, duration);
        }
    }

    /// <summary>A tweener whose start and every step are given as functions (shakes, punches, jumps, paths).</summary>
    internal sealed class CustomTweener : Tweener
    {
        private readonly Func<bool> _startup;
        private readonly Action<float> _apply;
        private readonly Func<float> _speedLength;

        public CustomTweener(Func<bool> startup, Action<float> apply, Func<float> speedLength)
        {
            _startup = startup;
            _apply = apply;
            _speedLength = speedLength;
        }

        internal override bool Startup()
        {
            if (TweenManager.IsTargetDestroyed(this))
                return false;
            try
            {
                if (_startup != null && !_startup())
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
            if (isSpeedBased && _speedLength != null)
                duration = duration > 0f ? _speedLength() / duration : 0f;
            startupDone = true;
            return true;
        }

        internal override void Apply(float loopPosition, bool internalCallbacks) => _apply(EaseProgress(loopPosition));
    }
}
