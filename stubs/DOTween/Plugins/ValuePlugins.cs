// Stand-in for DOTween's value plugins (DG.Tweening.Plugins): how each value type is interpolated.
using UnityEngine;

namespace DG.Tweening.Plugins
{
    /// <summary>Interpolation of T1 values tweened as T2; t is the eased progress (may leave [0,1] for back eases).</summary>
    internal abstract class ValuePlugin<T1, T2>
    {
        public abstract T2 FromValue(T1 value);
        public abstract T1 ToValue(T2 value, DG.Tweening.Core.DOGetter<T1> current);
        public abstract T2 Add(T2 a, T2 b);
        public abstract T2 Change(T2 start, T2 end);
        public abstract T2 Evaluate(T2 start, T2 change, float t);
        public abstract float Length(T2 change);
    }

    internal sealed class FloatPlugin : ValuePlugin<float, float>
    {
        public static readonly FloatPlugin Plain = new FloatPlugin(false);
        public static readonly FloatPlugin Snapping = new FloatPlugin(true);
        private readonly bool _snapping;

        private FloatPlugin(bool snapping)
        {
            _snapping = snapping;
        }

        public override float FromValue(float value) => value;
        public override float ToValue(float value, DG.Tweening.Core.DOGetter<float> current) => value;
        public override float Add(float a, float b) => a + b;
        public override float Change(float start, float end) => end - start;

        public override float Evaluate(float start, float change, float t)
        {
            float value = start + change * t;
            return _snapping ? Mathf.Round(value) : value;
        }

        public override float Length(float change) => Mathf.Abs(change);
    }

    internal sealed class IntPlugin : ValuePlugin<int, int>
    {
        public static readonly IntPlugin Instance = new IntPlugin();

        public override int FromValue(int value) => value;
        public override int ToValue(int value, DG.Tweening.Core.DOGetter<int> current) => value;
        public override int Add(int a, int b) => a + b;
        public override int Change(int start, int end) => end - start;
        public override int Evaluate(int start, int change, float t) => Mathf.RoundToInt(start + change * t);
        public override float Length(int change) => Mathf.Abs(change);
    }

    internal sealed class Vector2Plugin : ValuePlugin<Vector2, Vector2>
    {
        public static readonly Vector2Plugin Plain = new Vector2Plugin(false);
        public static readonly Vector2Plugin Snapping = new Vector2Plugin(true);
        private readonly bool _snapping;

        private Vector2Plugin(bool snapping)
        {
            _snapping = snapping;
        }

        public override Vector2 FromValue(Vector2 value) => value;
        public override Vector2 ToValue(Vector2 value, DG.Tweening.Core.DOGetter<Vector2> current) => value;
        public override Vector2 Add(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public override Vector2 Change(Vector2 start, Vector2 end) => new Vector2(end.x - start.x, end.y - start.y);

        public override Vector2 Evaluate(Vector2 start, Vector2 change, float t)
        {
            var value = new Vector2(start.x + change.x * t, start.y + change.y * t);
            return _snapping ? new Vector2(Mathf.Round(value.x), Mathf.Round(value.y)) : value;
        }

        public override float Length(Vector2 change) => Mathf.Sqrt(change.x * change.x + change.y * change.y);
    }

    /// <summary>Axis: 0 all, 1 x only, 2 y only (DOMoveX/DOMoveY keep the other axes as they are).</summary>
    internal sealed class Vector3Plugin : ValuePlugin<Vector3, Vector3>
    {
        public static readonly Vector3Plugin Plain = new Vector3Plugin(0, false);
        public static readonly Vector3Plugin Snapping = new Vector3Plugin(0, true);
        private readonly int _axis;
        private readonly bool _snapping;

        public Vector3Plugin(int axis, bool snapping)
        {
            _axis = axis;
            _snapping = snapping;
        }

        public override Vector3 FromValue(Vector3 value) => value;

        public override Vector3 ToValue(Vector3 value, DG.Tweening.Core.DOGetter<Vector3> current)
        {
            if (_snapping)
                value = new Vector3(Mathf.Round(value.x), Mathf.Round(value.y), Mathf.Round(value.z));
            if (_axis == 0)
                return value;
            Vector3 now = current();
            if (_axis == 1)
                now.x = value.x;
            else
                now.y = value.y;
            return now;
        }

        public override Vector3 Add(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public override Vector3 Change(Vector3 start, Vector3 end)
            => new Vector3(end.x - start.x, end.y - start.y, end.z - start.z);

        public override Vector3 Evaluate(Vector3 start, Vector3 change, float t)
            => new Vector3(start.x + change.x * t, start.y + change.y * t, start.z + change.z * t);

        public override float Length(Vector3 change)
        {
            switch (_axis)
            {
                case 1:
                    return Mathf.Abs(change.x);
                case 2:
                    return Mathf.Abs(change.y);
                default:
                    return Mathf.Sqrt(change.x * change.x + change.y * change.y + change.z * change.z);
            }
        }
    }

    /// <summary>With alphaOnly only the alpha moves (DOFade), the color channels stay as they are.</summary>
    internal sealed class ColorPlugin : ValuePlugin<Color, Color>
    {
        public static readonly ColorPlugin Full = new ColorPlugin(false);
        public static readonly ColorPlugin AlphaOnly = new ColorPlugin(true);
        private readonly bool _alphaOnly;

        private ColorPlugin(bool alphaOnly)
        {
            _alphaOnly = alphaOnly;
        }

        public override Color FromValue(Color value) => value;

        public override Color ToValue(Color value, DG.Tweening.Core.DOGetter<Color> current)
        {
            if (!_alphaOnly)
                return value;
            Color now = current();
            now.a = value.a;
            return now;
        }

        public override Color Add(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);

        public override Color Change(Color start, Color end)
            => new Color(end.r - start.r, end.g - start.g, end.b - start.b, end.a - start.a);

        public override Color Evaluate(Color start, Color change, float t)
            => new Color(start.r + change.r * t, start.g + change.g * t, start.b + change.b * t, start.a + change.a * t);

        public override float Length(Color change)
            => Mathf.Sqrt(change.r * change.r + change.g * change.g + change.b * change.b + change.a * change.a);
    }

    /// <summary>RotateMode.Fast: euler angles, each axis taking its shorter way (so a full 360 turn is no turn).</summary>
    internal sealed class QuaternionPlugin : ValuePlugin<Quaternion, Vector3>
    {
        public static readonly QuaternionPlugin Fast = new QuaternionPlugin();

        public override Vector3 FromValue(Quaternion value) => value.eulerAngles;
        public override Quaternion ToValue(Vector3 value, DG.Tweening.Core.DOGetter<Quaternion> current) => Quaternion.Euler(value);
        public override Vector3 Add(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public override Vector3 Change(Vector3 start, Vector3 end)
            => new Vector3(Shorter(end.x - start.x), Shorter(end.y - start.y), Shorter(end.z - start.z));

        public override Vector3 Evaluate(Vector3 start, Vector3 change, float t)
            => new Vector3(start.x + change.x * t, start.y + change.y * t, start.z + change.z * t);

        public override float Length(Vector3 change)
            => Mathf.Sqrt(change.x * change.x + change.y * change.y + change.z * change.z);

        private static float Shorter(float angle)
        {
            angle %= 360f;
            if (angle > 180f)
                angle -= 360f;
            else if (angle < -180f)
                angle += 360f;
            return angle;
        }
    }
}
