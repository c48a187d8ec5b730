// Stand-in for UnityEngine.Splines (Unity Splines package): a spline with no knots (none can come from a
// scene here): it has no length and evaluates to its origin.
namespace UnityEngine.Splines
{
    public class Spline
    {
        public float GetLength() => 0f;

        public bool Evaluate(float t, out Vector3 position, out Vector3 tangent, out Vector3 upVector)
        {
            position = Vector3.zero;
            tangent = Vector3.zero;
            upVector = Vector3.up;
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
