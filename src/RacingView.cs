/*
 * Drives the racing HUD: two emotion panels, a progress bar with a critical-point marker, and a
 * dropper counter, each redrawn from the model events subscribed in OnInit. Cutscene segments
 * slide the whole view 1500 units below its original Y and back. _animLocked drops any slide
 * requested while another is running. DrawStartPoint sets the initial state instantly and hides
 * the view, and ReadyGamePassed slides it back in and shows both emotion briefs. Confirmations
 * from either emotion panel are forwarded through OnEmotionConfirmed.
 */
using System;
using System.Collections;
using App.Data;
using App.Views;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

public class RacingView : BasicView
{
    [SceneBind("RacingEmotionsLeft", true)]
    private RacingEmotionView _emotionLeft;

    [SceneBind("RacingEmotionsRight", true)]
    private RacingEmotionView _emotionRight;

    [SceneBind("RacingProgress")]
    private Image _progressImage;

    [SceneBind("RacingProgress/Text")]
    private Text _progressText;

    [SceneBind("RacingProgress/CriticalPointImage")]
    private Image _criticalPointImage;

    [SceneBind("Dropper")]
    private Transform _dropper;

    [SceneBind("Dropper/Text")]
    private Text _dropperText;

    /// <summary>
    /// Rest Y values of the view and of the right emotion panel, captured in OnInit before any
    /// slide has moved them.
    /// </summary>
    private float _originalY;
    private float _originalYRight;
    /// <summary>
    /// Set to the target of the latest slide when it starts, not when it finishes.
    /// </summary>
    private bool _hidden;
    private bool _animLocked;
    /// <summary>
    /// Restored when showing, because a finished hide shrinks the view to 0.01 scale.
    /// </summary>
    private Vector3 _originalScale;

    public Unity.Components.Events.WeakEvent<Emotion> OnEmotionConfirmed = new Unity.Components.Events.WeakEvent<Emotion>();

    protected override void OnInit()
    {
        SceneBindContainer.BindObjects(this);
        _emotionRight.Init(true);
        _emotionLeft.Init(false);

        _emotionLeft.EmotionConfirmed.AddListener(OnEmotionConfirmed.Invoke);
        _emotionRight.EmotionConfirmed.AddListener(OnEmotionConfirmed.Invoke);

        ActiveComponent._model.EmotionCollected.AddListener(OnEmotionCollected);
        ActiveComponent._model.TransmitterCollected.AddListener(OnTransmitterCollected);
        ActiveComponent._model.RacingProgressUpdated.AddListener(OnProgressUpdated);

        ActiveComponent._viewModel.ReadyGamePassed.AddListener(OnReadyGamePassed);

        _originalYRight = _emotionRight.transform.localPosition.y;
        _originalY = transform.localPosition.y;
        _originalScale = transform.localScale;

        ActiveComponent._viewModel.CutsceneSegmentStarted.AddListener(OnCutsceneSegmentStarted);
        ActiveComponent._viewModel.CutsceneSegmentFinished.AddListener(OnCutsceneSegmentFinished);
    }

    private void OnCutsceneSegmentStarted()
    {
        StartCoroutine(SwitchHidden(true));
    }

    private void OnCutsceneSegmentFinished()
    {
        // Also reached from OnTransmitterCollected, so collecting a transmitter brings a hidden
        // HUD back.
        if (_hidden)
        {
            Enable();
            StartCoroutine(SwitchHidden(false));
        }
    }

    protected override void OnACEnabled()
    {
        base.OnACEnabled();
    }

    private IEnumerator SwitchHidden(bool hide, bool immediate = false)
    {
        // A slide requested during another slide is dropped, not queued, so _hidden keeps the
        // earlier target.
        if (_animLocked)
        {
            yield break;
        }
        _animLocked = true;
        _hidden = hide;

        var lp = transform.localPosition;
        // Showing first jumps to 1500 below rest and restores the scale, then slides up to rest.
        // Hiding starts from rest and slides down to 1500 below.
        if (!hide)
        {
            lp.y = _originalY - 1500;
            transform.localPosition = lp;

            lp.y = _originalY;
            transform.localScale = _originalScale;
        }
        else
        {
            lp.y = _originalY;
            transform.localPosition = lp;

            lp.y = _originalY - 1500;
        }

        if (immediate)
        {
            transform.localPosition = lp;
        }
        else
        {
            // The lock stays held until this 0.3 second move completes.
            yield return StartCoroutine(UnityUtils.MoveTransform(transform, lp, 0.3f));
        }

        _animLocked = false;
        // Shrinking waits until the slide-out ends, so the hide animation plays at full size.
        if (hide)
        {
            transform.localScale = Vector3.one * 0.01f;
        }
    }

    private void OnEmotionCollected(Emotion em)
    {
        RedrawEmotionPositions(em);
    }

    private void RedrawEmotionPositions(Emotion em, bool immediate = false)
    {
        // When the easy emotion is collected, the right panel shows full, rises to Y 0 and is
        // drawn in front. Otherwise the left panel shows full, and the right panel returns to its
        // rest Y and is drawn behind it.
        bool easyCollected = ActiveComponent._model.Racing.IsEasyCollected;

        _emotionRight.SwitchFullView(easyCollected);
        _emotionLeft.SwitchFullView(!easyCollected);

        if (easyCollected)
        {
            StartCoroutine(SetRightEmotionPosC(0.0f, true, immediate));
        }
        else
        {
            StartCoroutine(SetRightEmotionPosC(_originalYRight, false, immediate));
        }
    }

    private IEnumerator SetRightEmotionPosC(float y, bool front, bool immediate = false)
    {
        var lp = _emotionRight.transform.localPosition;

        bool move = (lp.y != y);

        //Move down
        lp.y = 200.0f;
        // Each change first dips the right panel to Y 200, reorders drawing while it is low, then
        // raises it to the target Y.
        if (immediate)
        {
            _emotionRight.transform.localPosition = lp;
        }
        else
        {
            yield return StartCoroutine(UnityUtils.MoveTransform(_emotionRight.transform, lp, 0.3f));
        }
        // true makes the right panel the last sibling, so it draws over the left panel; false does
        // the same for the left panel.
        if (front)
        {
            MoveDownInParent(_emotionRight.transform);
        }
        else
        {
            MoveDownInParent(_emotionLeft.transform);
        }
        //Move up
        lp.y = y;
        if (immediate)
        {
            _emotionRight.transform.localPosition = lp;
        }
        else
        {
            yield return
            StartCoroutine(UnityUtils.MoveTransform(_emotionRight.transform, lp, 0.3f));
        }
    }

    /// <summary>
    /// Detaching from the parent and reattaching to it puts the transform last among its siblings,
    /// so it renders over them in UI. The local position is saved and restored because reparenting
    /// keeps the world position.
    /// </summary>
    private void MoveDownInParent(Transform t)
    {
        var lp = t.transform.localPosition;
        var parent = t.transform.parent;
        t.transform.parent = null;
        t.transform.parent = parent;
        t.transform.localPosition = lp;
    }

    private void OnTransmitterCollected(Transmitter t)
    {
        //Emotions
        //Show Emotions
        OnCutsceneSegmentFinished();

        //Droppers
        bool showDroppers = ActiveComponent._model.Racing.Droppers > 0;
        // The counter shows only when Droppers > 0, and its text is written only then. For
        // example, 2 droppers with a limit of 5 reads "2/5".
        SetActive(_dropper.gameObject, showDroppers);
        if (showDroppers)
        {
            _dropperText.text = string.Format("{0}/{1}", ActiveComponent._model.Racing.Droppers, ActiveComponent._staticData.Settings.DroppersToGameOver);
        }

        // Emotions[0] goes left and [1] goes right, unless [0] is the hard emotion; then they
        // swap, so a hard emotion in slot 0 ends up on the right.
        EmotionData leftData = ActiveComponent._staticData.EmotionsByType[ActiveComponent._model.Racing.Emotions[0]];
        EmotionData rightData = ActiveComponent._staticData.EmotionsByType[ActiveComponent._model.Racing.Emotions[1]];
        if (ActiveComponent._model.Racing.Emotions[0] == ActiveComponent._model.Racing.HardEmotion)
        {
            leftData = ActiveComponent._staticData.EmotionsByType[ActiveComponent._model.Racing.Emotions[1]];
            rightData = ActiveComponent._staticData.EmotionsByType[ActiveComponent._model.Racing.Emotions[0]];
        }

        _emotionLeft.Redraw(leftData.Emotion);
        _emotionRight.Redraw(rightData.Emotion);
    }

    public void DrawStartPoint()
    {
        // CriticalRacingPoint scales the bar width. For example, 0.25 on a 400-wide bar puts the
        // marker 100 units along it.
        float x = ActiveComponent._staticData.Settings.CriticalRacingPoint * _progressImage.rectTransform.sizeDelta.x;
        _criticalPointImage.rectTransform.anchoredPosition = new Vector2(x, 0.0f);

        // These handlers ignore their Emotion and Transmitter arguments, so this draws the current
        // model state. Passing true skips the emotion animation.
        RedrawEmotionPositions(Emotion.None, true);
        OnTransmitterCollected(Transmitter.None);
        OnProgressUpdated();

        // The HUD starts hidden, 1500 units down and shrunk, until ReadyGamePassed shows it.
        StartCoroutine(SwitchHidden(true, true));
    }

    private void OnReadyGamePassed()
    {
        StartCoroutine(StartUI());
    }

    private IEnumerator StartUI()
    {
        if (_hidden)
        {
            // Waits for the slide-in before showing the briefs. If SwitchHidden is locked, it
            // returns at once.
            yield return StartCoroutine(SwitchHidden(false));
        }
        _emotionLeft.ShowBrief();
        _emotionRight.ShowBrief();
    }

    private void OnProgressUpdated()
    {
        // Progress feeds fillAmount directly and is shown as a rounded percent. For example, 0.456
        // gives "46%".
        _progressText.text = Mathf.RoundToInt(ActiveComponent._model.Racing.Progress*100.0f) + "%";
        _progressImage.fillAmount = ActiveComponent._model.Racing.Progress;
    }
}
