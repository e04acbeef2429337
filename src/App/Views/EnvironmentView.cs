/*
 * Drives the scene's colour presets from game events. Each model and view-model event subscribed
 * in OnInit maps to a named preset, which the SceneFlash plays either once or as a timed
 * there-and-back. Racing and cutscene presets come from two pools that are walked by index and
 * reshuffled when used up. A critical situation sets a flag that freezes racing preset changes
 * until the final result arrives. The ColorSet is shared with the flash and restored when the
 * component is destroyed.
 */
using System.Collections.Generic;
using App.Data;
using App.Models;
using UnityEngine;

namespace App.Views
{
    public class EnvironmentView : ActiveComponent
    {
        [SceneBind(true)] private SceneFlash _flash;
        private ColorSet _cset;

        /// <summary>
        /// Next position in _racingPresetsPool; reaching Count triggers a reshuffle and a reset to
        /// 0.
        /// </summary>
        private int _racingPoolIndex = 0;
        private List<string> _racingPresetsPool = new List<string>()
        {
            "Default", "art1", "art2", "art3", "art4", "art5"
        };

        private int _cutScenePresetsIndex = 0;
        private List<string> _cutScenePresetsPool = new List<string>()
        {
            "cutscene1", "cutscene2", "cutscene3", "cutscene4", "cutscene5"
        };

        /// <summary>
        /// Cleared by OnTransmitterCollected in a critical situation and set again only in
        /// OnFinalCalculated; while false, SetRandomRacingPreset does nothing.
        /// </summary>
        private bool _canSwitchArt = true;
        
        protected override void OnInit()
        {
            // Binding must come first, because _flash is filled from the scene here and used a few
            // lines below.
            SceneBindContainer.BindObjects(this);
            
            _cset = ActiveComponent._view.ColorSet;
            _cset.AdditionalCameras = ActiveComponent._view.Cameras;
            _flash.Cset = _cset;
            
            _cset.Start();

            ActiveComponent._model.EmotionCollected.AddListener(OnEmotionCollected);
            ActiveComponent._model.StateChanged.AddListener(OnStateChanged);
            ActiveComponent._model.NewStageStarted.AddListener(OnNewStageStarted);
            ActiveComponent._model.RacingResultsApplied.AddListener(OnRacingResult);
            ActiveComponent._model.FinalCalculated.AddListener(OnFinalCalculated);
            ActiveComponent._model.TransmitterCollected.AddListener(OnTransmitterCollected);
            ActiveComponent._viewModel.CutsceneSegmentStarted.AddListener(OnCutsceneSegmentStarted);
            ActiveComponent._viewModel.CutsceneSegmentFinished.AddListener(OnCutsceneSegmentFinished);
            
            // Both pools are shuffled once up front, so even the first cycle plays in random
            // order.
            RebuildPool(_cutScenePresetsPool);
            RebuildPool(_racingPresetsPool);
        }
        
        private void OnDestroy()
        {
            Restore();
        }

        public void Restore()
        {
            // _cset stays null if OnInit never ran, so Restore checks before restoring.
            if (_cset != null)
                _cset.Restore();
        }

        private void OnEmotionCollected(Emotion em)
        {
            // The easy emotion is checked first, so if both fields hold the same emotion usual_win
            // plays; any other emotion flashes nothing.
            if (ActiveComponent._model.Racing.EasyEmotion == em)
                _flash.BackAndForth("usual_win", _cset.FirstEmoCollectHold);
            else if (ActiveComponent._model.Racing.HardEmotion == em)
                _flash.BackAndForth("awesome_win", _cset.SecondEmoCollectHold);
        }

        private void OnStateChanged(ScenarioState old, ScenarioState nw)
        {
            // Only the new state is looked at; states not listed leave the current preset in
            // place.
            if (nw == ScenarioState.MainMenu)
                _flash.Once("menu_default");
            else if (nw == ScenarioState.DestinySelectionMenu)
                _flash.Once("destiny_default");
            else if (nw == ScenarioState.TutorialCutScene)
                _flash.Once("Default");
            else if (nw == ScenarioState.Racing)
                SetRandomRacingPreset();
            
        }

        private void OnNewStageStarted(Stage stage)
        {
            _flash.Once("event");
        }

        private void OnRacingResult(RacingResult rr)
        {
            // A missing winning emotion is handled before the hard-win check is made.
            if (rr.WinEmotion == Emotion.None)
                _flash.Once("vacant_emotion");
            else if (Controllers.Logic.IsHardWin(rr))
                _flash.Once("epic_emotion");
            else
                _flash.Once("common_emotion");
        }

        private void OnFinalCalculated(FinalType ft)
        {
            if (ft == FinalType.Vacant)
                _flash.Once("game_over");
            else if (ft == FinalType.Good)
                _flash.Once("epic_win");
            else if (ft == FinalType.Bad)
                _flash.Once("common_win");

            // Switching is re-enabled for every final type, including ones that play no flash.
            _canSwitchArt = true;
        }

        private void OnTransmitterCollected(Transmitter t)
        {
            // The Dropper uses its own hold time; every other transmitter uses the shared one.
            float hold = t == Transmitter.Dropper ? _cset.DropperHold : _cset.TrasmitterHold;
            _flash.BackAndForth(t, hold);
            
            if (Controllers.Logic.IsCriticalSituation())
            {
                _flash.Once("attention");
                _canSwitchArt = false;
            }
        }
        
        private void OnCutsceneSegmentStarted()
        {
            // An index past the end means the whole pool was played, so the pool is reshuffled and
            // restarted from 0.
            if (_cutScenePresetsIndex >= _cutScenePresetsPool.Count)
            {
                RebuildPool(_cutScenePresetsPool);
                _cutScenePresetsIndex = 0;
            }

            name = _cutScenePresetsPool[_cutScenePresetsIndex];
            
            _cutScenePresetsIndex++;
            _flash.Once(name);
        }

        private void OnCutsceneSegmentFinished()
        {
            SetRandomRacingPreset();
        }

        private void RebuildPool(List<string> pool)
        {
            // Taken before shuffling; after a wrap this is the preset just played. If the shuffle
            // puts it first again, it swaps places with the new last item, so no preset plays
            // twice in a row across cycles. Example: [a,b,c] shuffled to [c,a,b] becomes [b,a,c].
            var last = pool.LastItem();
            
            pool.Shuffle();

            if (string.Equals(last, pool.FirstItem()))
            {
                pool[0] = pool.LastItem();
                pool[pool.Count-1] = last;
            }
        }

        private void SetRandomRacingPreset()
        {
            string preset = string.Empty;

            // Blocked after a critical situation until the final.
            if (!_canSwitchArt)
                return;
            
            // Same wrap-and-reshuffle rule as the cutscene pool.
            if (_racingPoolIndex >= _racingPresetsPool.Count)
            {
                RebuildPool(_racingPresetsPool);
                _racingPoolIndex = 0;
            }

            preset = _racingPresetsPool[_racingPoolIndex];

            _racingPoolIndex++;
            
            _flash.Once(preset);
        }
    }
}
