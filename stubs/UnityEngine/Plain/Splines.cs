// Stand-in for UnityEngine.Splines (Unity Splines package): a spline with no knots (none can come from a scene here): it has no length and evaluates to its origin.
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public class Spline
    {
        public float GetLength() => 0f;

        public bool Evaluate(float t, out float3 position, out float3 tangent, out float3 upVector)
        {
            position = default;
            tangent = default;
            upVector = new float3(0f, 1f, 0f);
            return false;
        }
    }

    public sealed class SplineContainer : MonoBehaviour
    {
        public Spline Spline { get; set; } = new Spline();
    }

    public class SplineInstantiate : MonoBehaviour
    {
        public float MinSpacing { get; set; } = 1f;
    }
}
