/*
 * Shows and animates a hand-held pointer driven by GvrController. Update watches the connection
 * state, hides or shows the hand on each change, and calls UpdateHand every frame while connected.
 * UpdateHand aims the hand, stretches the ray to the reticle's distance, colours it by what is hit
 * and records touchpad strokes as trail renderers. Finished strokes are detached into _brushes and
 * stay in the scene until the app button or Clear removes them. Hand presence is reported to the
 * view model through IsHandPresented and HandChanged.
 */
using App.Views.Meta;
using UnityEngine;
using System.Collections.Generic;
using Unity.Components.Scene;

public class Hand : ActiveComponent
{
    public Color DefaultColor;
    public Color TargetFoundColor;
    public Color BrushColor;
    
    private AimWatcher _aimWatcher;
    [SceneBind("Hand/Reticle")] private Reticle _reticle;

    private Transform _player;

    [SceneBind("Hand")] private Transform _hand;
    [SceneBind("Hand/TouchPoint")] private Transform _touchPoint;
    [SceneBind("Hand/Ray")] private Transform _ray;
    [SceneBind("Hand/Ray")] private MeshRenderer _rayMr;

    [SceneBind("Hand/TouchPoint/Brush")]private TrailRenderer _brush;
    /// <summary>
    /// Finished strokes, detached from the hand; entries may already be destroyed, and Clear skips
    /// those.
    /// </summary>
    private List<TrailRenderer> _brushes = new List<TrailRenderer>();
    
    private bool _brushEnabled;
    private bool _handEnabled;
    /// <summary>
    /// Local position captured in OnInit and restored by EnableHand after DisableHand zeroed it.
    /// </summary>
    private Vector3 _handPosition;

    protected override void OnInit()
    {
        SceneBindContainer.BindObjects(this, transform);
        _player = ActiveComponent._controller.Player;
        _aimWatcher = Scene.Find<AimWatcher>();
        _brush.enabled = false;
        _handPosition = _hand.localPosition;
        // The hand starts hidden; since _handEnabled starts false, the first connected Update
        // shows it.
        DisableHand();
    }

    private void OnLevelWasLoaded(int index)
    {
        // On a new scene only the references are dropped; nothing is destroyed here.
        _brushes.Clear();
    }

    public void Clear()
    {
        foreach (var brush in _brushes)
        {
            if (brush == null) continue;
            
            brush.Clear();
            Destroy(brush.gameObject);
        }
        _brushes.Clear();
    }
    
    private void OnClick()
    {
    }

    private void OnAppButton()
    {
        Clear();
    }

    private void DisableHand()
    {
        Log.Debug("disable hand");
        _ray.gameObject.SetActive(false);
        _touchPoint.gameObject.SetActive(false);
        _brush.enabled = false;
        _brush.Clear();
        // Moves the hand to its parent's origin; EnableHand later puts back the saved position.
        _hand.localPosition = Vector3.zero;
        _hand.localRotation = Quaternion.identity;
        ActiveComponent._viewModel.IsHandPresented = false;
        ActiveComponent._viewModel.HandChanged.Invoke();
    }

    private void EnableHand()
    {
        Log.Debug("enable hand");
        _hand.localPosition = _handPosition;
        _ray.gameObject.SetActive(true);
        _touchPoint.gameObject.SetActive(true);
        ActiveComponent._viewModel.IsHandPresented = true;
        ActiveComponent._viewModel.HandChanged.Invoke();
    }

    private void UpdateHand()
    {
        // Applies the controller orientation relative to the player's rotation.
        _hand.transform.rotation = _player.rotation * GvrController.Orientation;

        if (GvrController.ClickButtonDown)
            OnClick();
        
        if (GvrController.AppButtonDown)
            OnAppButton();
        
        float z = _reticle.transform.localPosition.z;
        var s = _ray.localScale;
        // The ray's z scale is the reticle depth divided by 100; for example, a reticle at 5 gives
        // 0.05.
        s.z = z / 100.0f;
        _ray.localScale = s;

        var tp = _touchPoint.localPosition;
        tp.z = z;
        _touchPoint.localPosition = tp;

        bool mustDraw = GvrController.IsTouching;
        
        // A stroke starts when the pad is touched over the brush canvas and no stroke is in
        // progress; clearing first drops any old trail points.
        if (mustDraw && !_brushEnabled && ActiveComponent._viewModel.BurshCanvasRaycasted)
        {
            _rayMr.material.SetColor("_TintColor", BrushColor);
            
            _brushEnabled = true;
            _brush.Clear();
            _brush.enabled = true;
        }

        // Ending the touch or leaving the canvas finishes the stroke. A copy of the brush takes
        // its place under the touch point, and the used trail is unparented so it stays where it
        // was drawn.
        if ((!mustDraw || !ActiveComponent._viewModel.BurshCanvasRaycasted))
        {
            if (_brushEnabled)
            {
                var newBrush = Instantiate(_brush.gameObject);
                newBrush.transform.parent = _brush.transform.parent;
                newBrush.transform.localPosition = _brush.transform.localPosition;
                newBrush.transform.localRotation = _brush.transform.localRotation;
                
                _brush.transform.parent = null;
                _brushes.Add(_brush);
                
                _brush = newBrush.GetComponent<TrailRenderer>();
                _brush.Clear();
                _brush.enabled = false;
                _brushEnabled = false;
            }
        }

        // While touching, the ray keeps its current colour; otherwise it shows whether a target is
        // hit.
        if (!mustDraw)
        {
            if (ActiveComponent._viewModel.IsTargetRaycasted)
                _rayMr.material.SetColor("_TintColor", TargetFoundColor);
            else
                _rayMr.material.SetColor("_TintColor", DefaultColor);
        }
    }
   
    private void Update()
    {
        if (!IsEnabled) return;

        bool connected = GvrController.State == GvrConnectionState.Connected;

        if (_handEnabled && !connected)
            DisableHand();

        if (!_handEnabled && connected)
            EnableHand();

        // Stored after the transition checks, so each connection change triggers EnableHand or
        // DisableHand only once.
        _handEnabled = connected;

        if (_handEnabled)
            UpdateHand();
    }
}
