/*
 * Sound manager types in three namespaces. The core namespace has fade direction and
 * source-category enums, where NotSetted is the default. The chains namespace has contracts for a
 * transition between two AudioSources over a duration and for picking the next clip from a list,
 * with a reset. ClipPlayMode holds bit flags for how a clip plays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Components.SoundsManager
{
    public enum FadeType
    {
        In,
        Out
    }

    public enum SourceType
    {
        NotSetted,
        Music,
        MusicAvoidingFade,
        UI,
        Voice
    }
}

namespace Unity.Components.SoundsManager.Chains
{
    public interface ICrossMode
    {
        void Change(AudioSource ended, AudioSource started, float changeDuration);
    }

    public interface IPlaylistModes
    {
        AudioClip GetNextTrack(List<AudioClip> clips);
        void Reset();
    }
}

namespace Unity.Components.SoundsManager.Core
{
    [Flags]
    public enum ClipPlayMode
    {
        /// <summary>
        /// Values are bits, so Loop | FromRandomPoint is 6.
        /// </summary>
        None = 0,
        Loop = 2,
        FromRandomPoint = 4
    }
}
