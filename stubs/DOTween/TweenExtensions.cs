// Stand-in for DOTween's TweenExtensions (DG.Tweening): controlling and querying a tween.
using System.Threading.Tasks;

namespace DG.Tweening
{
    /// <summary>Calls on a null or dead tween do nothing (and answer false), as in DOTween.</summary>
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null && t.active)
                t.Kill(complete);
        }

        /// <summary>Jumps to the end, firing OnComplete (no effect with infinite loops).</summary>
        public static void Complete(this Tween t) => Complete(t, false);

        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t != null && t.active)
                t.CompleteNow(withCallbacks);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.isComplete)
                t.isPlaying = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active)
                t.isPlaying = false;
            return t;
        }

        public static void Restart(this Tween t)
        {
            if (t != null && t.active)
                t.Restart();
        }

        public static void Rewind(this Tween t)
        {
            if (t != null && t.active)
                t.Rewind();
        }

        /// <summary>Sends the tween to a time over all loops (Sequence callbacks are skipped); it plays on only with andPlay.</summary>
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || !t.active)
                return;
            t.delayComplete = true;
            t.GotoFull(to, false);
            if (t.active && !t.isComplete)
                t.isPlaying = andPlay;
        }

        /// <summary>Advances a tween set to UpdateType.Manual.</summary>
        public static void ManualUpdate(this Tween t, float deltaTime, float unscaledDeltaTime)
        {
            if (t != null && t.active)
                TweenManager.ManualUpdate(t, deltaTime, unscaledDeltaTime);
        }

        public static bool IsActive(this Tween t) => t != null && t.active;

        public static bool IsPlaying(this Tween t) => t != null && t.active && t.isPlaying;

        public static bool IsComplete(this Tween t) => t != null && t.active && t.isComplete;

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active)
                return 0f;
            return includeLoops ? t.FullDuration : t.duration;
        }

        /// <summary>A Task that ends when the tween completes or is killed; awaiting code continues in the frame loop.</summary>
        public static Task AsyncWaitForCompletion(this Tween t)
        {
            if (t == null || !t.active)
                return Task.CompletedTask;
            var source = new TaskCompletionSource<bool>();
            t.WhenEnded(() => source.TrySetResult(true));
            return source.Task;
        }
    }
}
