// Stand-in for UnityEngine.AnimationCurve (Unity engine): keys kept sorted by time, evaluated by cubic Hermite
// interpolation of the keys' tangents, clamped to the first and last key outside their range.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        private List<Keyframe> m_Curve = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get => m_Curve.ToArray();
            set
            {
                m_Curve.Clear();
                if (value != null)
                {
                    m_Curve.AddRange(value);
                }
                Sort();
            }
        }

        public int length => m_Curve.Count;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        // Sets both tangents of a key to the mean of the slopes towards its neighbours (a weight of 0 in Unity's terms).
        public void SmoothTangents(int index, float weight)
        {
            if (index < 0 || index >= m_Curve.Count || m_Curve.Count < 2)
            {
                return;
            }
            Keyframe k = m_Curve[index];
            float slopeIn = 0f;
            float slopeOut = 0f;
            int count = 0;
            if (index > 0)
            {
                Keyframe p = m_Curve[index - 1];
                slopeIn = (k.value - p.value) / (k.time - p.time);
                count++;
            }
            if (index < m_Curve.Count - 1)
            {
                Keyframe n = m_Curve[index + 1];
                slopeOut = (n.value - k.value) / (n.time - k.time);
                count++;
            }
            float tangent = (slopeIn + slopeOut) / count;
            k.inTangent = tangent;
            k.outTangent = tangent;
            m_Curve[index] = k;
        }

        public float Evaluate(float time)
        {
            int count = m_Curve.Count;
            if (count == 0)
            {
                return 0f;
            }
            // Before the first key or after the last, the end key's value is held, as Unity does
            // under its default wrap modes; this stub has no preWrapMode or postWrapMode, so
            // looping or ping-pong curves cannot be imitated.
            if (count == 1 || time <= m_Curve[0].time)
            {
                return m_Curve[0].value;
            }
            if (time >= m_Curve[count - 1].time)
            {
                return m_Curve[count - 1].value;
            }
            int i = 1;
            while (m_Curve[i].time < time)
            {
                i++;
            }
            Keyframe a = m_Curve[i - 1];
            Keyframe b = m_Curve[i];
            float dt = b.time - a.time;
            if (dt <= 0f)
            {
                return b.value;
            }
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
            {
                return a.value;
            }
            float s = (time - a.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * a.value + h10 * a.outTangent * dt + h01 * b.value + h11 * b.inTangent * dt;
        }

        private void Sort()
        {
            m_Curve.Sort((l, r) => l.time.CompareTo(r.time));
        }

        public bool Equals(AnimationCurve other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (other.m_Curve.Count != m_Curve.Count)
            {
                return false;
            }
            for (int i = 0; i < m_Curve.Count; i++)
            {
                if (!m_Curve[i].Equals(other.m_Curve[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (Keyframe k in m_Curve)
            {
                hash = hash * 31 + k.time.GetHashCode() ^ k.value.GetHashCode();
            }
            return hash;
        }
    }
}
