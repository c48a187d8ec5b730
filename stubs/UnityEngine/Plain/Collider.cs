// Stand-in for UnityEngine.Collider and its kinds, CharacterController and PhysicsMaterial (Unity engine): shapes keep their sizes, give real bounds and closest points from their transform; nothing ever collides.
using System;

namespace UnityEngine
{
    public enum PhysicsMaterialCombine
    {
        Average = 0,
        Minimum = 2,
        Multiply = 1,
        Maximum = 3
    }

    public class PhysicsMaterial : Object
    {
        public PhysicsMaterial()
        {
            name = string.Empty;
        }

        public PhysicsMaterial(string name)
        {
            this.name = name;
        }

        public float bounciness { get; set; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public PhysicsMaterialCombine frictionCombine { get; set; }
        public PhysicsMaterialCombine bounceCombine { get; set; }
    }

    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    internal static class BoundsMath
    {
        // A local box carried through the transform, as a world axis-aligned box.
        public static Bounds ToWorld(Transform t, Vector3 center, Vector3 size)
        {
            var extents = size * 0.5f;
            var result = new Bounds(t.TransformPoint(center - extents), Vector3.zero);
            for (var i = 1; i < 8; i++)
            {
                var corner = new Vector3(
                    (i & 1) == 0 ? -extents.x : extents.x,
                    (i & 2) == 0 ? -extents.y : extents.y,
                    (i & 4) == 0 ? -extents.z : extents.z);
                result.Encapsulate(t.TransformPoint(center + corner));
            }
            return result;
        }

        public static float MaxScale(Transform t)
        {
            var s = t.lossyScale;
            return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }
    }

    public class Collider : Component
    {
        private PhysicsMaterial _material;

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }

        public PhysicsMaterial material
        {
            get
            {
                if (_material == null)
                {
                    var source = sharedMaterial;
                    _material = source != null
                        ? new PhysicsMaterial(source.name + " (Instance)")
                        {
                            bounciness = source.bounciness,
                            dynamicFriction = source.dynamicFriction,
                            staticFriction = source.staticFriction,
                            frictionCombine = source.frictionCombine,
                            bounceCombine = source.bounceCombine
                        }
                        : new PhysicsMaterial();
                    sharedMaterial = _material;
                }
                return _material;
            }
            set
            {
                _material = value;
                sharedMaterial = value;
            }
        }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // Shapes with no geometry here give the point back, as if it were inside.
        public virtual Vector3 ClosestPoint(Vector3 position) => position;

        // There is no collision world: rays hit nothing.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        public override Bounds bounds => BoundsMath.ToWorld(transform, center, size);

        public override Vector3 ClosestPoint(Vector3 position)
        {
            var t = transform;
            var local = t.InverseTransformPoint(position) - center;
            var half = size * 0.5f;
            local.x = Mathf.Clamp(local.x, -half.x, half.x);
            local.y = Mathf.Clamp(local.y, -half.y, half.y);
            local.z = Mathf.Clamp(local.z, -half.z, half.z);
            return t.TransformPoint(local + center);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        private float WorldRadius => radius * BoundsMath.MaxScale(transform);

        public override Bounds bounds
        {
            get
            {
                var r = WorldRadius;
                return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            var worldCenter = transform.TransformPoint(center);
            var offset = position - worldCenter;
            var r = WorldRadius;
            return offset.magnitude <= r ? position : worldCenter + offset.normalized * r;
        }
    }

    /// <summary>
    /// There is no ClosestPoint override here, so a capsule returns the query point unchanged, as
    /// the base Collider does. Unity returns the nearest point on the capsule's surface for points
    /// outside it.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        public override Bounds bounds
        {
            get
            {
                var length = Math.Max(height, radius * 2f);
                var size = new Vector3(radius * 2f, radius * 2f, radius * 2f);
                if (direction == 0) size.x = length;
                else if (direction == 2) size.z = length;
                else size.y = length;
                return BoundsMath.ToWorld(transform, center, size);
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        public override Bounds bounds =>
            sharedMesh != null ? BoundsMath.ToWorld(transform, sharedMesh.bounds.center, sharedMesh.bounds.size) : base.bounds;
    }

    public class CharacterController : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public float stepOffset { get; set; } = 0.3f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        // Nothing blocks the motion here: the transform moves by all of it, touching nothing.
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
            // The controller is never grounded here, even after moving down onto something. In
            // Unity, a Move whose bottom touches ground sets isGrounded to true and returns the
            // Below flag.
            isGrounded = false;
            return CollisionFlags.None;
        }

        public override Bounds bounds
        {
            get
            {
                var size = new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f);
                return BoundsMath.ToWorld(transform, center, size);
            }
        }
    }
}
