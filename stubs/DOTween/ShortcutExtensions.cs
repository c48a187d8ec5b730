// Stand-in for DOTween's shortcut extensions (DG.Tweening.ShortcutExtensions and its UI and physics modules).
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>Each shortcut tweens one property of its receiver and takes the receiver as target.</summary>
    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        /// <summary>Sends this target's tweens to their end; withCallbacks also fires Sequences' inner callbacks.</summary>
        public static int DOComplete(this Component target, bool withCallbacks = false)
            => DOTween.Complete(target, withCallbacks);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue,
            float duration, bool snapping = false)
            => Vector3Tween(target, () => target.position, x => target.position = x, endValue, duration,
                snapping ? Vector3Plugin.Snapping : Vector3Plugin.Plain);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue,
            float duration, bool snapping = false)
            => Vector3Tween(target, () => target.position, x => target.position = x, new Vector3(endValue, 0f, 0f),
                duration, new Vector3Plugin(1, snapping));

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue,
            float duration, bool snapping = false)
            => Vector3Tween(target, () => target.position, x => target.position = x, new Vector3(0f, endValue, 0f),
                duration, new Vector3Plugin(2, snapping));

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue,
            float duration, bool snapping = false)
            => Vector3Tween(target, () => target.localPosition, x => target.localPosition = x, endValue, duration,
                snapping ? Vector3Plugin.Snapping : Vector3Plugin.Plain);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target,
            Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var tween = DOTween.Create<Quaternion, Vector3, QuaternionOptions>(() => target.rotation,
                x => target.rotation = x, endValue, duration, QuaternionPlugin.Fast);
            tween.target = target;
            return tween;
        }

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target,
            Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var tween = DOTween.Create<Quaternion, Vector3, QuaternionOptions>(() => target.localRotation,
                x => target.localRotation = x, endValue, duration, QuaternionPlugin.Fast);
            tween.target = target;
            return tween;
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue,
            float duration)
            => Vector3Tween(target, () => target.localScale, x => target.localScale = x, endValue, duration,
                Vector3Plugin.Plain);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue,
            float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        /// <summary>Punches localPosition toward punch and springs back, vibrato times, ending where it began.</summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f, bool snapping = false)
            => Punch(target, () => target.localPosition, x => target.localPosition = x, punch, duration, vibrato,
                elasticity, snapping);

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f)
            => Punch(target, () => target.localScale, x => target.localScale = x, punch, duration, vibrato,
                elasticity, false);

        /// <summary>Shakes localPosition by up to strength, vibrato shakes per second, back to rest at the end.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f,
            int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true,
            ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
            => DOShakePosition(target, duration, new Vector3(strength, strength, strength), vibrato, randomness,
                snapping, fadeOut, randomnessMode);

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength,
            int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true,
            ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
            => Shake(target, () => target.localPosition, x => target.localPosition = x, duration, strength, vibrato,
                randomness, snapping, fadeOut, false);

        /// <summary>Jumps numJumps times (peak jumpPower above the straight line) to endValue; a Sequence.</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps,
            float duration, bool snapping = false)
        {
            if (numJumps < 1)
                numJumps = 1;
            Vector3 start = default;
            var jump = DOTween.CreateCustom(target, duration, () =>
            {
                start = target.position;
                return true;
            }, t =>
            {
                float hop = t >= 1f ? 0f : t * numJumps % 1f;
                var position = new Vector3(
                    start.x + (endValue.x - start.x) * t,
                    start.y + (endValue.y - start.y) * t + jumpPower * 4f * hop * (1f - hop),
                    start.z + (endValue.z - start.z) * t);
                target.position = snapping ? Round(position) : position;
            }).SetEase(Ease.Linear);
            var sequence = DOTween.Sequence().SetTarget(target);
            sequence.Append(jump);
            return sequence;
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Rigidbody target, Vector3 endValue,
            float duration, bool snapping = false)
            => Vector3Tween(target, () => target.position, target.MovePosition, endValue, duration,
                snapping ? Vector3Plugin.Snapping : Vector3Plugin.Plain);

        /// <summary>
        /// Moves along a Catmull-Rom curve from the current position through the waypoints at even speed
        /// (SetSpeedBased: duration is units per second).
        /// </summary>
        public static Tweener DOPath(this Rigidbody target, Vector3[] path, float duration, PathType pathType,
            PathMode pathMode = PathMode.Full3D)
        {
            CatmullRomPath curve = null;
            var waypoints = (Vector3[])path.Clone();
            var tween = DOTween.CreateCustom(target, duration, () =>
            {
                curve = new CatmullRomPath(target.position, waypoints);
                return true;
            }, t => target.MovePosition(curve.Evaluate(t)), () => curve.Length);
            return tween;
        }

        public static TweenerCore<float, float, FloatOptions> DOFieldOfView(this Camera target, float endValue,
            float duration)
            => FloatTween(target, () => target.fieldOfView, x => target.fieldOfView = x, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue,
            float duration)
            => FloatTween(target, () => target.alpha, x => target.alpha = x, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue,
            float duration)
        {
            var tween = DOTween.Create<Color, Color, ColorOptions>(() => target.color, x => target.color = x,
                new Color(0f, 0f, 0f, endValue), duration, ColorPlugin.AlphaOnly);
            tween.target = target;
            return tween;
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue,
            float duration)
        {
            var tween = DOTween.Create<Color, Color, ColorOptions>(() => target.color, x => target.color = x,
                endValue, duration, ColorPlugin.Full);
            tween.target = target;
            return tween;
        }

        public static TweenerCore<float, float, FloatOptions> DOValue(this Slider target, float endValue,
            float duration, bool snapping = false)
        {
            var tween = DOTween.Create<float, float, FloatOptions>(() => target.value, x => target.value = x,
                endValue, duration, snapping ? FloatPlugin.Snapping : FloatPlugin.Plain);
            tween.target = target;
            return tween;
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target,
            Vector2 endValue, float duration, bool snapping = false)
        {
            var tween = DOTween.Create<Vector2, Vector2, VectorOptions>(() => target.anchoredPosition,
                x => target.anchoredPosition = x, endValue, duration,
                snapping ? Vector2Plugin.Snapping : Vector2Plugin.Plain);
            tween.target = target;
            return tween;
        }

        /// <summary>Shakes anchoredPosition in its plane by up to strength, back to rest at the end.</summary>
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f,
            int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true,
            ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
            => Shake(target, () => target.anchoredPosition, x => target.anchoredPosition = x, duration,
                new Vector3(strength, strength, 0f), vibrato, randomness, snapping, fadeOut, true);

        private static TweenerCore<Vector3, Vector3, VectorOptions> Vector3Tween(object target, DOGetter<Vector3> getter,
            DOSetter<Vector3> setter, Vector3 endValue, float duration, Vector3Plugin plugin)
        {
            var tween = DOTween.Create<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, plugin);
            tween.target = target;
            return tween;
        }

        private static TweenerCore<float, float, FloatOptions> FloatTween(object target, DOGetter<float> getter,
            DOSetter<float> setter, float endValue, float duration)
        {
            var tween = DOTween.Create<float, float, FloatOptions>(getter, setter, endValue, duration,
                FloatPlugin.Plain);
            tween.target = target;
            return tween;
        }

        /// <summary>
        /// Half-swings: the first reaches punch, each later one is smaller, those going the other way are scaled by
        /// elasticity, and the last ends at rest.
        /// </summary>
        private static Tweener Punch(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch,
            float duration, int vibrato, float elasticity, bool snapping)
        {
            Vector3 rest = default;
            // The number of half-swings here is vibrato + 1 whatever the duration, so vibrato 10
            // gives 11 for a 0.2 or a 2 second punch; DOTween derives its count from vibrato times
            // duration, with at least 2, so a longer punch vibrates more there.
            int swings = Mathf.Max(1, vibrato) + 1;
            elasticity = Mathf.Clamp01(elasticity);
            return DOTween.CreateCustom(target, duration, () =>
            {
                rest = getter();
                return true;
            }, t =>
            {
                float x = t * swings;
                int k = Mathf.Min((int)x, swings - 1);
                float f = t >= 1f ? 0f : Mathf.Sin(Mathf.PI * (x - k)) * (1f - (float)k / swings) *
                                         (k % 2 == 0 ? 1f : -elasticity);
                var value = new Vector3(rest.x + punch.x * f, rest.y + punch.y * f, rest.z + punch.z * f);
                setter(snapping ? Round(value) : value);
            });
        }

        /// <summary>
        /// vibrato*duration shake points, each roughly opposite the last (randomness in degrees turns it), fading
        /// with fadeOut; the last point is the rest position. Random comes from UnityEngine.Random (seedable).
        /// </summary>
        private static Tweener Shake(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration,
            Vector3 strength, int vibrato, float randomness, bool snapping, bool fadeOut, bool planar)
        {
            Vector3 rest = default;
            Vector3[] points = null;
            return DOTween.CreateCustom(target, duration, () =>
            {
                rest = getter();
                points = ShakePoints(duration, strength, vibrato, randomness, fadeOut, planar);
                return true;
            }, t =>
            {
                // Every shake point gets an equal share of t here, fadeOut or not; DOTween with
                // fadeOut gives later points longer spans, so its shake slows as it fades.
                float x = t * points.Length;
                int i = Mathf.Min((int)x, points.Length - 1);
                Vector3 from = i == 0 ? default : points[i - 1];
                Vector3 to = points[i];
                float f = Mathf.Clamp01(x - i);
                var value = new Vector3(
                    rest.x + from.x + (to.x - from.x) * f,
                    rest.y + from.y + (to.y - from.y) * f,
                    rest.z + from.z + (to.z - from.z) * f);
                setter(snapping ? Round(value) : value);
            });
        }

        private static Vector3[] ShakePoints(float duration, Vector3 strength, int vibrato, float randomness,
            bool fadeOut, bool planar)
        {
            int count = Mathf.Max(2, (int)(vibrato * duration));
            var points = new Vector3[count];
            Vector3 direction = RandomDirection(planar);
            float turn = Mathf.Clamp(randomness, 0f, 180f) / 90f;
            for (int i = 0; i < count - 1; i++)
            {
                Vector3 r = RandomDirection(planar);
                var next = new Vector3(-direction.x + r.x * turn, -direction.y + r.y * turn, -direction.z + r.z * turn);
                float length = Mathf.Sqrt(next.x * next.x + next.y * next.y + next.z * next.z);
                direction = length > 0.0001f ? new Vector3(next.x / length, next.y / length, next.z / length) : -direction;
                float decay = fadeOut ? 1f - (float)i / (count - 1) : 1f;
                points[i] = new Vector3(direction.x * strength.x * decay, direction.y * strength.y * decay,
                    direction.z * strength.z * decay);
            }
            points[count - 1] = default;
            return points;
        }

        private static Vector3 RandomDirection(bool planar)
        {
            if (!planar)
            {
                Vector3 v = Random.insideUnitSphere;
                float length = Mathf.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
                return length > 0.0001f ? new Vector3(v.x / length, v.y / length, v.z / length) : new Vector3(0f, 1f, 0f);
            }
            float angle = Random.Range(0f, Mathf.PI * 2f);
            return new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
        }

        private static Vector3 Round(Vector3 v) => new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));

        /// <summary>Catmull-Rom curve through the points, evaluated by distance along it.</summary>
        private sealed class CatmullRomPath
        {
            private const int Resolution = 10;
            private readonly Vector3[] _points;
            private readonly float[] _lengths;

            public CatmullRomPath(Vector3 start, Vector3[] waypoints)
            {
                _points = new Vector3[waypoints.Length + 1];
                _points[0] = start;
                waypoints.CopyTo(_points, 1);
                int segments = _points.Length - 1;
                _lengths = new float[segments * Resolution + 1];
                Vector3 previous = start;
                for (int i = 1; i < _lengths.Length; i++)
                {
                    Vector3 p = Point(i / (float)Resolution);
                    _lengths[i] = _lengths[i - 1] + Distance(previous, p);
                    previous = p;
                }
                Length = _lengths[_lengths.Length - 1];
            }

            public float Length { get; }

            public Vector3 Evaluate(float t)
            {
                if (_points.Length < 2 || Length <= 0f)
                    return _points[_points.Length - 1];
                float distance = Mathf.Clamp01(t) * Length;
                int i = 1;
                while (i < _lengths.Length - 1 && _lengths[i] < distance)
                    i++;
                float span = _lengths[i] - _lengths[i - 1];
                float f = span > 0f ? (distance - _lengths[i - 1]) / span : 0f;
                return Point((i - 1 + f) / Resolution);
            }

            /// <summary>u runs over segments: 1.5 is halfway between points 1 and 2.</summary>
            private Vector3 Point(float u)
            {
                int last = _points.Length - 1;
                int i = Mathf.Min((int)u, last - 1);
                float t = u - i;
                Vector3 p0 = _points[Mathf.Max(i - 1, 0)];
                Vector3 p1 = _points[i];
                Vector3 p2 = _points[i + 1];
                Vector3 p3 = _points[Mathf.Min(i + 2, last)];
                float t2 = t * t;
                float t3 = t2 * t;
                return new Vector3(
                    CatmullRom(p0.x, p1.x, p2.x, p3.x, t, t2, t3),
                    CatmullRom(p0.y, p1.y, p2.y, p3.y, t, t2, t3),
                    CatmullRom(p0.z, p1.z, p2.z, p3.z, t, t2, t3));
            }

            private static float CatmullRom(float p0, float p1, float p2, float p3, float t, float t2, float t3)
                => 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 +
                           (3f * p1 - p0 - 3f * p2 + p3) * t3);

            private static float Distance(Vector3 a, Vector3 b)
            {
                float x = a.x - b.x, y = a.y - b.y, z = a.z - b.z;
                return Mathf.Sqrt(x * x + y * y + z * z);
            }
        }
    }
}
