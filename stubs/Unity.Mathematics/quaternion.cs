// Stand-in for Unity.Mathematics.quaternion and float3 (Unity Mathematics package): the parts the game uses,
// converting to and from UnityEngine's Quaternion and Vector3 as the package does inside Unity.
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
    }

    public struct quaternion
    {
        private readonly float x;
        private readonly float y;
        private readonly float z;
        private readonly float w;

        private quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        // forward and up as the package expects them: unit length and not parallel.
        public static quaternion LookRotation(float3 forward, float3 up) => Quaternion.LookRotation(forward, up);

        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }
}
