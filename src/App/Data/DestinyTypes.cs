/*
 * Enums for hero stats, emotions, transmitters and destiny progress. Emotion and Transmitter start
 * with None, which makes None their default. DestinyStatus is a [Flags] set, so a single value can
 * record several outcomes at once.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace App.Data
{
    public enum HeroStats
    {
        Study,
        Sports,
        Fun,
        Parents,
        Friends,
        Loneliness
    }
    
    public enum Emotion
    {
        None,
        Shame,
        Sadness,
        Fear,
        Anger,
        Disgust,
        Surprise,
        Joy,
        Interest
    }

    public enum Transmitter
    {
        None,
        Serotonin,
        Dopamine,
        Noradrenaline,
        Dropper
    }

    /// <summary>
    /// Values combine bitwise: Visited | BadDone is 5. Test them with a mask or HasFlag.
    /// </summary>
    [Flags]
    public enum DestinyStatus
    {
        None = 0,
        Visited = 1,
        VacantDone = 2,
        BadDone = 4,
        GoodDone = 8
    }
}
