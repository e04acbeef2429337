// Stand-in for the Wwise Unity integration (AkSoundEngine, AkCallbackType): no audio; every call is recorded in order and printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Only the type is used (AkEventCallbackMsg.type); no callback is ever raised.
public enum AkCallbackType
{
}

public static class AkSoundEngine
{
    // Stand-in extras: every call as "LoadBank Default", "PostEvent Start", "SetState Default MainMenu", "SetRTPCValue RacingProgress 0.5".
    public static readonly List<string> Calls = new List<string>();
    static readonly HashSet<uint> s_Banks = new HashSet<uint>();
    static uint s_LastPlayingId;

    static void Record(string call)
    {
        Calls.Add(call);
        Console.WriteLine("[Wwise] " + call);
    }

    // Wwise's short ids: 32-bit FNV-1 hash of the lower-cased name.
    static uint GetIDFromString(string name)
    {
        uint hash = 2166136261;
        foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name.ToLowerInvariant())) hash = (hash * 16777619) ^ b;
        return hash;
    }

    public static void LoadBank(string bankName, int memPoolId, out uint bankId)
    {
        bankId = GetIDFromString(bankName);
        s_Banks.Add(bankId);
        Record("LoadBank " + bankName);
    }

    // Returns a new playing id, or 0 (AK_INVALID_PLAYING_ID) while no bank is loaded.
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        Record("PostEvent " + eventName);
        return s_Banks.Count == 0 ? 0 : ++s_LastPlayingId;
    }

    public static void SetState(string stateGroup, string state) { Record("SetState " + stateGroup + " " + state); }

    public static void SetRTPCValue(string rtpcName, float value) { Record("SetRTPCValue " + rtpcName + " " + value.ToString(CultureInfo.InvariantCulture)); }
}
