// Stand-in for the Unity engine: AnimationCurve and Keyframe, evaluated for real
using System;

namespace UnityEngine
{
    // A key with flat tangents, as new Keyframe(time, value) makes it.
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] sorted;

        public AnimationCurve(params Keyframe[] keys)
        {
            sorted = (Keyframe[])keys.Clone();
            Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
        }

        // Clamped outside the keys; Hermite between two keys with their flat tangents.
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
            return k0.value + (k1.value - k0.value) * s * s * (3f - 2f * s);
        }
    }
}
