/*
 * Bridges game model and view-model notifications to the Wwise sound engine. On init it loads the
 * configured banks, subscribes its handlers, then posts Start. After that, each notification
 * becomes a posted event, an RTPC value or a state switch. All of these go through the three small
 * helpers at the end, and events are emitted on this component's GameObject.
 */
using System;
using System.Linq;
using Unity.Components.SoundsManager.Tools;
using UnityEngine;
using UnityEngine.Analytics;
using Random = UnityEngine.Random;

namespace App.Controllers
{
	public class SoundProxy : ActiveComponent
	{
		/// <summary>
		/// Bank names loaded on init; the default is a single bank.
		/// </summary>
		public string[] Banks = new [] { "Default" };
		private static IAudioSourceController _meta;
		private static IAudioSourceController _racing;
		protected override void OnInit()
		{
			base.OnInit();
			uint bankId;
			// Banks load before subscribing and before posting Start, so events posted later can
			// find their sound data.
			foreach (var b in Banks)
				AkSoundEngine.LoadBank(b, -1, out bankId);
			Subscribe();
			Fire("Start");
		}

		public void PrepareCache()
		{
		}

		private void Subscribe()
		{
			_model.StateChanged.AddListener(OnStateChanged);
			_viewModel.UIActivationStarted.AddListener(() => Fire("UIActivationStarted"));
			_viewModel.DestinyStarRedrawed.AddListener(() => Fire("DestinyStarRedrawed"));
			_viewModel.MetaEventResultDrawed.AddListener(OnMetaEventResultDrawed);
			_viewModel.MetaFinalDrawed.AddListener(OnMetaFinalDrawed);
			_viewModel.MetaEventDrawed.AddListener(OnMetaEventDrawed);
			_viewModel.NeuronActivated.AddListener(OnNeuronActivated);
			// Listeners that receive an argument ignore it and post a fixed event name.
			_viewModel.GrelkaActivated.AddListener(s => Fire("GrelkaActivated")); 
			_viewModel.ChainActivated.AddListener(s => Fire("ChainActivated"));
			_viewModel.RacingCriticalPointPassed.AddListener(() => Fire("RacingCriticalPointPassed"));
			_viewModel.MetaEventPreviewShowed.AddListener(() => Fire("MetaEventPreviewShowed"));
			_viewModel.MetaEventPreviewHidden.AddListener(() => Fire("MetaEventPreviewHidden"));
			_viewModel.ConfirmEmotionHovered.AddListener(s => Fire("ConfirmEmotionHovered"));
			// Racing progress reaches the engine as a continuous RTPC value rather than as an
			// event.
			_model.RacingProgressUpdated.AddListener(() => Param("RacingProgress", _model.Racing.Progress));
			_viewModel.ReadyGamePassed.AddListener(() => Fire("ReadyGamePassed"));
			_viewModel.CutsceneSegmentStarted.AddListener(() => Fire("CutsceneSegmentStarted"));
			_viewModel.CutsceneSegmentFinished.AddListener(() => Fire("CutsceneSegmentFinished"));
			_viewModel.FlewCutSceneStarted.AddListener(() => Fire("FlewCutSceneStarted")); 
			_viewModel.FlewCutSceneFXStarted.AddListener(() => Fire("FlewCutSceneFXStarted")); 
			_viewModel.FlewCutSceneFXEnded.AddListener(() => Fire("FlewCutSceneFXEnded"));
			_viewModel.OvertipShowed.AddListener(() => Fire("OvertipShowed"));
			_model.PackAdded.AddListener(() => Fire("Purchased"));
			_viewModel.DialogChanged.AddListener(() => Fire("DialogChanged"));
			// The pause flag picks one of two events: true posts GamePaused, false posts
			// GameUnpaused.
			_viewModel.GamePauseSwitched.AddListener(e => Fire(e ? "GamePaused" : "GameUnpaused"));
			_model.EmotionCollected.AddListener(OnEmotionCollected);
		}

		private void OnEmotionCollected(Data.Emotion em)
		{
			// Only the racing's hard emotion counts as hard; any other emotion posts the easy
			// event.
			if (em == _model.Racing.HardEmotion)
				Fire("HardEmotionCollected");
			else
				Fire("EasyEmotionCollected");
		}

		private void OnNeuronActivated(Data.Transmitter t, GameObject go)
		{
			// Dropper transmitters post the red-neuron event and also push the current dropper
			// count; the GameObject argument is not used.
			if (t == Data.Transmitter.Dropper)
			{
				Fire("RedNeuronActivated");
				Param("RedNeuronsCount", _model.Racing.Droppers);
			}
			else
			{
				Fire("OnNeuronActivated");
			}
		}

		private void OnMetaFinalDrawed()
		{
			// Final values other than Good, Bad and Vacant post nothing.
			switch (_model.Final)
			{
				case Models.FinalType.Good:
					Fire("FinalGood");
					break;
				case Models.FinalType.Bad:
					Fire("FinalBad");
					break;
				case Models.FinalType.Vacant:
					Fire("FinalVacant");
					break;
				default:
					break;
			}
		}

		private void OnMetaEventDrawed()
		{
			Param("CurrentStageNumber", _model.Stages.Count);
			// The float cast avoids integer division, so 3 of 12 stages gives 0.25, not 0; a total
			// of zero yields Infinity or NaN rather than an exception.
			Param("GameProgress", (float) _model.Stages.Count / _model.ComplexitySet.Stages.Count);
			Fire("MetaEventDrawed");
		}

		private void OnMetaEventResultDrawed()
		{
			// The vacant check takes precedence, so a vacant win never posts the Good or Bad
			// result.
			var vacantWin = Logic.IsVacantWin();
			if (vacantWin)
			{
				Fire("VacantEventResult");
			}
			else
			{
				var hardWin = Logic.IsHardWin(null);
				if (hardWin)
					Fire("GoodEventResult");
				else
					Fire("BadEventResult");
			}
		}

		private void OnStateChanged(Data.ScenarioState old, Data.ScenarioState n)
		{
			// Every state change clears the red-neuron counter before switching state.
			Param("RedNeuronsCount", 0);
			State(n.ToString());
			// Loading still switches the Wwise state but posts no event; any other state posts
			// NewState followed by the enum name.
			if (n != Data.ScenarioState.Loading)
				Fire("NewState" + n.ToString());
		}

		private void State(string stateName)
		{
			// All states go to a single state group named Default.
			AkSoundEngine.SetState("Default", stateName);
		}

		private void Param(string param, float v)
		{
			AkSoundEngine.SetRTPCValue(param, v);
		}
		private void Fire(string eventName)
		{
			// Posting on this GameObject makes it the emitter of the event.
			AkSoundEngine.PostEvent(eventName, gameObject);
		}
	}
}
