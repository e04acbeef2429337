/*
 * Runs the racing game state. On enable it either starts a RacingTest debug run, when there are no
 * stages, or prepares a generated track. Racing then starts once the view model reports that the
 * picture is ready. The race can end by finishing the track, by confirming an emotion in the view,
 * or by collecting a dropper while Logic.IsOverDroppers is true. All three paths go through
 * OnRacingFinished, which ignores repeats, stores and broadcasts the result, and fires StateDone.
 */
using App.Controllers;
using App.Data;
using App.Models;
using App.Views;
using R4;
using Unity.Components.Scene;
using UnityEngine;

public class RacingStateController : StateController {
    [SceneBind("RacingEmotions", true)]
    private RacingView _racingView;

    private RacingController _racingController;
    private bool _finished;
    private bool _racingPrepared;

    /// <summary>
    /// Looks up the scene's RacingController on first use and caches it for later calls.
    /// </summary>
    private RacingController RacingController {
        get {
            if (_racingController == null)
                _racingController = Scene.Find<RacingController>();
            return _racingController;
        }
    }

    protected override void OnInit() {
        SceneBindContainer.BindObjects(this);
        _racingView.Init();
        Children.Add(_racingView);
        _viewModel.PictureReady.AddListener(OnPictureReady);

        _racingView.OnEmotionConfirmed.AddListener(OnRacingFinished);
        _model.TransmitterCollected.AddListener(OnTransmitter);

        // Children start hidden; OnACEnabled and OnACDisabled show and hide them with the state.
        SwitchChildren(false);
    }


    protected override void OnACDisabled() {
        SwitchChildren(false);
    }

    protected override void OnACEnabled() {
        SwitchChildren(true);

        // An empty stage list is treated as a debug run driven by RacingTest instead of real stage
        // data.
        var debugTesting = _model.Stages.Count == 0;
        if (debugTesting) {
            var racingTest = Scene.Find<RacingTest>();
            racingTest.StartTest();
            _finished = false;
            _racingView.DrawStartPoint();
        } else {
            PrepareRacing();
        }
    }

    private void OnPictureReady() {
        // Racing starts only when the controller is enabled and PrepareRacing has already run; a
        // picture that arrives before preparation does not start it.
        if (IsEnabled && _racingPrepared)
            StartRacing();
    }

    /// <summary>
    /// Exactly one stage means the track is generated with the event's start image and the cutscene
    /// event fires on start.
    /// </summary>
    private bool IsCutScene() {
        return _model.Stages.Count == 1;
    }

    private void PrepareRacing() {
        Logic.FillRacingData();
        _racingView.DrawStartPoint();

        RacingController.Init();
        // Needs at least two racing configs; config A also supplies the segment count passed to
        // Generate.
        RacingController.RacingConfigA = _model.Racing.Configs[0];
        RacingController.RacingConfigB = _model.Racing.Configs[1];

        var isCutScene = IsCutScene();
        Texture2D cutScene = null;
        if (isCutScene) {
            cutScene = View.GetMetaEventStartImage(_model.Stage.Event.Data);
        }

        RacingController.Generate(RacingController.RacingConfigA.SegmentCount, isCutScene, cutScene);
        RacingController.PlacePlayerOnTrack();
        RacingController.TrackFinishedEvent.AddListener(OnTrackFinished);

        _racingPrepared = true;
    }

    private void StartRacing() {
        _finished = false;

        if (IsCutScene()) {
            _viewModel.FlewCutSceneStarted.Invoke();
        }

        RacingController.StartRacing();
    }

    private void OnTrackFinished() {
        var racingModel = _model.Racing;

        // The hard emotion wins over the easy one, and with neither collected the race finishes
        // with Emotion.None.
        if (racingModel.IsHardCollected) {
            OnRacingFinished(racingModel.HardEmotion);
        } else if (racingModel.IsEasyCollected) {
            OnRacingFinished(racingModel.EasyEmotion);
        } else {
            OnRacingFinished(Emotion.None);
        }
    }

    private void OnRacingFinished(Emotion em) {
        Log.Debug("OnRacingFinished already={0}", _finished);
        // Several sources can end the race, so only the first call takes effect until StartRacing
        // or a debug enable clears _finished.
        if (_finished) {
            return;
        }

        // The chosen emotion is stored before the result is calculated and broadcast, and
        // StateDone then fires with direction 1.
        _model.Racing.CurrentEmotion = em;
        RacingController.CleanupRacingScene();
        _finished = true;

        _model.Racing.Result = Logic.CalculateRacingResult();
        Log.Debug("racing finished, winner={0} hardEmotion={1}", _model.Racing.Result.WinEmotion,
            _model.Racing.Result.HardEmotion);

        _model.RacingResultCalculated.Invoke(_model.Racing.Result);

        FireStateDone(1);
    }

    private void OnTransmitter(Transmitter t) {
        if (t == Transmitter.Dropper && Logic.IsOverDroppers())
            OnRacingFinished(Emotion.None);
    }
}
