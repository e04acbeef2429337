// Stand-in for the Unity engine's Animator and AnimationClip: no curves; the clip's timeline runs and fires its animation events.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public string stringParameter { get; set; }
    }

    public class AnimationClip : Object
    {
        List<AnimationEvent> _events = new List<AnimationEvent>();

        public AnimationEvent[] events { get { return _events.ToArray(); } }

        public void AddEvent(AnimationEvent evt) { _events.Add(evt); }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
    }

    public class Animator : Behaviour
    {
        // Stand-in extra: the clip played from enable (the controller's timeline).
        public AnimationClip Clip;

        float _stateTime;
        float _clipTime;
        int _fired;

        public void Play(string stateName) { Play(stateName, -1); }
        public void Play(string stateName, int layer)
        {
            _stateTime = 0f;
        }

        // States have no motion here; an empty state lasts 1 s, as in Unity.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { normalizedTime = _stateTime, length = 1f };
        }

        void OnEnable()
        {
            _clipTime = 0f;
            _fired = 0;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            _stateTime += dt;
            if (Clip == null) return;
            _clipTime += dt;
            List<AnimationEvent> due = new List<AnimationEvent>(Clip.events);
            due.Sort((a, b) => a.time.CompareTo(b.time));
            while (_fired < due.Count && due[_fired].time <= _clipTime && isActiveAndEnabled)
            {
                AnimationEvent e = due[_fired++];
                gameObject.SendMessage(e.functionName, e.stringParameter);
            }
        }
    }
}
