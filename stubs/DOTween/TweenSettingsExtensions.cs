// Stand-in for DOTween's TweenSettingsExtensions (DG.Tweening): the fluent settings and Sequence building.
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Settings on a null or dead tween are ignored, as in DOTween.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (Usable(t))
                t.easeType = ease;
            return t;
        }

        /// <summary>
        /// Only the independent-update flag changes here and updateType keeps its value; DOTween's
        /// SetUpdate(bool) also resets the update type to DOTween.defaultUpdateType.
        /// </summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (Usable(t))
                t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            if (Usable(t))
            {
                t.updateType = updateType;
                t.isIndependentUpdate = isIndependentUpdate;
            }
            return t;
        }

        /// <summary>-1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (Usable(t) && !t.startupDone)
                t.loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (Usable(t) && !t.startupDone)
            {
                t.loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
                t.loopType = loopType;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (Usable(t) && !t.startupDone && t.sequenceParent == null)
            {
                t.delay = delay;
                t.elapsedDelay = 0f;
                t.delayComplete = delay <= 0f;
            }
            return t;
        }

        /// <summary>The tween is killed when the GameObject is destroyed.</summary>
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
            => SetLink(t, gameObject, LinkBehaviour.KillOnDestroy);

        /// <summary>
        /// In this stub a null gameObject is stored, which clears any link, and a tween already
        /// placed in a Sequence still takes the link; DOTween ignores the call in both cases.
        /// </summary>
        public static T SetLink<T>(this T t, GameObject gameObject, LinkBehaviour behaviour) where T : Tween
        {
            if (Usable(t))
            {
                t.linkTarget = gameObject;
                t.linkBehaviour = behaviour;
            }
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (Usable(t))
                t.target = target;
            return t;
        }

        /// <summary>The end value is added to the start value when the tween starts.</summary>
        public static T SetRelative<T>(this T t) where T : Tween
        {
            if (Usable(t) && !t.startupDone)
                t.isRelative = true;
            return t;
        }

        /// <summary>The duration given becomes a speed (units per second) when the tween starts.</summary>
        public static T SetSpeedBased<T>(this T t) where T : Tween => SetSpeedBased(t, true);

        public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween
        {
            if (Usable(t) && !t.startupDone)
                t.isSpeedBased = isSpeedBased;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Usable(t))
                t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Usable(t))
                t.onUpdate = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Usable(t))
                t.onStepComplete = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Usable(t))
                t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Usable(t))
                t.onKill = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (CanAdd(s, t))
                s.Append(t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            if (CanAdd(s, t))
                s.Join(t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (CanAdd(s, t))
                s.AddTween(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (Usable(s) && !s.startupDone)
                s.AddInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (Usable(s) && !s.startupDone && callback != null)
                s.AddCallback(s.duration, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (Usable(s) && !s.startupDone && callback != null)
                s.AddCallback(atPosition, callback);
            return s;
        }

        private static bool Usable(Tween t) => t != null && t.active;

        /// <summary>As DOTween: only to a sequence not started yet, a live tween not nested elsewhere.</summary>
        private static bool CanAdd(Sequence s, Tween t)
            => Usable(s) && !s.startupDone && Usable(t) && t.sequenceParent == null && !ReferenceEquals(s, t);
    }
}
