using System.Collections;
using UnityEngine;

namespace Unity.Utils
{
    /// <summary>
    /// Screen fade of the camera it sits on: Alpha 0 is clear, 1 is fully black. Fades run in
    /// scaled time.
    /// </summary>
    public class Fade : MonoBehaviour
    {
        public float Alpha { get; private set; }

        private bool _playing;

        /// <summary>
        /// Fade-out goes from clear to black, fade-in from black to clear.
        /// </summary>
        public IEnumerator PlayFade(float length, bool fadeIn)
        {
            _playing = true;
            float from = fadeIn ? 1f : 0f;
            float to = 1f - from;
            for (float t = 0; t < length; t += Time.deltaTime)
            {
                Alpha = Mathf.Lerp(from, to, t / length);
                yield return null;
            }
            Alpha = to;
            _playing = false;
        }

        public IEnumerator WaitForFade()
        {
            while (_playing)
                yield return null;
        }

        public bool IsFaded()
        {
            return Alpha >= 1f;
        }
    }
}
