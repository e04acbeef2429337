using UnityEngine;

namespace Unity.Components.SoundsManager.Tools
{
    /// <summary>
    /// A sound being played: its AudioSource, and a way to fade it out.
    /// </summary>
    public interface IAudioSourceController
    {
        AudioSource Player { get; }
        void FadeOut(float seconds);
    }
}
