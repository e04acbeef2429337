// Stand-in for the Unity engine's AudioSource and AudioClip: no sound; a source plays for its clip's length in real time.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float _length;

        public float length { get { return _length; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _length = (float)lengthSamples / frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        bool _playing;
        float _startTime;
        float _pausedAt = -1f;

        public bool isPlaying
        {
            get
            {
                if (!_playing || _pausedAt >= 0f || clip == null) return false;
                return Time.realtimeSinceStartup - _startTime < clip.length;
            }
        }

        /// <summary>
        /// Starts even on a disabled source; Unity does not play a disabled source and logs a
        /// warning instead.
        /// </summary>
        public void Play() { _playing = true; _pausedAt = -1f; _startTime = Time.realtimeSinceStartup; }
        public void Stop() { _playing = false; _pausedAt = -1f; }
        public void Pause() { if (_playing && _pausedAt < 0f) _pausedAt = Time.realtimeSinceStartup; }
        public void UnPause()
        {
            if (_pausedAt < 0f) return;
            _startTime += Time.realtimeSinceStartup - _pausedAt;
            _pausedAt = -1f;
        }
    }
}
