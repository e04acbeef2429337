/*
 * Makes one 3D cube a selectable destiny. Init attaches a TargetedUI whose activation raises
 * OnSelected with the bound DestinyData, and creates text, image and trophy overtips over the
 * cube. Redraw reads the destiny's lock, startable and completion state from the logic controller.
 * It then updates the overtips, interactivity, material and a pulsing effect. OnDestroy removes
 * the overtips that Init created.
 */
using App.Data;
using App.Views;
using Unity.Components.Events;
using Unity.Components.Scene;
using UnityEngine;

public class DestinyButtonView : BasicView
{
    private TargetedUI _target;

    [SceneBind] private MeshRenderer _renderer;

    public WeakEvent<DestinyData> OnSelected = new WeakEvent<DestinyData>();

    private OvertipView _textOvertip;
    private TrophyOvertipView _trophyOvertip;
    private OvertipView _imageOvertip;

    private DestinyData _data;
    /// <summary>
    /// Captured in Init before any material change, so a locked button can return to its scene
    /// material.
    /// </summary>
    private Material _originalMaterial;

    public void Init(DestinyData data)
    {
        base.Init();
        _data = data;

        SceneBindContainer.BindObjects(this, transform);
        _target = Scene.GetOrCreate<TargetedUI>(gameObject);
        _target.Init();
        // The handler reads _data when it fires, so it sends whatever destiny Init last bound.
        _target.OnActivated.AddListener(s =>
        {
            OnSelected.Invoke(_data);
        });

        _textOvertip = ActiveComponent._view.ShowTextOvertip(gameObject, string.Empty);
        _imageOvertip = ActiveComponent._view.ShowImageOvertip(gameObject, null);
        _trophyOvertip = ActiveComponent._view.ShowTrophyOvertip(gameObject);
        _originalMaterial = _renderer.sharedMaterial;
    }

    private void OnDestroy()
    {
        // The overtips are separate objects created in Init, so they are removed together with the
        // button.
        if (_textOvertip != null) Destroy(_textOvertip.gameObject);
        if (_imageOvertip != null) Destroy(_imageOvertip.gameObject);
        if (_trophyOvertip!= null) Destroy(_trophyOvertip.gameObject);
    }

    public void Redraw()
    {
        _textOvertip.UpdateText(_data.TitleText);
        
        bool isLocked = App.Controllers.Logic.IsDestinyLocked(_data);
        bool isStartable = App.Controllers.Logic.IsDestinyStartable(_data);
        
        // The image overtip shows only while the destiny is locked; the trophy overtip is always
        // shown.
        SetActive(_imageOvertip.gameObject, isLocked);
        SetActive(_trophyOvertip.gameObject, true);

        // Only startable destinies respond to targeting.
        _target.SwitchUI(isStartable);

        DestinyStatus flags = App.Controllers.Logic.GetDestinyFlags(_data);
        _trophyOvertip.Redraw(
            flags.Has(DestinyStatus.GoodDone),
            flags.Has(DestinyStatus.BadDone),
            flags.Has(DestinyStatus.VacantDone));
        
        // Arguments follow UpdateMaterial's order: locked, bad, good.
        UpdateMaterial(
            isLocked,
            flags.Has(DestinyStatus.BadDone),
            flags.Has(DestinyStatus.GoodDone));
    }

    private void UpdateMaterial(bool locked, bool bad, bool good)
    {
        string mat = "normal";

        // Locked buttons keep their scene material; all others load DestinyButtons/normal from
        // Resources.
        if (locked)
            _renderer.material = _originalMaterial;
        else
            _renderer.material = Resources.Load<Material>("DestinyButtons/" + mat);

        // Any finished good or bad outcome adds a Pulsar, initialised from the
        // DestinyButtons/pulsar prefab on each Redraw.
        if (bad || good)
        {  
            var pulsarPrefab = Resources.Load<Pulsar>("DestinyButtons/pulsar");
            var pulsar = Scene.GetOrCreate<Pulsar>(gameObject);
            pulsar.Init(pulsarPrefab);
        }
    }
}
