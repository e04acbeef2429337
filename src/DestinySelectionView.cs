/*
 * Destiny selection screen. Rebind3DUI finds the scene cubes and turns one per visible destiny
 * into a DestinyButtonView, in static-data order. The screen relays the buttons' selections
 * through OnSelected. Redraw refreshes each bound button, and disabling the screen empties the
 * button list.
 */
using System.Collections.Generic;
using App.Data;
using App.Views;
using App.Views.Meta;
using Unity.Components.Events;
using Unity.Components.Scene;
using UnityEngine;
using UnityEngine.UI;

public class DestinySelectionView: BasicView
{
    public WeakEvent<DestinyData> OnSelected = new WeakEvent<DestinyData>();

    private List<DestinyButtonView> _btns = new List<DestinyButtonView>();

    protected override void OnInit()
    {
        base.OnInit();
        
        SceneBindContainer.BindObjects(this, transform);
            
        Redraw();
    }

    protected override void OnACEnabled()
    {
        MovieScreenView.SwitchMovieScreen(false);
    }

    protected override void OnACDisabled()
    {
        base.OnACDisabled();

        foreach (var btn in _btns)
            Destroy(btn);
        _btns.Clear();
    }
    
    /// <summary>
    /// Looks up objects named "destinty0" plus each index from from to to inclusive. Missing names
    /// are skipped, so the list can be shorter than the range and later cubes shift down.
    /// </summary>
    private List<GameObject> Get3DButtons(int from, int to)
    {
        var result = new List<GameObject>();
        for (int i = from; i <= to; i++)
        {
            var cube = Scene.FindByName("destinty0" + i);
            if (cube != null) result.Add(cube);
        }

        return result;
    }
    
    public void Rebind3DUI()
    {
        _btns.Clear();

        var cubes = Get3DButtons(1, 8);

        int i = 0;
        // Hidden destinies are skipped without using a cube, so the i-th visible destiny takes the
        // i-th found cube.
        foreach (var destinyData in ActiveComponent._staticData.Destinies)
        {
            if (!App.Controllers.Logic.IsDestinyVisibleForSelection(destinyData))
                continue;
            
            var cube = cubes[i];
            
            var btn = Scene.GetOrCreate<DestinyButtonView>(cube);
            btn.Init(destinyData);
            btn.OnSelected.AddListener(OnDestinyClicked);
            i++;
            
            _btns.Add(btn);
        }

        // Runs after binding so new buttons show their state at once.
        Redraw();
    }

    private void OnDestinyClicked(DestinyData d)
    {
        OnSelected.Invoke(d);
    }
    
    public void Redraw()
    {
        foreach (var b in _btns)
            b.Redraw();
    }
}
