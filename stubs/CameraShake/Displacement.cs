// Stand-in for CameraShake.Displacement (CameraShake library): a position and Euler-angle offset.
using System;
using UnityEngine;

namespace CameraShake
{
    [Serializable]
    public struct Displacement
    {
        public Vector3 position;
        public Vector3 eulerAngles;

        public Displacement(Vector3 position, Vector3 eulerAngles)
        {
            this.position = position;
            this.eulerAngles = eulerAngles;
        }

        public static Displacement Zero => new Displacement(Vector3.zero, Vector3.zero);

        public Displacement Normalized => new Displacement(position.normalized, eulerAngles.normalized);

        public static Displacement operator +(Displacement a, Displacement b) => new Displacement(a.position + b.position, a.eulerAngles + b.eulerAngles);

        public static Displacement operator -(Displacement a) => new Displacement(-a.position, -a.eulerAngles);

        public static Displacement operator *(Displacement a, float k) => new Displacement(a.position * k, a.eulerAngles * k);

        public static Displacement Scale(Displacement a, Displacement b) => new Displacement(Vector3.Scale(a.position, b.position), Vector3.Scale(a.eulerAngles, b.eulerAngles));

        public Displacement ScaledBy(float positionScale, float rotationScale) => new Displacement(position * positionScale, eulerAngles * rotationScale);

        public static Displacement Lerp(Displacement a, Displacement b, float t) => new Displacement(Vector3.Lerp(a.position, b.position, t), Vector3.Lerp(a.eulerAngles, b.eulerAngles, t));

        public static Displacement InsideUnitSpheres() => new Displacement(UnityEngine.Random.insideUnitSphere, UnityEngine.Random.insideUnitSphere);
    }
}
