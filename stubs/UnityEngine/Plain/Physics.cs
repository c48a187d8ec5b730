// Stand-in for UnityEngine.Physics and its query types (Unity engine): there is no collision world here, so every query hits nothing (false, 0 or an empty array); settings are kept.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex => -1;
        public Collider collider => null;
        public Transform transform => null;
        public Rigidbody rigidbody => null;
    }

    public struct ContactPoint
    {
        public Vector3 point => default;
        public Vector3 normal => default;
        public Collider thisCollider => null;
    }

    // The report of a collision; none happen here, so the engine never makes one.
    public class Collision
    {
        public Collider collider => null;
        public GameObject gameObject => null;
        public Transform transform => null;
        public Rigidbody rigidbody => null;
        public Vector3 relativeVelocity => default;
        public int contactCount => 0;
        public ContactPoint[] contacts => Array.Empty<ContactPoint>();

        public ContactPoint GetContact(int index) => throw new ArgumentOutOfRangeException(nameof(index));
    }

    public class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // Raycast
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            false;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            return false;
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => false;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            return false;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Array.Empty<RaycastHit>();

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;

        // SphereCast
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            return false;
        }

        public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            false;

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            return false;
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Array.Empty<RaycastHit>();

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Array.Empty<RaycastHit>();

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;

        // Linecast
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => false;

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            return false;
        }

        // Overlaps and checks
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Array.Empty<Collider>();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Array.Empty<Collider>();

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => false;

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => false;

        // Nothing collides here, so there is nothing to ignore.
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
        }

        // Nothing to bring up to date: there is no physics scene.
        public static void SyncTransforms()
        {
        }
    }

    // Frustum planes from a camera and box tests against them: real geometry.
    public sealed class GeometryUtility
    {
        /// <summary>
        /// The planes are built from the camera transform's position and rotation plus its clip
        /// distances, field of view, aspect and orthographic size, in the order left, right,
        /// bottom, top, near, far. A custom projection matrix or a scaled transform does not change
        /// them here, while Unity takes the planes from the camera's projection and world-to-camera
        /// matrices.
        /// </summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            var t = camera.transform;
            var position = t.position;
            var rotation = t.rotation;
            var forward = rotation * Vector3.forward;
            var up = rotation * Vector3.up;
            var right = rotation * Vector3.right;
            var near = camera.nearClipPlane;
            var far = camera.farClipPlane;
            var planes = new Plane[6];
            if (camera.orthographic)
            {
                var halfHeight = camera.orthographicSize;
                var halfWidth = halfHeight * camera.aspect;
                planes[0] = new Plane(right, position - right * halfWidth);
                planes[1] = new Plane(-right, position + right * halfWidth);
                planes[2] = new Plane(up, position - up * halfHeight);
                planes[3] = new Plane(-up, position + up * halfHeight);
            }
            else
            {
                var tanY = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                var tanX = tanY * camera.aspect;
                // Each side plane holds the camera position; its normal points into the frustum.
                planes[0] = new Plane((right + forward * tanX).normalized, position);
                planes[1] = new Plane((-right + forward * tanX).normalized, position);
                planes[2] = new Plane((up + forward * tanY).normalized, position);
                planes[3] = new Plane((-up + forward * tanY).normalized, position);
            }
            planes[4] = new Plane(forward, position + forward * near);
            planes[5] = new Plane(-forward, position + forward * far);
            return planes;
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            var center = bounds.center;
            var extents = bounds.extents;
            foreach (var plane in planes)
            {
                var normal = plane.normal;
                var reach = Mathf.Abs(normal.x) * extents.x + Mathf.Abs(normal.y) * extents.y +
                            Mathf.Abs(normal.z) * extents.z;
                if (plane.GetDistanceToPoint(center) + reach < 0f)
                    return false;
            }
            return true;
        }
    }
}
