/*
 * Curve maps an EaseType's int value to one of ten In curves and one of four variants. Ease and
 * Vector3ElasticOut then blend from start to end by that curve's output, and t is never clamped.
 */
using UnityEngine;

/// <summary>
/// The curves named by EaseType, taking a value from a start to an end as t goes from 0 to 1.
/// </summary>
public static class Easing
{
    public static float Ease(EaseType type, float from, float to, float t)
    {
        // Example with Lerp: from 10, to 20, t 0.5 gives 10 + 10 * 0.5 = 15.
        return from + (to - from) * Curve(type, t);
    }

    public static Vector3 Vector3ElasticOut(Vector3 from, Vector3 to, float t)
    {
        return Vector3.LerpUnclamped(from, to, Curve(EaseType.ElasticOut, t));
    }

    private static float Curve(EaseType type, float t)
    {
        if (type == EaseType.Lerp)
            return t;

        // Each family's In curve gives the other three: Out mirrors it, InOut and OutIn join halves.
        int family = ((int)type - 1) / 4;
        // Example: an int value of 6 gives family 5 / 4 = 1, which is cubic, and variant 5 % 4 =
        // 1, which is Out.
        switch (((int)type - 1) % 4)
        {
            case 0: return In(family, t);
            case 1: return 1f - In(family, 1f - t);
            // Example for quadratic InOut at t 0.25: In(0.5) = 0.25, halved to 0.125.
            case 2: return t < 0.5f ? In(family, t * 2f) * 0.5f : 1f - In(family, (1f - t) * 2f) * 0.5f;
            default: return t < 0.5f ? (1f - In(family, 1f - t * 2f)) * 0.5f : 0.5f + In(family, t * 2f - 1f) * 0.5f;
        }
    }

    private static float In(int family, float t)
    {
        switch (family)
        {
            case 0: return t * t;
            case 1: return t * t * t;
            case 2: return t * t * t * t;
            case 3: return t * t * t * t * t;
            case 4: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
            // The guard makes t 0 return exactly 0, because 2^-10 is not zero.
            case 5: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
            case 6: return 1f - Mathf.Sqrt(Mathf.Max(0f, 1f - t * t));
            case 7: return t <= 0f ? 0f : t >= 1f ? 1f : -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * 2f * Mathf.PI / 0.3f);
            case 8: return t * t * (2.70158f * t - 1.70158f);
            // Bounce In is BounceOut mirrored in both t and value.
            default: return 1f - BounceOut(1f - t);
        }
    }

    private static float BounceOut(float t)
    {
        // This is four parabolas; at t 1 the last one gives 7.5625 * (0.125 / 2.75)² + 0.984375 =
        // 1.
        if (t < 1f / 2.75f)
            return 7.5625f * t * t;
        if (t < 2f / 2.75f)
            return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
        if (t < 2.5f / 2.75f)
            return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
        return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
    }
}
