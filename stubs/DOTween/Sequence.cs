// Stand-in for DOTween's Sequence (DG.Tweening): tweens and callbacks placed on one timeline.
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>
    /// Each step moves the nested tweens whose span the sweep from the last position to the new one touches
    /// (so a finished tween is left alone), and fires the callbacks it passes. A nested tween takes its start
    /// values when first reached.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private readonly List<Item> _items = new List<Item>();
        private float _lastAppendTime;
        private float _lastPosition = -1f;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal void AddTween(float at, Tween tween)
        {
            TweenManager.Nest(tween, this);
            float start = at + tween.delay;
            tween.delay = 0f;
            tween.delayComplete = true;
            float span = tween.loops < 0 ? tween.duration : tween.FullDuration;
            if (tween.loops < 0)
                tween.loops = 1;
            _items.Add(new Item { Start = start, Tween = tween, End = start + span });
            _lastAppendTime = at;
            if (start + span > duration)
                duration = start + span;
        }

        internal void Append(Tween tween) => AddTween(duration, tween);

        internal void Join(Tween tween) => AddTween(_lastAppendTime, tween);

        internal void AddCallback(float at, TweenCallback callback)
        {
            _items.Add(new Item { Start = at, End = at, Callback = callback });
            _lastAppendTime = at;
            if (at > duration)
                duration = at;
        }

        internal void AddInterval(float interval)
        {
            _lastAppendTime = duration;
            duration += interval;
        }

        internal override void OnLoopRestart() => _lastPosition = -1f;

        internal override void Apply(float loopPosition, bool internalCallbacks)
        {
            float now = duration > 0f ? EaseProgress(loopPosition) * duration : loopPosition;
            float previous = _lastPosition;
            _lastPosition = now;
            bool forward = now >= previous;
            float sweepMin = forward ? previous : now;
            float sweepMax = forward ? now : previous;

            int count = _items.Count;
            for (int n = 0; n < count; n++)
            {
                var item = _items[forward ? n : count - 1 - n];
                if (item.Callback != null)
                {
                    bool passed = forward
                        ? previous < item.Start && item.Start <= now
                        : now <= item.Start && item.Start < previous;
                    if (passed && internalCallbacks)
                        Invoke(item.Callback);
                }
                else if (item.Tween.active && item.End >= sweepMin && item.Start <= sweepMax)
                {
                    float local = now - item.Start;
                    item.Tween.GotoFull(local < 0f ? 0f : local, internalCallbacks);
                }
                if (!active)
                    return;
            }
        }

        internal override void OnKilled()
        {
            foreach (var item in _items)
                item.Tween?.Kill(false);
        }

        internal bool KillNested(object targetOrId, bool complete)
        {
            bool any = false;
            foreach (var item in _items)
            {
                if (item.Tween == null || !item.Tween.active)
                    continue;
                if (Equals(item.Tween.target, targetOrId))
                {
                    item.Tween.Kill(complete);
                    any = true;
                }
                else if (item.Tween is Sequence nested && nested.KillNested(targetOrId, complete))
                {
                    any = true;
                }
            }
            return any;
        }

        private struct Item
        {
            public float Start;
            public float End;
            public Tween Tween;
            public TweenCallback Callback;
        }
    }
}
