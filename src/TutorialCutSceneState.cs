/*
 * Runs the tutorial cutscene as a state. It binds scene objects and listens for PictureReady,
 * whose handler is empty. When enabled, it initializes and enables the scene's
 * TutorialCutSceneProxy. The state ends with FireStateDone(1), fired either by the proxy's end
 * callback or by WaitAndDone.
 */
using System.Collections;
using App.Controllers;
using UnityEngine;
using Unity.Components.Scene;

public class TutorialCutSceneState : StateController
{
    protected override void OnInit()
    {
        SceneBindContainer.BindObjects(this);

        _viewModel.PictureReady.AddListener(OnPictureReady);

    }

    void OnPictureReady()
    {
    }

    protected override void OnACEnabled()
    {
        base.OnACEnabled();

        var component = Unity.Components.Scene.Scene.Find<TutorialCutSceneProxy>( );
        if (component != null)
        {
            component.Init();
            component.Enable();
        }
    }

    public void OnCutSceneDone()
    {
        FireStateDone(1);
    }

    public IEnumerator WaitAndDone()
    {
        // Polls once per frame until the assistant stops. Completion fires only if the state is
        // still enabled by then.
        while (_viewModel.AssistantIsWorking)
        {
            yield return new WaitForEndOfFrame();
        }
        if (IsEnabled)
        {
            FireStateDone(1);
        }
    }
}
