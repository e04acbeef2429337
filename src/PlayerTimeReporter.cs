/*
 * Once OnInit has bound the player Animator, each fixed step reads its current time, and when that
 * time passes _lastTime, moves _lastTime FREQUENCY beyond it: 1.2 gives 1.7.
 */
using UnityEngine;
using Unity.Components.Scene;

public class PlayerTimeReporter : ActiveComponent
{
    const float FREQUENCY = 0.5f;

    [SceneBind("__Player__")]
    Animator _anim;

    float _time;
    float _lastTime = FREQUENCY;

    protected override void OnInit()
    {
        SceneBindContainer.BindObjects(this);
    }

    void FixedUpdate()
    {
        if (_anim != null)
        {
            _time = _anim.GetCurrentTime();
            if (_time > _lastTime)
            {
                _lastTime = _time + FREQUENCY;
            }
        }
    }
}
