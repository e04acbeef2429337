using System.Collections;
using UnityEngine;

namespace Unity.Components.SoundsManager.Tools
{
    /// <summary>
    /// Plays clips through its own AudioSource on the same object; free again once a clip has
    /// ended or been faded out.
    /// </summary>
    public class AudioSourceController : MonoBehaviour, IAudioSourceController
    {
        public AudioSource Player { get; private set; }

        private bool _fading;

        public bool IsFree
        {
            get { return !_fading && !Player.isPlaying && !Sound.IsPaused; }
        }

        void Awake()
        {
            Player = gameObject.AddComponent<AudioSource>();
        }

        public void Play(AudioClip clip)
        {
            Player.clip = clip;
            Player.volume = 1f;
            Player.Play();
        }

        public void FadeOut(float seconds)
        {
            StartCoroutine(FadeOutRoutine(seconds));
        }

        /// <summary>
        /// Runs in real time, so a fade started during a pause still ends.
        /// </summary>
        private IEnumerator FadeOutRoutine(float seconds)
        {
            _fading = true;
            float start = Player.volume;
            for (float t = 0; t < seconds; t += Time.unscaledDeltaTime)
            {
                Player.volume = Mathf.Lerp(start, 0f, t / seconds);
                yield return null;
            }
            Player.Stop();
            _fading = false;
        }
    }
}
