// Stand-in for Blobcreate.ProjectileToolkit.Projectile: launch velocities of a ballistic arc under
// Physics.gravity (no drag), worked out from the kinematics.
using UnityEngine;

namespace Blobcreate.ProjectileToolkit
{
    public static class Projectile
    {
        // Lands on end after flying for time seconds.
        public static Vector3 VelocityByTime(Vector3 start, Vector3 end, float time)
        {
            return (end - start) / time - 0.5f * time * Physics.gravity;
        }

        // The arc's top is heightFromEnd above end (or at start's height if that is higher).
        public static Vector3 VelocityByHeight(Vector3 start, Vector3 end, float heightFromEnd)
        {
            var g = Mathf.Abs(Physics.gravity.y);
            var apex = Mathf.Max(end.y + Mathf.Max(0f, heightFromEnd), start.y);
            var rise = apex - start.y;
            var fall = apex - end.y;
            var vy = Mathf.Sqrt(2f * g * rise);
            var time = vy / g + Mathf.Sqrt(2f * fall / g);
            var horizontal = new Vector3(end.x - start.x, 0f, end.z - start.z);
            if (time <= 0f)
            {
                return Vector3.zero;
            }
            return horizontal / time + Vector3.up * vy;
        }

        // The arc is y = a*x^2 + b*x in the vertical plane through start and end (x: horizontal
        // distance from start, y: height above start); a is negative for an arc that falls back.
        public static Vector3 VelocityByA(Vector3 start, Vector3 end, float a)
        {
            var g = Mathf.Abs(Physics.gravity.y);
            var horizontal = new Vector3(end.x - start.x, 0f, end.z - start.z);
            var distance = horizontal.magnitude;
            var height = end.y - start.y;
            if (distance <= 0f || a >= 0f)
            {
                return Vector3.zero;
            }
            var b = (height - a * distance * distance) / distance;
            var vx = Mathf.Sqrt(-g / (2f * a));
            return horizontal / distance * vx + Vector3.up * (b * vx);
        }
    }
}
