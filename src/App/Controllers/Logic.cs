/*
 * Holds the racing and meta-game rules as static helpers over the shared _model, _viewModel and
 * _staticData. FillRacingData starts a race by loading the easy emotion's transmitter quotas.
 * AddTransmitter counts those quotas down; on the first all-zero it collects the easy emotion and
 * reloads the quotas for the hard one, which it collects on the next all-zero. Between races, the
 * stage and destiny helpers choose which emotion is hard and map a winning emotion index to a
 * result destiny. They also record destiny flags in the persistent model and save through
 * Controller.UpdateSaves. CalculateAndFillFinal turns the finished stages into a final type and
 * destiny.
 */
using App.Data;
using App.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace App.Controllers
{
	public class Logic : ActiveComponent
	{
		/// <summary>
		/// Builds a fresh RacingModel for the current stage's event and replaces _model.Racing with
		/// it. The easy emotion's quotas are loaded first because AddTransmitter expects the easy
		/// emotion to be collected before the hard one.
		/// </summary>
		public static void FillRacingData()
		{
			RacingModel r = new RacingModel();
			r.Emotions = _model.Stage.Event.Data.Emotions;
			r.HardEmotion = GetHardEmotion(_model.Stage);
			r.EasyEmotion = GetEasyEmotion(_model.Stage);
			
			r.Configs = GetRacingConfigs();
			
			FillEmotionData(r, r.EasyEmotion, false);
			
			_model.Racing = r;
		}

		/// <summary>
		/// Sets each transmitter counter from the emotion's static data: a zero level gets the Low
		/// quota and any other value gets the High quota, from the Hard or Easy fields of r.Config
		/// as isHard selects. For example, an emotion with Serotonin 0 and isHard false gets
		/// SerotoninLeft = cfg.EasyLow.
		/// </summary>
		public static void FillEmotionData(RacingModel r, Emotion em, bool isHard)
		{
			EmotionData ed = _staticData.EmotionsByType[em];
			RacingConfig cfg = r.Config;

			if (ed.Serotonin == 0) {
				r.SerotoninLeft = isHard ? cfg.HardLow : cfg.EasyLow;
			} else {
				r.SerotoninLeft = isHard ? cfg.HardHigh : cfg.EasyHigh;
			}

			if (ed.Dopamine == 0) {
				r.DopamineLeft = isHard ? cfg.HardLow : cfg.EasyLow;
			} else {
				r.DopamineLeft = isHard ? cfg.HardHigh : cfg.EasyHigh;
			}

			if (ed.Noradrenaline == 0) {
				r.NoradrenalineLeft = isHard ? cfg.HardLow : cfg.EasyLow;
			} else {
				r.NoradrenalineLeft = isHard ? cfg.HardHigh : cfg.EasyHigh;
			}
		}
		
		/// <summary>
		/// Stores p and fires two events, each only when it matters: the critical-point event only
		/// when progress crosses the threshold upward, and the update event only when the rounded
		/// percent changes. With progress 0.414 and p 0.416 the percent goes from 41 to 42 and the
		/// event fires; with p 0.412 both round to 41 and nothing fires.
		/// </summary>
		public static void UpdateProgressModel(float p)
		{
			float criticalPoint = _staticData.Settings.CriticalRacingPoint;
			
			if (_model.Racing.Progress < criticalPoint && p >= criticalPoint) {
				_viewModel.RacingCriticalPointPassed.Invoke ();
			}

			int prev = Mathf.RoundToInt (_model.Racing.Progress * 100);
			
			_model.Racing.Progress = p;

			int now = Mathf.RoundToInt (_model.Racing.Progress * 100);

			if (now != prev) {
				_model.RacingProgressUpdated.Invoke ();
			}
		}
		
		public static void AddTransmitter(GameObject neuron, Transmitter t)
		{
			RacingModel r = _model.Racing;
			bool allZero = false;
			
			// A dropper only raises the count that IsOverDroppers and IsCriticalSituation read; it
			// never touches the quotas or triggers collection.
			if (t == Transmitter.Dropper) {
				r.Droppers++;
			} else {
				if (t == Transmitter.Dopamine) {
					// Counters stop at zero, so extra transmitters of a finished type are absorbed
					// without going negative.
					r.DopamineLeft = Mathf.Max (r.DopamineLeft - 1, 0);
				} else if (t == Transmitter.Serotonin) {
					r.SerotoninLeft = Mathf.Max (r.SerotoninLeft - 1, 0);
				} else if (t == Transmitter.Noradrenaline) {
					r.NoradrenalineLeft = Mathf.Max (r.NoradrenalineLeft - 1, 0);
				}

				allZero = IsAllOnZero ();

				if (allZero) {
					// The hard check must stay ahead of the easy check. The easy branch sets
					// IsEasyCollected, so if it ran first the hard branch would fire in the same
					// call and both emotions would be collected at once. Once both flags are set,
					// an all-zero does nothing more.
					if (r.IsEasyCollected && !r.IsHardCollected) {
						r.IsHardCollected = true;
						
						TryCollectEmotion(r.HardEmotion);
					}

					if (!r.IsEasyCollected && !r.IsHardCollected) {
						r.IsEasyCollected = true;
						
						// Reloads the counters with the hard emotion's quotas right after the easy
						// one is done, so the next all-zero means the hard emotion is complete.
						FillEmotionData(r, r.HardEmotion, true);
						
						TryCollectEmotion( r.EasyEmotion );
					}
				}
			}
			
			// Both events fire for every transmitter, droppers included, after any collection
			// events.
			_model.TransmitterCollected.Invoke (t);
			_viewModel.NeuronActivated.Invoke (t, neuron);
		}
		
		private static void TryCollectEmotion(Emotion em)
		{
			// EmotionCollected fires only when TryAdd reports success, so it is raised only for an
			// emotion newly added to the collected set.
			if (_model.Racing.Collected.TryAdd (em)) {
				_model.EmotionCollected.Invoke (em);
			}
		}
		
		private static bool IsAllOnZero()
		{
			RacingModel r = _model.Racing;
			return r.NoradrenalineLeft == 0 && r.DopamineLeft == 0 && r.SerotoninLeft == 0;
		}
		
		/// <summary>
		/// Keeps one Destiny per DestinyData for the run and creates it on first request. Only
		/// creation marks the destiny as visited in the persistent flags, which also triggers a
		/// save.
		/// </summary>
		public static Destiny GetOrCreateDestiny (DestinyData data)
		{
			Destiny d;
			if (_model.Destinies.TryGetValue (data, out d) == false) {
				d = new Destiny();
				d.Data = data;
				
				_model.Destinies.Add(data, d);

				MarkDestinyAsVisited(data);
			}
			
			return d;
		}

		public static void MarkEventAsRolled(MetaEvent ev)
		{
			_model.UsedEvents.TryAdd (ev.Data.Id);
		}
		
		public static void CreateAndRegisterStage(DestinyData data)
		{
			Stage s = new Stage();
			s.StartDestiny = GetOrCreateDestiny(data);

			_model.Stages.Add(s);
		}
		
		/// <summary>
		/// Counts stages whose result destiny is the complexity set's vacant destiny; stages
		/// without a result yet are skipped.
		/// </summary>
		public static int GetVacantCount()
		{
			int vacantCount = 0;

			foreach (Stage s in _model.Stages) {
				if (s.ResultDestiny == null) {
					continue;
				}

				bool isVacant = IsVacant (s.ResultDestiny.Data);

				if (isVacant) {
					vacantCount++;
				}
			}

			return vacantCount;
		}

		public static bool IsVacant (DestinyData dd)
		{
			return IsVacant (dd.Id);
		}

		private static bool IsVacant (string id)
		{
			return string.Equals (id, _model.ComplexitySet.VacantDestinyId);
		}

		/// <summary>
		/// -1 is the index CalculateRacingResult leaves when the current emotion matches neither
		/// racing emotion.
		/// </summary>
		public static bool IsVacantWin (RacingResult racingResult)
		{
			return racingResult.WinEmotionIndex == -1;
		}

		public static string GetFinalId (DestinyData dd, FinalType finalType)
		{
			// Example: id "forest" with FinalType.Good gives "forest_final_good".
			return string.Format ("{0}_final_{1}", dd.Id, finalType.ToString().ToLowerInvariant ());
		}

		public static FinalType GetEstimatedFinal ()
		{
			return IsGoodFinal () ? FinalType.Good : FinalType.Bad;
		}
		
		/// <summary>
		/// Chooses the final type and destiny once the last stage is done and records the matching
		/// flag in the persistent model. If the last stage ended on the vacant destiny, the final
		/// is Vacant; otherwise it is Good or Bad according to IsGoodFinal, and the destiny is the
		/// last stage's result.
		/// </summary>
		public static void CalculateAndFillFinal()
		{
			FinalType finalType = FinalType.None;
			DestinyStatus finalDestStatus = DestinyStatus.None;
			
			Destiny dest = _model.Stages.LastItem().ResultDestiny;

			// no transition yet
			if (IsVacant (dest.Data.Id)) {
				Destiny outerDest = null;

				// The loop stops at the first stage whose result is vacant, so outerDest is the
				// start destiny of that stage: the destiny held when the run first fell into
				// vacant.
				foreach (Stage stg in _model.Stages) {
					outerDest = stg.StartDestiny;

					if (IsVacant (stg.ResultDestiny.Data.Id)) {
						break;
					}
				}
				
				dest = outerDest;

				finalType = FinalType.Vacant;
				finalDestStatus = DestinyStatus.VacantDone;
			}

			if (finalType == FinalType.None) {
				bool good = IsGoodFinal ();
				
				// happy or sad
				finalType = good ? FinalType.Good : FinalType.Bad;
				finalDestStatus = good ? DestinyStatus.GoodDone : DestinyStatus.BadDone;
			}

			_model.Final = finalType;
			_model.FinalDestiny = dest;
			
			AddDestinyFlag (dest.Data, finalDestStatus);
			
			_model.FinalCalculated.Invoke (_model.Final);
		}

		/// <summary>
		/// A run is good only if no stage ended vacant and no stage was won by its easy emotion;
		/// one such stage makes the whole final bad.
		/// </summary>
		public static bool IsGoodFinal()
		{
			foreach (Stage s in _model.Stages) {
				if (s.Event.isVacant) {
					return false;
				}
				
				if (s.Event.isEasyEmotionWin) {
					return false;
				}
			}

			return true;
		}

		public static Emotion GetEasyEmotion (Stage s)
		{
			// The easy emotion is whichever of the event's two emotions is not the hard one.
			Emotion hardEmotion = GetHardEmotion (s);
			
			return s.Event.Data.Emotions[0] == hardEmotion ? s.Event.Data.Emotions[1] : s.Event.Data.Emotions[0];
		}
		
		public static Emotion GetHardEmotion( Stage s )
		{
			// The hard emotion is the one whose result keeps the player on the start destiny:
			// Emotions[0] when Result1 equals the start id, otherwise Emotions[1]. When the start
			// destiny is the vacant one, the choice flips. Example: Result1 equals the start id
			// and the start is not vacant, so the index is 0; had the start been vacant, it would
			// be 1.
			Emotion keepOnDest = GetKeepOnDestinyEmotion (s.Event.Data, s.StartDestiny.Data.Id);
			bool vacant = IsVacant (s.StartDestiny.Data);
			int emotionIndex = 0;

			if (keepOnDest == s.Event.Data.Emotions [1]) {
				emotionIndex = 1;
			}
			
			if (vacant) {
				emotionIndex = emotionIndex == 1 ? 0 : 1;
			}

			return s.Event.Data.Emotions [emotionIndex];
		}

		public static Emotion GetKeepOnDestinyEmotion (MetaEventData data, string destId)
		{
			if (data.Result1 == destId) {
				return data.Emotions [0];
			}

			return data.Emotions [1];
		}

		public static DestinyData GetEmotionTargetDestiny (MetaEventData data, Emotion em)
		{
			// Matches the emotion to Result1 or Result2 by its position in the event's emotion
			// pair.
			string destinationId = string.Empty;

			if (data.Emotions [0] == em) {
				destinationId = data.Result1;
			} else if (data.Emotions [1] == em) {
				destinationId = data.Result2;
			}

			return _staticData.DestiniesById [destinationId];
		}

		public static void SetStartDestiny (DestinyData data)
		{
			_model.StartDestiny = data;
			// The selection count is raised before the log line and the event, so both see the new
			// number.
			_model.InstanceModel.DestinySelectionNum += 1;
            
			Log.Debug ("start destiny selected {0} (number {1})", data.Id, _model.InstanceModel.DestinySelectionNum);
			
			_model.StartDestinySelected.Invoke (data);
		}

		public static void AddPack (string packId)
		{
			// Saves and fires PackAdded only when the pack id was newly added; a repeat only logs.
			bool added = _model.PersistentModel.Packs.TryAdd(packId);
			
			if (added) {
				Controller.UpdateSaves ();
				_model.PackAdded.Invoke();
			}

			Log.Debug ("trying to add pack={0} result={1}", packId, added);
		}

		public static bool IsPackOwned()
		{
			return IsPackOwned ("destinies0");
		}
		
		public static bool IsPackOwned( string packId )
		{
			// A null or empty pack id counts as owned, so destinies without a pack are never
			// locked by IsDestinyLocked.
			return string.IsNullOrEmpty (packId) || _model.PersistentModel.Packs.Contains(packId);
		}

		public static bool IsDestinyVisibleForSelection(DestinyData d)
		{
			return d.Start;
		}

		public static bool IsDestinyLocked(DestinyData dest)
		{
			return !(dest.UnlockedByDefault || IsPackOwned(dest.PackId));
		}

		public static bool IsDestinyStartable(DestinyData data)
		{
			return !IsDestinyLocked (data);
		}

		public static void MarkDestinyAsVisited (DestinyData dest)
		{
			Log.Debug ("unlock destiny {0}", dest.Id);

			AddDestinyFlag (dest, DestinyStatus.Visited);
		}
		
		public static DestinyStatus GetDestinyFlags (DestinyData dest)
		{
			DestinyStatus ds;
			_model.PersistentModel.Destinies.TryGetValue (dest.Id, out ds);
			return ds;
		}
		
		public static void AddDestinyFlag (DestinyData dest, DestinyStatus flag)
		{
			// Flags are combined with Add, written back and saved at once, so each call costs one
			// save.
			DestinyStatus flags = GetDestinyFlags (dest);
			flags = flags.Add (flag);

			if (flags == DestinyStatus.None) {
				_model.PersistentModel.Destinies.Add (dest.Id, flags);
			} else {
				_model.PersistentModel.Destinies[dest.Id] = flags;
			}
			
			Controller.UpdateSaves ();
		}

		public static string GetMetaEventOutText (MetaEvent ev, int emotionIndex, bool vacant)
		{
			// The vacant text takes precedence over the index; any index other than 1 picks
			// OutText1.
			if (vacant) {
				return ev.Data.OutTextVacant;
			}

			string text = ev.Data.OutText1;

			if (emotionIndex == 1) {
				text = ev.Data.OutText2;
			}

			return text;
		}

		public static string GetResultDestId (Stage stage)
		{
			MetaEvent ev = stage.Event;
			int emotionIndex = stage.RacingResult.WinEmotionIndex;

			return GetResultDestId (ev, emotionIndex);
		}

		public static string GetResultDestId (MetaEvent ev, int emotionIndex)
		{
			// Any index other than 1, including -1, yields Result1; ApplyLastRacingResults handles
			// -1 before calling this.
			string destId = ev.Data.Result1;

			if (emotionIndex == 1) {
				destId = ev.Data.Result2;
			}

			return destId;
		}
		
		public static bool IsOverDroppers()
		{
			return _model.Racing.Droppers >= _staticData.Settings.DroppersToGameOver;
		}

		public static RacingResult CalculateRacingResult()
		{
			RacingResult r = new RacingResult();
			r.HardEmotion = _model.Racing.HardEmotion;
			r.WinEmotion = _model.Racing.CurrentEmotion;
			// The index stays -1 when CurrentEmotion matches neither racing emotion, which
			// IsVacantWin reads as a vacant win.
			r.WinEmotionIndex = -1;
			
			if (r.WinEmotion == _model.Racing.Emotions[0]) {
				r.WinEmotionIndex = 0;
			} else if (r.WinEmotion == _model.Racing.Emotions[1]) {
				r.WinEmotionIndex = 1;
			}

			return r;
		}

		public static bool IsHardWin (RacingResult r = null)
		{
			r = r ?? _model.Stage.RacingResult;
			return r.HardEmotion == r.WinEmotion;
		}
		
		public static bool IsVacantWin()
		{
			return IsVacantWin (_model.Stage.RacingResult);
		}

		public static void SelectComplexity (Complexity c = Complexity.Medium)
		{
			_model.ComplexitySet = _staticData.GetSet (c);
			_model.IsTutorial = c == Complexity.Tutorial;
			_model.IsMedium = c == Complexity.Medium;
			// Clearing this flag makes IsTutorialCutSceneTime true again whenever the tutorial
			// complexity is chosen.
			_model.TutorialCutSceneVisited = false;

			Log.Debug ("complexity selected {0}", c);

			_model.ComplexitySelectedEvent.Invoke ();
		}

		public static void DebugSelectComplexityAndStage (Complexity complexity, string stageId)
		{
			SelectComplexity (complexity);

			Stage s = new Stage ();
			s.Data = _staticData.StagesById [stageId];
		
			_model.Stages.Add (s);
		}
		
		public static RacingConfig[] GetRacingConfigs()
		{
			RacingConfig[] racingConfigs = new RacingConfig[2];
			
			string complexityId = _model.ComplexitySet.Complexity.ToString ();
			string stageId = _model.Stage.Data.Id;
			// The ids join the complexity name, stage id and suffix with no separator; Medium with
			// stage "s1" gives "Mediums1_start" and "Mediums1_end". A missing id is logged before
			// the lookup.
			string id0 = string.Format ("{0}{1}_start", complexityId, stageId);
			string id1 = string.Format ("{0}{1}_end", complexityId, stageId);

			if (!_staticData.RacingConfigsById.ContainsKey (id0)) {
				Log.Error ("no racing config data found for id={0}", id0);
			}

			if (!_staticData.RacingConfigsById.ContainsKey (id1)) {
				Log.Error ("no racing config data found for id={0}", id1);
			}
			
			racingConfigs [0] = _staticData.RacingConfigsById [id0];
			racingConfigs [1] = _staticData.RacingConfigsById [id1];
			
			return racingConfigs;
		}

		public static bool IsFirstSessionEver()
		{
			return IsFirstLaunchEver () && !IsRestarted ();
		}
		
		public static bool IsFirstLaunchEver ()
		{
			// ResetProgress sets LaunchNumber back to 1, so after a progress reset this reports
			// true again.
			return _model.PersistentModel.LaunchNumber < 2;
		}
		
		public static bool IsRestarted ()
		{
			return _model.InstanceModel.ResetsNumber > 0;
		}

		public static bool IsTutorialCutSceneTime ()
		{
			return IsTutorial () && !_model.TutorialCutSceneVisited;
		}

		public static bool IsTutorial ()
		{
			return _model.IsTutorial;
		}
		
		public static bool IsMedium ()
		{
			return _model.IsMedium;
		}

		/// <summary>
		/// Clears only per-run state and keeps the persistent model. Raising ResetsNumber makes
		/// IsRestarted true for the rest of this instance.
		/// </summary>
		public static void ResetModel ()
		{
			Log.Debug ("reset model");
			
			_model.UsedEvents.Clear ();
			_model.Destinies.Clear ();
			_model.LockedEvents.Clear ();
			_model.Stages.Clear ();
			
			_model.Racing = null;
			_model.Final = FinalType.None;
			_model.FinalDestiny = null;
			
			_model.InstanceModel.ResetsNumber++;
		}

		/// <summary>
		/// Unlike ResetModel, this wipes persistent destiny flags and played assistant events and
		/// saves; owned packs are kept.
		/// </summary>
		public static void ResetProgress ()
		{
			Log.Error ("reset progress");
			
			_model.PersistentModel.LaunchNumber = 1;
			_model.PersistentModel.Destinies.Clear ();
			_model.PersistentModel.PlayedAssistantEvents.Clear ();

			Controller.UpdateSaves ();
		}

		public static bool IsCriticalSituation()
		{
			// True only at exactly two droppers; it does not read the DroppersToGameOver setting.
			return _model.Racing.Droppers == 2;
		}
	}
}
