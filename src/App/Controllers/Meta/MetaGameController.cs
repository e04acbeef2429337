/*
 * Drives the meta screen between races as a three-state machine. When enabled, it applies the race
 * just finished if the current stage has no result yet; otherwise it starts a new stage. The
 * view's Ready event then moves on: from results to the next stage, a re-race or the final, and
 * from NewStagePreparing out to racing through FireStateDone(1). Each stage starts from the
 * previous stage's result destiny, takes its stage data from the complexity set by position and
 * rolls a random event from a filtered pool. Back resets the run and leaves with
 * FireStateDone(-1).
 */
using App.Data;
using App.Models;
using App.Views;
using App.Views.Meta;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace App.Controllers.Meta
{
	public class MetaGameController : StateController
	{
		[SceneBind("MetaGameScreen", true)]
		private MetaGameView _metaView;
	
		public bool UseDebugData;
		public string DebugStartDestinyId;
		public string DebugEventId;

		private bool _debugUI;
	
		private MetaState _state = MetaState.NewStagePreparing;
	
		public global::App.Data.Complexity DebugComplexity = global::App.Data.Complexity.Medium;
		
		private enum MetaState
		{
			StageResults,
			NewStagePreparing,
			GameEnd
		}

		/// <summary>
		/// The larger score wins, with emotion1 mapping to Emotions[0]. Equal scores skip setting
		/// CurrentEmotion, so the result then depends on the value the new RacingModel already
		/// holds.
		/// </summary>
		private void SimulateRacing (int emotion1, int emotion2)
		{
			Logic.FillRacingData ();
			
			Log.Debug ("simulate racing {0}={1} {2}={3}", 
				_model.Racing.Emotions [0],
				emotion1,
				_model.Racing.Emotions [1],
				emotion2);

			bool isVacantEmotionWin = emotion1 == emotion2;
			
			if (!isVacantEmotionWin) {
				_model.Racing.CurrentEmotion = emotion1 > emotion2 ? _model.Racing.Emotions [0] : _model.Racing.Emotions [1];
			}

			_model.Racing.Result = Logic.CalculateRacingResult ();

			PrintDebugReport ();
		}

		private void PrintDebugReport()
		{
		}
		
		protected override void OnInit ()
		{
			SceneBindContainer.BindObjects (this);
			
			// Without the bound view, setup stops here and no view listeners are attached.
			if (_metaView == null) {
				return;
			}

			_debugUI = Debug.isDebugBuild;

			_metaView.Init ();
			_metaView.Ready.AddListener (OnPlayerReady);
			_metaView.Back.AddListener (OnBack);
			
			Children.Add (_metaView);
		}

		private void OnBack()
		{
			// The interruption event fires before the reset, so listeners still see the run's
			// state. The complexity then returns to the default Medium.
			_model.SessionInterrupted.Invoke();
		
			Logic.ResetModel ();
			
			Logic.SelectComplexity ();
			
			FireStateDone (-1);
		}
	
		protected override void OnACDisabled ()
		{
			SwitchChildren (false);
		}

		protected override void OnACEnabled ()
		{
			SwitchChildren (true);

			// A stage with no racing result means control has just come back from racing it. This
			// includes a stage whose result was cleared for a restart.
			if (_model.Stages.Count > 0 && _model.Stage.RacingResult == null) {
				OnReturnedFromRacing();
			
			} else {
				ToNewStage();
			}
		}
	
		private void OnReturnedFromRacing()
		{
			PrintDebugReport ();

			_state = MetaState.StageResults;
		
			ApplyLastRacingResults();
		
			_metaView.DrawMetaEventResult();
		}
		
		private bool CheckEndOfGame()
		{
			// The game ends when the stage count reaches the set's stage count, or on a vacant win
			// when the stage is flagged VacantIsGameOver or the vacant count reaches the
			// threshold, where 0 turns that check off. With a threshold of 2, a second stage
			// ending vacant ends the game.
			if (_model.Stages.Count > 0) {
				if (_model.Stages.Count >= _model.ComplexitySet.Stages.Count) {
					Log.Debug ("game end, all stages passed");

					return true;
				}
				
				bool isVacant = Logic.IsVacantWin (_model.Stage.RacingResult);

				if (isVacant) {
					if (_model.Stage.Data.VacantIsGameOver) {
						Log.Debug ("game over, vacant on critical stage");
						return true;
					}
					
					if (_model.ComplexitySet.VacantCountForGameOver != 0 && Logic.GetVacantCount () >= _model.ComplexitySet.VacantCountForGameOver) {
						Log.Debug ("game over, vacant count exceed");
						return true;
					}
				}
			}
			
			return false;
		}
		
		private void OnPlayerReady()
		{
			Log.Debug ("OnPlayerReady {0}", _state);

			if (_state == MetaState.StageResults) {
				if (_model.IsRacingRestartRequired) {
					Log.Debug ("racing restart required");

					// Clearing the result and result destiny lets the same stage and event be
					// raced again.
					_model.IsRacingRestartRequired = false;
				
					_model.Stage.RacingResult = null;
					_model.Stage.ResultDestiny = null;
				
					FireStateDone (1);
					return;
				}
				
				bool finish = CheckEndOfGame ();

				if (finish) {
					_state = MetaState.GameEnd;
					OnLastStagePassed ();
				} else {
					ToNewStage();
				}
				
			} else if (_state == MetaState.NewStagePreparing) {
				FireStateDone (1);
			
			} else if (_state == MetaState.GameEnd) {
				Log.Debug ("restart");
				OnBack ();
			}
		}
	
		private void ToNewStage()
		{
			_state = MetaState.NewStagePreparing;

			StartNewStage();
		
			StartCoroutine (_metaView.DrawMetaEvent());
		}

		private void ApplyLastRacingResults()
		{
			Stage stage = _model.Stage;
			RacingModel r = _model.Racing;

			stage.RacingResult = r.Result;

			Log.Debug ("racing result win={0} hardEmotion={1} winemotionindex={2}", stage.RacingResult.WinEmotion, stage.RacingResult.HardEmotion, stage.RacingResult.WinEmotionIndex);
			
			// This flag is what IsGoodFinal checks for an easy-emotion win.
			stage.Event.isEasyEmotionWin = Logic.GetEasyEmotion (stage) == stage.RacingResult.WinEmotion;

			string resultDestinyId = string.Empty;
			string vacantDestId = _model.ComplexitySet.VacantDestinyId;
			bool isVacant = Logic.IsVacantWin (stage.RacingResult);

			if (isVacant) {
				resultDestinyId = vacantDestId;
			} else {
				resultDestinyId = Logic.GetResultDestId (stage.Event, stage.RacingResult.WinEmotionIndex);
			}

			// A winner whose destination is the vacant destiny also counts as vacant, even with a
			// valid index.
			if (string.Equals (resultDestinyId, vacantDestId)) {
				isVacant = true;
			}
		
			stage.Event.WinEmotionIndex = stage.RacingResult.WinEmotionIndex;
			stage.Event.isVacant = isVacant;

			// GetOrCreateDestiny reuses the run's destiny or marks it visited on first arrival;
			// StartNewStage later starts the next stage from it.
			stage.ResultDestiny = Logic.GetOrCreateDestiny (_staticData.DestiniesById[resultDestinyId]);

			Log.Debug ("racing results applied, {0}->{1}", stage.StartDestiny.Data.Id, stage.ResultDestiny.Data.Id);
			
			_model.RacingResultsApplied.Invoke (stage.RacingResult);
		}

		private void StartNewStage()
		{
			if (_model.Stages.Count == 0) {
				Logic.CreateAndRegisterStage (_model.StartDestiny);
			} else {
				Logic.CreateAndRegisterStage (_model.Stage.ResultDestiny.Data);
			}
		
			_model.Stage.StartDestiny.Visits++;

			// The new stage is already registered, so Count - 1 is its position; the first stage
			// uses ComplexitySet.Stages[0].
			string stageId = _model.ComplexitySet.Stages [_model.Stages.Count - 1];
			
			_model.Stage.Data = _staticData.StagesById [stageId];

			List<MetaEventData> pool = BuildEventsPool (_model.Stage.StartDestiny, _model.Stage);
			MetaEventData rolledData = pool.GetRandomItem ();

			if (rolledData == null) {
				throw new InvalidDataException ("all events are already rolled");
			}

			MetaEvent rolled = new MetaEvent ();
			rolled.Data = rolledData;
		
			// The rolled id is marked used before the debug override, so a debug event replaces
			// the data but the rolled id stays used.
			Logic.MarkEventAsRolled (rolled);

			if (UseDebugData) {
				rolled.Data = _staticData.EventsById[DebugEventId];
			}

			_model.Stage.Event = rolled;
			
			Log.Debug ("stage {0} started: {1}", stageId, rolled.Data.Id);

			_model.NewStageStarted.Invoke (_model.Stage);
		}

		private void OnLastStagePassed ()
		{
			Logic.CalculateAndFillFinal ();

			FinalType finalType = _model.Final;
			Destiny dest = _model.FinalDestiny;
			
			Log.Debug ("game end id={0} type={1}", dest.Data.Id, finalType);
			
			_metaView.DrawGameFinal ();
		}

		/// <summary>
		/// Copies the destiny's event ids and keeps an event only if it may roll on this stage, is
		/// not already used and is not locked; logS gathers a trace of each decision.
		/// </summary>
		private List<MetaEventData> BuildEventsPool (Destiny dest, Stage stage)
		{
			string logS = string.Empty;

			logS += string.Format ("pool generation for destiny '{0}' on stage '{1}'", dest.Data.Id, stage.Data.Id);
		
			// all of events with destiny id
			List<string> events = new List<string> (_staticData.EventsByDestinies [dest.Data.Id]);

			logS += string.Format ("\nevents for destiny {0}: ", events.Count);
			foreach (string ev in events) {
				logS += ev + ",";
			}

			List<MetaEventData> pool = new List<MetaEventData> ();

			foreach (string evId in events) {
				MetaEventData ev = _staticData.EventsById [evId];

				if (!ev.RollStages.Contains (stage.Data.Id)) {
					logS += string.Format ("\n- {0} invalid stage", evId);
					continue;
				}

				if (_model.UsedEvents.Contains (evId)) {
					logS += string.Format ("\n- {0} already used", evId);
					continue;
				}

				if (_model.LockedEvents.Contains (evId)) {
					logS += string.Format ("\n- {0} locked", evId);
					continue;
				}

				int weight = -1;

				logS += string.Format ("\n+ {0} ok, weight {1}", evId, weight);

				pool.Add (ev);
			}

			logS += string.Format ("\n total approved {0}", pool.Count);

			return pool;
		}
	}
}
