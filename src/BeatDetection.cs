using UnityEngine;

namespace SymeNex
{
    // Sound-energy beat detection: a window of samples is a beat when its energy rises well above
    // the average energy of the windows heard just before it.
    public class BeatDetection : Singleton<BeatDetection>
    {
        [SerializeField]
        private int windowSize = 1024;
        [SerializeField]
        private int historySize = 43;
        [SerializeField]
        private float sensitivity = 1.5f;
        [SerializeField]
        private float minEnergy = 0.0001f;
        [SerializeField]
        private float minInterval = 0.1f;

        private AudioSource source;
        private AudioClip clip;
        private float[] buffer;
        private float[] history;
        private int historyCount;
        private int historyIndex;
        private int position;
        private int lastBeat;

        public void AssignAudio(AudioSource _source)
        {
            source = _source;
            clip = null;
        }

        void Update()
        {
            if (source == null || source.clip == null || !source.isPlaying)
            {
                return;
            }
            int _now = Mathf.Min(Mathf.FloorToInt(source.time * source.clip.frequency), source.clip.samples);
            // A new clip, a seek back (loop) or a jump forward starts over from the playing position.
            if (source.clip != clip || _now < position || _now - position > windowSize * historySize)
            {
                Restart(_now);
            }
            bool _beat = false;
            while (position + windowSize <= _now)
            {
                _beat |= ReadWindow(true);
            }
            if (_beat)
            {
                Singleton<AudioManager>.Instance.value = 1f;
            }
        }

        // Fills the history with the windows before the playing position, without finding beats in them.
        void Restart(int _now)
        {
            clip = source.clip;
            buffer = new float[windowSize * Mathf.Max(1, clip.channels)];
            history = new float[historySize];
            historyCount = 0;
            historyIndex = 0;
            lastBeat = int.MinValue / 2;
            int _start = _now / windowSize * windowSize;
            position = Mathf.Max(0, _start - windowSize * historySize);
            while (position < _start)
            {
                ReadWindow(false);
            }
        }

        bool ReadWindow(bool _detect)
        {
            clip.GetData(buffer, position);
            float _energy = 0f;
            for (int i = 0; i < buffer.Length; i++)
            {
                _energy += buffer[i] * buffer[i];
            }
            _energy /= buffer.Length;
            float _average = 0f;
            for (int i = 0; i < historyCount; i++)
            {
                _average += history[i];
            }
            if (historyCount > 0)
            {
                _average /= historyCount;
            }
            bool _beat = _detect && _energy > minEnergy && _energy > sensitivity * _average
                && position - lastBeat >= minInterval * clip.frequency;
            if (_beat)
            {
                lastBeat = position;
            }
            history[historyIndex] = _energy;
            historyIndex = (historyIndex + 1) % historySize;
            historyCount = Mathf.Min(historyCount + 1, historySize);
            position += windowSize;
            return _beat;
        }
    }
}
