/*
 * A single bottom-menu button built on a TargetedUI aim target; when the target activates, it
 * raises OnClicked with the button's current type. UpdateType sets the type and its activation
 * duration. Redraw then refreshes the overtip text, the target's visibility and the mesh material.
 * None marks an empty slot: it shows no text, switches the target off and keeps the original
 * material.
 */
using System.Collections.Generic;
using App.Models;
using App.Views;
using Unity.Components.Events;
using Unity.Components.Scene;
using UnityEngine;

public class BottomMenuButtonView : BasicView
{
    [SceneBind]
    private MeshRenderer _meshRenderer;
    public WeakEvent<BottomMenuButton, BottomMenuButtonView> OnClicked = new WeakEvent<BottomMenuButton, BottomMenuButtonView>();

    /// <summary>
    /// These types use LONG_ACTIVATION_TIME; all other types use the default.
    /// </summary>
    private static HashSet<BottomMenuButton> LongActivationTime = new HashSet<BottomMenuButton>()
    {
        BottomMenuButton.ResetProgress,
        BottomMenuButton.SelectOtherDest
    };

    private TargetedUI _target;
    private OvertipView _overtip;
    private BottomMenuButton _type;
    private Material _originalMaterial;
    protected override void OnInit()
    {
        base.OnInit();
        SceneBindContainer.BindObjects(this, transform);
        _target = Scene.GetOrCreate<TargetedUI>(gameObject);
        _target.Init();
        // The overtip starts with empty text, and Redraw fills it in.
        _overtip = ActiveComponent._view.ShowTextOvertip(gameObject, string.Empty);
        _target.OnActivated.AddListener(OnActivated);
        // The shared material is kept so that None can restore it.
        _originalMaterial = _meshRenderer.sharedMaterial;
    }

    private void OnActivated(TargetedUI sender)
    {
        OnClicked.Invoke(_type, this);
    }

    public void UpdateType(BottomMenuButton type)
    {
        _type = type;
        // Before init the target is null, so only the type is stored and the duration is applied
        // on a later call.
        if (_target != null)
        {
            float duration = AimTarget.DEFAULT_ACTIVATION_TIME;
            if (LongActivationTime.Contains(_type))
                duration = AimTarget.LONG_ACTIVATION_TIME;
            _target.AimTarget.ActivationDuration = duration;
        }
    }

    public void Redraw()
    {
        string text = string.Empty;
        if (_type != BottomMenuButton.None)
            text = View.GetButtonText(_type);

        _overtip.UpdateText(text);
        _target.SwitchUI(_type != BottomMenuButton.None);
        UpdateMaterials();
    }

    private void UpdateMaterials()
    {
        if (_type == BottomMenuButton.None)
        {
            _meshRenderer.material = _originalMaterial;
            return;
        }
        // Every non-None type loads the same enabled material from Resources.
        _meshRenderer.material = Resources.Load<Material>("BottomMenyButtons/enabled");
    }

    private void OnDestroy()
    {
        // Destroying the component, as BottomMenu does, runs this method and also removes the
        // overtip's GameObject.
        _target.OnActivated.RemoveListener(OnActivated);
        if (_overtip != null)
            Destroy(_overtip.gameObject);
    }
}
