/*
 * Debug harness that builds a fake stage event and two placeholder destinies from inspector
 * fields, then fills the racing data. If a "__map__" object has a RacingController with
 * ReadFromConfig set, it also generates and starts a track directly. Finishing the track only logs
 * the calculated winner.
 */
using System.Collections.Generic;
using App.Controllers;
using App.Data;
using App.Views;
using R4;
using UnityEngine;

// ReSharper disable CheckNamespace
public class RacingTest : ActiveComponent {
    public List<Emotion> Emotions;
    public bool StartWithCutscene;
    public Complexity LevelComplexity = Complexity.Easy;

    public string StageId = "1";

    public string Texture = "4_art_core2_start";

    public void StartTest() {
        // Complexity and stage are selected first, because the writes that follow go onto
        // _model.Stage.
        Logic.DebugSelectComplexityAndStage(LevelComplexity, StageId);

        _model.Stage.Event = new App.Models.MetaEvent();
        var ev = new MetaEventData();

        ev.Emotions = Emotions;
        ev.Result1 = "debug1";
        ev.Result2 = "debug2";
        _model.Stage.Event.Data = ev;

        var d1 = new App.Models.Destiny();
        d1.Data = new DestinyData();
        d1.Data.Id = ev.Result1;
        // Set by key, so a second start replaces the debug destinies instead of throwing on a
        // duplicate key.
        _staticData.DestiniesById[d1.Data.Id] = d1.Data;

        var d2 = new App.Models.Destiny();
        d2.Data = new DestinyData();
        d2.Data.Id = ev.Result2;
        _staticData.DestiniesById[d2.Data.Id] = d2.Data;

        // The first debug destiny becomes the stage's start destiny.
        _model.Stage.StartDestiny = d1;

        Logic.FillRacingData();

        var map = GameObject.Find("__map__");
        if (map != null) {
            var controller = map.GetComponent<RacingController>();
            // Without ReadFromConfig the controller is neither initialized nor started here, but
            // the finish listener below is still attached.
            if (controller && controller.ReadFromConfig) {
                controller.Init();

                controller.RacingConfigA = _model.Racing.Configs[0];
                controller.RacingConfigB = _model.Racing.Configs[1];
                // Unlike the real flow, the cutscene flag and the texture name come from inspector
                // fields.
                controller.Generate(_model.Racing.Configs[0].SegmentCount, StartWithCutscene,
                    View.GetMetaEventImage(Texture));

                controller.PlacePlayerOnTrack();
                controller.StartRacing();
            }

            if (controller)
                controller.TrackFinishedEvent.AddListener(OnTrackFinished);
        }
    }

    private void OnTrackFinished() {
        var result = Logic.CalculateRacingResult();
        Log.Debug("Received OnTrackFinished Event, winner = {0}", result.WinEmotion);
    }
}
