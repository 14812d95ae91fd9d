// Stand-in for the Unity engine: AudioClip, AudioSource and the audio mixer (state and play time only, nothing is heard)
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] data;
        private int sampleCount;
        private int channelCount;
        private int rate;

        /// <summary>
        /// The stream argument is not read; in Unity it chooses whether the clip is streamed.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.sampleCount = Mathf.Max(0, lengthSamples);
            clip.channelCount = Mathf.Max(1, channels);
            clip.rate = Mathf.Max(1, frequency);
            clip.data = new float[clip.sampleCount * clip.channelCount];
            return clip;
        }

        public int samples
        {
            get { return sampleCount; }
        }

        public int channels
        {
            get { return channelCount; }
        }

        public int frequency
        {
            get { return rate; }
        }

        public float length
        {
            get { return rate > 0 ? (float)sampleCount / rate : 0f; }
        }

        // Interleaved samples, starting at sample frame offsetSamples.
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channelCount;
            if (data == null || start < 0 || start > this.data.Length)
            {
                return false;
            }
            System.Array.Copy(data, 0, this.data, start, Mathf.Min(data.Length, this.data.Length - start));
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channelCount;
            if (data == null || start < 0 || start > this.data.Length)
            {
                return false;
            }
            System.Array.Copy(this.data, start, data, 0, Mathf.Min(data.Length, this.data.Length - start));
            return true;
        }
    }

    // Play time is computed on demand from Time.unscaledTime: position + (now - start) * pitch.
    public class AudioSource : Behaviour
    {
        public bool loop;
        public bool playOnAwake = true;
        public int priority = 128;
        private AudioClip source;
        private float vol = 1f;
        private float pitchValue = 1f;
        private bool playing;
        private float position;
        private float startTime;

        public AudioClip clip
        {
            get { return source; }
            set
            {
                if (!ReferenceEquals(source, value))
                {
                    playing = false;
                    position = 0f;
                }
                source = value;
            }
        }

        public float volume
        {
            get { return vol; }
            set { vol = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return pitchValue; }
            set
            {
                Rebase();
                pitchValue = value;
            }
        }

        public bool isPlaying
        {
            get
            {
                Refresh();
                return playing;
            }
        }

        public float time
        {
            get
            {
                Refresh();
                return playing ? Elapsed() : position;
            }
            set
            {
                Refresh();
                float length = source == null ? 0f : source.length;
                position = Mathf.Clamp(value, 0f, length);
                if (playing && Time.unscaledTime >= startTime)
                {
                    startTime = Time.unscaledTime;
                }
            }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            if (source == null)
            {
                return;
            }
            if (playing)
            {
                position = 0f;
            }
            playing = true;
            startTime = Time.unscaledTime + Mathf.Max(0f, delay);
        }

        public void Stop()
        {
            playing = false;
            position = 0f;
        }

        private float Raw()
        {
            return position + Mathf.Max(0f, Time.unscaledTime - startTime) * pitchValue;
        }

        private float Elapsed()
        {
            float t = Raw();
            float length = source == null ? 0f : source.length;
            if (loop && length > 0f)
            {
                t %= length;
                if (t < 0f)
                {
                    t += length;
                }
            }
            return t;
        }

        // A clip that does not loop stops at its end (or its start when the pitch is negative).
        private void Refresh()
        {
            if (!playing)
            {
                return;
            }
            if (source == null)
            {
                Stop();
                return;
            }
            if (!loop)
            {
                float t = Raw();
                if (t >= source.length || t < 0f)
                {
                    Stop();
                }
            }
        }

        private void Rebase()
        {
            Refresh();
            if (playing && Time.unscaledTime >= startTime)
            {
                position = Elapsed();
                startTime = Time.unscaledTime;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            // Any name is accepted and stored, so this returns true even where Unity returns false
            // because no exposed parameter has that name.
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            // A name reads back only after SetFloat has stored it, whereas Unity also reads an
            // exposed parameter that was never set and reports true.
            return parameters.TryGetValue(name, out value);
        }
    }
}
