// Stand-in for the Unity engine's UnityEngine.Events: UnityAction and UnityEvent (runtime listeners only).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction call) { m_Calls.RemoveAll(c => c == call); }

        public void Invoke()
        {
            foreach (var call in m_Calls.ToArray())
                call();
        }
    }
}
