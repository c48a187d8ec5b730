// Stand-in for DebugPlus (debug drawing and on-screen log helper): nothing is drawn or shown; the
// calls return a chainable handle that keeps the color and duration given.
using UnityEngine;

public static class DebugPlus
{
    public sealed class Drawing
    {
        public UnityEngine.Color color = UnityEngine.Color.white;
        public float duration;

        public Drawing Color(UnityEngine.Color value)
        {
            color = value;
            return this;
        }

        public Drawing Duration(float value)
        {
            duration = value;
            return this;
        }
    }

    public static Drawing DrawLine(Vector3 start, Vector3 end) => new Drawing();

    public static Drawing DrawCube(Vector3 position, Vector3 size) => new Drawing();

    public static Drawing DrawSphere(Vector3 position, float radius) => new Drawing();

    public static Drawing LogOnScreen(object message) => new Drawing();
}
