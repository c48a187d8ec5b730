// Stand-in for UnityEngine.Random (Unity engine): seedable xorshift128 generator; starts from seed 0 so runs repeat.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            private int s0;
            private int s1;
            private int s2;
            private int s3;

            internal State(uint a, uint b, uint c, uint d)
            {
                s0 = (int)a;
                s1 = (int)b;
                s2 = (int)c;
                s3 = (int)d;
            }

            internal uint A => (uint)s0;
            internal uint B => (uint)s1;
            internal uint C => (uint)s2;
            internal uint D => (uint)s3;
        }

        private static uint x;
        private static uint y;
        private static uint z;
        private static uint w;

        /// <summary>
        /// Unity seeds its generator differently on each run rather than from a fixed seed, so the
        /// sequences seen here do not match Unity's.
        /// </summary>
        static Random()
        {
            InitState(0);
        }

        public static void InitState(int seed)
        {
            x = (uint)seed;
            y = x * 1812433253u + 1u;
            z = y * 1812433253u + 1u;
            w = z * 1812433253u + 1u;
            if ((x | y | z | w) == 0u)
            {
                w = 1u;
            }
        }

        public static State state
        {
            get => new State(x, y, z, w);
            set
            {
                x = value.A;
                y = value.B;
                z = value.C;
                w = value.D;
            }
        }

        private static uint NextUInt()
        {
            uint t = x ^ (x << 11);
            x = y;
            y = z;
            z = w;
            w = w ^ (w >> 19) ^ t ^ (t >> 8);
            return w;
        }

        // A float in [0, 1], both ends included.
        public static float value => (NextUInt() & 0x7FFFFFu) / (float)0x7FFFFF;

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + NextUInt() % (uint)(maxExclusive - minInclusive));
            }
            if (minInclusive > maxExclusive)
            {
                return (int)(minInclusive - NextUInt() % (uint)(minInclusive - maxExclusive));
            }
            return minInclusive;
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 dir = onUnitSphere;
                float r = (float)Math.Pow(value, 1.0 / 3.0);
                return dir * r;
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float zc = Range(-1f, 1f);
                float angle = Range(0f, Mathf.PI * 2f);
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - zc * zc));
                return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), zc);
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, Mathf.PI * 2f);
                float r = (float)Math.Sqrt(value);
                return new Vector2(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
            }
        }
    }
}
