// Stand-in for DOTween's easing (DG.Tweening.Core.Easing.EaseManager): the easing curves of the eases the game uses.
using System;

namespace DG.Tweening.Core
{
    internal static class EaseManager
    {
        private const float HalfPi = (float)(Math.PI / 2);
        private const float Pi = (float)Math.PI;

        /// <summary>Eased progress for t in [0,1]; back eases overshoot by overshoot (DOTween's 1.70158 by default).</summary>
        public static float Evaluate(Ease ease, float t, float overshoot)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine:
                    return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Pi * t) - 1f);
                case Ease.InQuad:
                    return t * t;
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                {
                    float u = t - 1f;
                    return u * u * u + 1f;
                }
                case Ease.InOutCubic:
                {
                    if (t < 0.5f)
                        return 4f * t * t * t;
                    float u = 2f * t - 2f;
                    return 0.5f * u * u * u + 1f;
                }
                case Ease.OutQuart:
                {
                    float u = t - 1f;
                    return 1f - u * u * u * u;
                }
                case Ease.InExpo:
                    return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
                case Ease.InCirc:
                    return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
                case Ease.InBack:
                    return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack:
                {
                    float u = t - 1f;
                    return u * u * ((overshoot + 1f) * u + overshoot) + 1f;
                }
                case Ease.OutBounce:
                    return OutBounce(t);
                // Any ease not listed above, such as InOutQuad or OutElastic, falls through to
                // this OutQuad curve in this stub, whereas DOTween gives each Ease value its own
                // curve.
                default:
                    // OutQuad, also DOTween's default ease.
                    return -t * (t - 2f);
            }
        }

        private static float OutBounce(float t)
        {
            if (t < 1f / 2.75f)
                return 7.5625f * t * t;
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
