using Unity.Components.SoundsManager.Tools;
using UnityEngine;

namespace Unity.Components.SoundsManager
{
    /// <summary>
    /// The studio's AudioSource-based player for voices. Voices play on an object kept across
    /// scene loads; a paused voice stays paused until UnPauseUI.
    /// </summary>
    public static class Sound
    {
        private static GameObject _host;

        public static bool IsPaused { get; private set; }

        /// <summary>
        /// Registers the prefab that positional sounds are cloned from.
        /// </summary>
        public static void Set3DPrototype(GameObject prototype)
        {
            Prototype3D = prototype;
        }

        public static GameObject Prototype3D { get; private set; }

        /// <summary>
        /// Plays the clip at that Resources path; null when there is no such clip.
        /// </summary>
        public static IAudioSourceController PlayVoice(string path)
        {
            var clip = Resources.Load<AudioClip>(path);
            if (clip == null)
                return null;
            var voice = FreeVoice();
            voice.Play(clip);
            return voice;
        }

        public static void PauseUI()
        {
            IsPaused = true;
            foreach (var voice in Voices())
                voice.Player.Pause();
        }

        public static void UnPauseUI()
        {
            IsPaused = false;
            foreach (var voice in Voices())
                voice.Player.UnPause();
        }

        private static AudioSourceController FreeVoice()
        {
            foreach (var voice in Voices())
                if (voice.IsFree)
                    return voice;
            return _host.AddComponent<AudioSourceController>();
        }

        /// <summary>
        /// The voices on the host object, made anew when that object is gone (after a relaunch).
        /// </summary>
        private static AudioSourceController[] Voices()
        {
            if (_host == null)
            {
                _host = new GameObject("Sound");
                Object.DontDestroyOnLoad(_host);
            }
            return _host.GetComponents<AudioSourceController>();
        }
    }
}
