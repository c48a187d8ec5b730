// Stand-in for DOTween's tween manager (DG.Tweening.Core.TweenManager): runs the tweens on the engine's frame loop.
using System.Collections.Generic;
using Cysharp.Threading.Tasks.Internal;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Advances the tweens that are not nested in a Sequence on each Engine.OnUpdate, by Time.deltaTime (or
    /// Time.unscaledDeltaTime for SetUpdate(true)) times the tween's timeScale. Manual tweens wait for
    /// ManualUpdate. Links and destroyed targets are checked first.
    /// </summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> Tweens = new List<Tween>();

        static TweenManager()
        {
            EngineEpoch.OnReset(Tweens.Clear);
        }

        internal static IEnumerable<Tween> Active
        {
            get
            {
                foreach (var tween in Tweens)
                {
                    if (tween.active)
                        yield return tween;
                }
            }
        }

        public static void Add(Tween tween)
        {
            EngineEpoch.Check();
            Tweens.Add(tween);
            // Removing first keeps one subscription, and renews it after Engine.Reset cleared the hooks.
            Engine.OnUpdate -= Update;
            Engine.OnUpdate += Update;
        }

        /// <summary>The tween leaves the manager: its Sequence moves it from now on.</summary>
        public static void Nest(Tween tween, Sequence parent)
        {
            Tweens.Remove(tween);
            tween.sequenceParent = parent;
        }

        public static bool IsTargetDestroyed(Tween tween)
            => tween.target is Object unityObject && unityObject == null;

        public static void KillForMissingTarget(Tween tween)
        {
            if (!tween.active)
                return;
            DOTween.Log(LogType.Warning, "Target or field is missing/null () ► The tween has been killed");
            tween.Kill(false);
        }

        private static void Update()
        {
            foreach (var tween in Tweens.ToArray())
            {
                if (!tween.active || tween.sequenceParent != null || tween.updateType == UpdateType.Manual)
                    continue;
                if (!CheckLink(tween))
                    continue;
                if (!tween.isPlaying)
                    continue;
                if (tween.startupDone && IsTargetDestroyed(tween))
                {
                    KillForMissingTarget(tween);
                    continue;
                }
                float deltaTime = tween.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                tween.Advance(deltaTime * tween.timeScale);
            }
            Tweens.RemoveAll(t => !t.active || t.sequenceParent != null);
        }

        /// <summary>False when the link keeps the tween from running this frame (killed or paused).</summary>
        private static bool CheckLink(Tween tween)
        {
            if (ReferenceEquals(tween.linkTarget, null))
                return true;
            if (tween.linkTarget == null)
            {
                tween.Kill(false);
                return false;
            }
            if (tween.linkBehaviour != LinkBehaviour.PauseOnDisablePlayOnEnable)
                return true;
            if (!tween.linkTarget.activeInHierarchy)
            {
                if (tween.isPlaying)
                {
                    tween.isPlaying = false;
                    tween.pausedByLink = true;
                }
                return false;
            }
            if (tween.pausedByLink)
            {
                tween.pausedByLink = false;
                tween.isPlaying = true;
            }
            return true;
        }

        public static void ManualUpdate(Tween tween, float deltaTime, float unscaledDeltaTime)
        {
            if (!tween.active || !tween.isPlaying || tween.sequenceParent != null)
                return;
            tween.Advance((tween.isIndependentUpdate ? unscaledDeltaTime : deltaTime) * tween.timeScale);
        }
    }
}
