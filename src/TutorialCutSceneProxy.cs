/*
 * Receives callbacks from the tutorial cutscene animation: the public ANIMATOR_ methods take
 * either no argument or one string, the shape Unity animation events call. They raise assistant
 * events on the inherited view model, show overtips on scene objects looked up by name, and play
 * states on this or another animator. ANIMATOR_OnEnd hands control back to TutorialCutSceneState,
 * which ends the state.
 */
using System;
using UnityEngine;
using App.Controllers;
using System.Collections;
using Unity.Components.Scene;
using App.Data;


public class TutorialCutSceneProxy : ActiveComponent
{
    public Animator Animator;

    Transform _overtip;

    private void Start()
    {
        // Falls back to an Animator on the same GameObject. If there is still none, only this
        // component is destroyed, and the return skips any further setup.
        if (Animator == null)
            Animator = GetComponent<Animator>();

        if (Animator == null)
        {
            Log.Error("AnimatorStatesSwitcher: no animator found on {0}", name);
            Destroy(this);
            return;
        }


    }

    public void ANIMATOR_OnStart()
    {
        _viewModel.AssistantEvent.Invoke(AssistantEvent.Emotions);

        // A missing object is skipped silently, so the emotion event is still raised without an
        // overtip.
        GameObject neuron = Unity.Components.Scene.Scene.FindByName("geo1");
        if (neuron != null)
            _view.ShowSingleOvertip(neuron, "Neuron", null, 6f);
    }

    public void ANIMATOR_OnZoomStart()
    {
        _viewModel.AssistantEvent.Invoke(AssistantEvent.Theory);
    }

    public void ANIMATOR_OnMediatorsEnd()
    {
        _viewModel.AssistantEvent.Invoke(AssistantEvent.MediatorsToEmotions);
    }

    public void ANIMATOR_OnMediatorStart( string ts )
    {
        // Enum.Parse is case-sensitive and throws on a name that is not a Transmitter member. A
        // member with no case below leaves modelName empty, so no event and no overtip follow.
        var t = (Transmitter)Enum.Parse(typeof(Transmitter), ts);
        var modelName = String.Empty;

        switch (t)
        {
            case Transmitter.Dopamine:
                modelName = "blue03";
                _viewModel.AssistantEvent.Invoke(AssistantEvent.Dopamine);
                break;
            case Transmitter.Serotonin:
                modelName = "yellow01";
                _viewModel.AssistantEvent.Invoke(AssistantEvent.Serotonin);
                break;
            case Transmitter.Noradrenaline:
                modelName = "green02";
                _viewModel.AssistantEvent.Invoke(AssistantEvent.Noradrenaline);
                break;
            case Transmitter.Dropper:
                modelName = "red03";
                _viewModel.AssistantEvent.Invoke(AssistantEvent.DropperTutorial);
                break;
        }

        if( !string.IsNullOrEmpty( modelName ) )
            ShowOvertip(t, modelName);
    }

    private void ShowOvertip( Transmitter t , string objectName )
    {
        float time = 3;

        var go = Unity.Components.Scene.Scene.FindByName(objectName);
        // The overtip is pushed 10000 units along every axis so it stays out of view while
        // FixOvertip waits. It is then moved back by exactly the same amount.
        _overtip = _view.ShowTransmitterOvertip(go, t, time).transform;
        _overtip.transform.position += Vector3.one * 10000;
        StartCoroutine(FixOvertip(_overtip));
    }

    IEnumerator FixOvertip(Transform overtip)
    {
        // Waits for the end of five frames before restoring the position that ShowOvertip offset.
        int frames = 5;
        while (frames > 0)
        {
            yield return new WaitForEndOfFrame();
            frames--;
        }
        overtip.transform.position -= Vector3.one * 10000;
    }


    public void ANIMATOR_OnEnd()
    {
        var state = Unity.Components.Scene.Scene.Find<TutorialCutSceneState>();
        state.OnCutSceneDone();
    }

    public void ANIMATOR_Play( string stateName)
    {
        // A leading '#' names another animator before the first dot. For example, "#Door.Open"
        // looks up the Animator found for "Door" and plays "Open". Without '#', the whole string
        // is played on this component's own Animator.
        var statePath = stateName.Split('.');
        Animator targetAnimator = Animator;
        string targetState = stateName;
        if( stateName[0] == '#' )
        {
            var prefab = statePath[0].Remove(0, 1);
            targetAnimator = Unity.Components.Scene.Scene.Find<Animator>( prefab );
            
            targetState = stateName.Remove(0, statePath[0].Length + 1);
        }

        if( targetAnimator == null )
        {
            Log.Warning("animator not found in scene, original path {0}", stateName);
            return;
        }

        targetAnimator.Play(targetState);

    }

}
