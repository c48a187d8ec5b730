// Stand-in for UnityEngine.Rigidbody (Unity engine): keeps its settings; forces change its velocities as the force mode says (no solver: nothing moves the body by itself, nothing collides).
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3
    }

    public class Rigidbody : Component
    {
        private Vector3 _linearVelocity;
        private Vector3 _angularVelocity;
        private float _mass = 1f;
        private bool _sleeping;

        public float mass
        {
            get => _mass;
            set => _mass = Math.Max(value, 1e-7f);
        }

        public Vector3 linearVelocity
        {
            get => _linearVelocity;
            set
            {
                _linearVelocity = value;
                _sleeping = false;
            }
        }

        public Vector3 angularVelocity
        {
            get => _angularVelocity;
            set
            {
                _angularVelocity = ClampAngular(value);
                _sleeping = false;
            }
        }

        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 50f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 centerOfMass { get; set; }

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value
                ? constraints | RigidbodyConstraints.FreezeRotation
                : constraints & ~RigidbodyConstraints.FreezeRotation;
        }

        /// <summary>
        /// centerOfMass stays zero unless it is set, so this is the transform's origin; Unity
        /// derives it from the attached colliders.
        /// </summary>
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

        /// <summary>
        /// The transform is read and written at once here; in Unity the setter moves the physics
        /// body, and the transform follows after the next physics step.
        /// </summary>
        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        /// <summary>
        /// The transform is set at once here; Unity moves the body to this position during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;

        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        public void Sleep()
        {
            _sleeping = true;
            _linearVelocity = Vector3.zero;
            _angularVelocity = Vector3.zero;
        }

        public void WakeUp() => _sleeping = false;

        /// <summary>
        /// Only Sleep sets this, and any velocity write or force clears it. Unity also puts slow
        /// bodies to sleep by itself.
        /// </summary>
        public bool IsSleeping() => _sleeping;

        // Velocity change of one physics step for the force mode.
        private Vector3 Change(Vector3 force, ForceMode mode) => mode switch
        {
            ForceMode.Force => force * (Time.fixedDeltaTime / _mass),
            ForceMode.Acceleration => force * Time.fixedDeltaTime,
            ForceMode.Impulse => force / _mass,
            _ => force
        };

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
                return;
            var change = Change(force, mode);
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) change.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) change.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) change.z = 0f;
            linearVelocity = _linearVelocity + change;
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            AddForce(transform.TransformDirection(force), mode);

        // The body is taken as a unit of inertia per unit of mass (no shape here to give its tensor).
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
                return;
            var change = Change(torque, mode);
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) change.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) change.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) change.z = 0f;
            angularVelocity = _angularVelocity + change;
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) =>
            AddTorque(transform.TransformDirection(torque), mode);

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        // Linear fall-off from the centre to the radius; the push comes from below by upwardsModifier.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius,
            float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var center = worldCenterOfMass;
            var offset = center - explosionPosition;
            var distance = offset.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
                return;
            var from = explosionPosition - new Vector3(0f, upwardsModifier, 0f);
            var direction = (center - from).normalized;
            var scale = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            AddForce(direction * (explosionForce * scale), mode);
        }

        private Vector3 ClampAngular(Vector3 value)
        {
            var magnitude = value.magnitude;
            return magnitude > maxAngularVelocity && magnitude > 0f ? value * (maxAngularVelocity / magnitude) : value;
        }
    }
}
