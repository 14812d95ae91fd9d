// Stand-in for the Unity engine: AnimationCurve and Keyframe, evaluated for real
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;
        private float inSlope;
        private float outSlope;
        private bool hasTangents;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inSlope = 0f;
            outSlope = 0f;
            hasTangents = false;
        }

        public float inTangent
        {
            get { return inSlope; }
            set { inSlope = value; hasTangents = true; }
        }

        public float outTangent
        {
            get { return outSlope; }
            set { outSlope = value; hasTangents = true; }
        }

        internal bool HasTangents
        {
            get { return hasTangents; }
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] sorted;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])sorted.Clone(); }
            set
            {
                sorted = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
            }
        }

        // Clamped outside the keys; Hermite between two keys with their tangents, linear when neither has any.
        public float Evaluate(float time)
        {
            if (sorted.Length == 0)
            {
                return 0f;
            }
            if (time <= sorted[0].time)
            {
                return sorted[0].value;
            }
            int last = sorted.Length - 1;
            if (time >= sorted[last].time)
            {
                return sorted[last].value;
            }
            int i = 0;
            while (time >= sorted[i + 1].time)
            {
                i++;
            }
            Keyframe k0 = sorted[i];
            Keyframe k1 = sorted[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k1.value;
            }
            float s = (time - k0.time) / dt;
            if (!k0.HasTangents && !k1.HasTangents)
            {
                return k0.value + (k1.value - k0.value) * s;
            }
            float slope = (k1.value - k0.value) / dt;
            float m0 = k0.HasTangents ? k0.outTangent : slope;
            float m1 = k1.HasTangents ? k1.inTangent : slope;
            if (float.IsInfinity(m0) || float.IsInfinity(m1))
            {
                return k0.value;
            }
            float s2 = s * s;
            float s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * m0
                + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * m1;
        }
    }
}
