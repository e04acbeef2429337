/*
 * Binds the scene objects menu01 to menu05 to button views and relays their activations as
 * OnSelected events. Rebind3DUI assigns button types in order, then redraws every view. It creates
 * views only when none exist or one has been destroyed. The returned list is the menu's own.
 */
using System.Collections.Generic;
using App.Models;
using Unity.Components.Events;
using Unity.Components.Scene;
using UnityEngine;

public class BottomMenu : App.Views.BasicView
{
    public WeakEvent<BottomMenuButton> OnSelected = new WeakEvent<BottomMenuButton>();
    private List<BottomMenuButtonView> _btns = new List<BottomMenuButtonView>();

    public void Init()
    {
        // Base init runs first so the canvas is cached before binding.
        base.Init();
        SceneBindContainer.BindObjects(this, transform);
    }

    public List<BottomMenuButtonView> Rebind3DUI(params BottomMenuButton[] buttons)
    {
        var bottomMenuButtons = new List<BottomMenuButton>();
        // Pads or truncates to exactly five types: passing A and B gives A, B, None, None, None,
        // and a sixth type is dropped.
        for (int i = 0; i < 5; i++)
            if (i < buttons.Length)
                bottomMenuButtons.Add(buttons[i]);
            else
                bottomMenuButtons.Add(BottomMenuButton.None);

        // A destroyed view compares equal to null in Unity, so any lost view forces a full
        // rebuild.
        var needLoad = _btns.Count == 0;
        if (!needLoad)
            foreach (var bottomMenuButtonView in _btns)
                if (bottomMenuButtonView == null)
                {
                    needLoad = true;
                    break;
                }

        if (needLoad)
        {
            foreach (var bottomMenuButtonView in _btns)
                if (bottomMenuButtonView != null)
                {
                    // Old views are unsubscribed and their components destroyed before the list is
                    // cleared.
                    bottomMenuButtonView.OnClicked.RemoveListener(OnButtonClicked);
                    Destroy(bottomMenuButtonView);
                }
            _btns.Clear();
            var buttonObjects = Get3DButtons(1, 5);
            foreach (var buttonGO in buttonObjects)
            {
                var btn = Scene.Create<BottomMenuButtonView>(buttonGO);
                btn.Init();
                btn.OnClicked.AddListener(OnButtonClicked);
                _btns.Add(btn);
            }
        }

        // If fewer than five scene objects were found, the trailing types go unused.
        for (int i = 0; i < _btns.Count; i++)
            _btns[i].UpdateType(bottomMenuButtons[i]);
        Redraw();
        return _btns;
    }

    public List<GameObject> Get3DButtons(int from, int to)
    {
        var res = new List<GameObject>();

        // Bounds are inclusive, and names that are not found are skipped, so the result can hold
        // fewer than to - from + 1 objects.
        for (int i = from; i <= to; i++)
        {
            var go = Scene.FindByName("menu0" + i.ToString());
            if (go != null)
                res.Add(go);
        }
        return res;
    }

    private void OnButtonClicked(BottomMenuButton type, BottomMenuButtonView sender)
    {
        OnSelected.Invoke(type);
    }

    public void Redraw()
    {
        foreach (var button in _btns)
            button.Redraw();
    }
}
