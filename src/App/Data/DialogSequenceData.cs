/*
 * Enums choosing how a dialog sequence plays and how often it may recur.
 */
using App.Models;
using UnityEngine;

namespace App.Data
{
    public enum DialogSequenceType
    {
        PlayFull,
        PlayRandomOne
    }

    public enum DialogSequenceFreq
    {
        Always,
        Probably,
        Cooldown,
        OncePerSession
    }
}
