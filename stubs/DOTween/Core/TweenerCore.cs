// Stand-in for DOTween's TweenerCore<T1,T2,TPlugOptions> (DG.Tweening.Core): a tweener moving a value through getter/setter.
using System;
using DG.Tweening.Plugins;

namespace DG.Tweening.Core
{
    /// <summary>
    /// T1 is the value's type, T2 the type it is tweened in (Vector3 euler angles for a Quaternion). Start values
    /// are taken when the tween first runs; SetRelative adds the end to the start; SetSpeedBased turns the duration
    /// into a speed.
    /// </summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal T2 startValue;
        internal T2 endValue;
        internal T2 changeValue;
        private readonly DOGetter<T1> _getter;
        private readonly DOSetter<T1> _setter;
        private readonly ValuePlugin<T1, T2> _plugin;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration,
            ValuePlugin<T1, T2> plugin)
        {
            _getter = getter;
            _setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            _plugin = plugin;
        }

        internal override bool Startup()
        {
            if (TweenManager.IsTargetDestroyed(this))
                return false;
            try
            {
                startValue = _plugin.FromValue(_getter());
            }
            catch (Exception)
            {
                return false;
            }
            if (isRelative)
                endValue = _plugin.Add(startValue, endValue);
            changeValue = _plugin.Change(startValue, endValue);
            if (isSpeedBased)
                duration = duration > 0f ? _plugin.Length(changeValue) / duration : 0f;
            startupDone = true;
            return true;
        }

        internal override void Apply(float loopPosition, bool internalCallbacks)
        {
            T2 value = _plugin.Evaluate(startValue, changeValue, EaseProgress(loopPosition));
            _setter(_plugin.ToValue(value, _getter));
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct QuaternionOptions
    {
    }

    public struct ColorOptions
    {
    }

    public struct NoOptions
    {
    }
}
