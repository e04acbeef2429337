/*
 * View-side state shared by the scene's views, paired with WeakEvent channels for input,
 * cutscenes, the assistant, the meta-game screens and racing effects. IsTargetRaycasted and
 * CurrentDialog notify only when the value actually changes. Progress, SubtitlesIsOn and
 * DialogsIsOn raise their event on every assignment, so their listeners must tolerate repeats.
 * Plain fields such as AimRay and the raycast flags carry no notification, so readers have to poll
 * them.
 */
using System.Collections.Generic;
using App.Data;
using Unity.Components.Events;
using UnityEngine;
using App;
using App.Views;

namespace App.Models
{
	public class ViewModel
	{
		public const float OFFSET_DISTANCE = 0.25f;

		/// <summary>
		/// DEFAULT_DISTANCE equals MIN_DISTANCE, so the default sits at the lower bound of the
		/// 1..10 range.
		/// </summary>
		public const float MIN_DISTANCE = 1;
		public const float MAX_DISTANCE = 10;
		public const float DEFAULT_DISTANCE = 1;

		public bool AssistantIsWorking = false;
		
		public WeakEvent ProgressChanged = new WeakEvent();
		private float _progress;

		public float Progress
		{
			get { return _progress; }
			// Raises ProgressChanged even when the new value equals the old one.
			set
			{
				_progress = value;
				ProgressChanged.Invoke();
			}
		}

		public bool IsHandPresented = false;
		
		public WeakEvent HandChanged = new WeakEvent();
		public float AimRayLength;
		public Ray AimRay = new Ray();

		/// <summary>
		/// Returns a fixed 0.4 on every read; it has no backing field, so it cannot be changed at
		/// runtime.
		/// </summary>
		public float HoverTimeout
		{
			get { return 0.4f; }
		}
		public WeakEvent TargetRaycastChanged = new WeakEvent();
		private bool _isTargetRaycasted;
		public bool IsTargetRaycasted
		{
			get
			{
				return _isTargetRaycasted;
			}
			set
			{
				// Comparing first means TargetRaycastChanged fires only on a true/false
				// transition, not on repeated writes of the same value.
				if (_isTargetRaycasted != value)
				{
					_isTargetRaycasted = value;
					TargetRaycastChanged.Invoke();	
				}
				
			}
		}

		public bool BurshCanvasRaycasted;

		public bool SomethingRaycasted;
		
		
		public WeakEvent DialogChanged = new WeakEvent();
		Dialog _currentDialog;
		public Dialog CurrentDialog
		{
			get { return _currentDialog; }
			set
			{
				// Dialog defines no equality operator, so this is a reference comparison.
				// Assigning a different Dialog object with the same Id still raises DialogChanged.
				if (_currentDialog != value)
				{
					_currentDialog = value;
					DialogChanged.Invoke();
				}
			}
		}

		public WeakEvent<string> MetaImageDrawed=new WeakEvent<string>();
		public WeakEvent DestinyStarRedrawed = new WeakEvent();
		public WeakEvent MetaFinalDrawed=new WeakEvent();
		public WeakEvent MetaEventResultDrawed = new WeakEvent();
		public WeakEvent MetaEventDrawed = new WeakEvent();
		public WeakEvent MetaGameIntroDrawed = new WeakEvent();
		public bool ShowMetagameIntro;
		public float MetagameIntroLength;
		public WeakEvent PictureReady = new WeakEvent();
		public WeakEvent SceneFadeStarted = new WeakEvent();
		public WeakEvent SceneFadeded = new WeakEvent();
		public bool IsAimPresented ;
		public WeakEvent<bool> AimViewSwitched=new WeakEvent<bool>();
		public WeakEvent VRModeChanged = new WeakEvent();
		public bool IsSkippableCutScenePlaying = false;

		public WeakEvent<AssistantEvent> AssistantEvent = new WeakEvent<AssistantEvent>();
		public WeakEvent<string> ParametrizedAssistantEvent = new WeakEvent<string>();
		/// <summary>
		/// Kept apart from PersistentModel.PlayedAssistantEvents, which is the serializable list.
		/// </summary>
		public HashSet<AssistantEvent> PlayedEvents = new HashSet<AssistantEvent>();

		public WeakEvent<Transmitter, GameObject> NeuronActivated = new WeakEvent<Transmitter, GameObject>();

		public WeakEvent<GameObject> GrelkaActivated = new WeakEvent<GameObject>();
		public WeakEvent<GameObject> ChainActivated = new WeakEvent<GameObject>();
		

		public WeakEvent RacingCriticalPointPassed=new WeakEvent();
		public WeakEvent MetaEventPreviewShowed = new WeakEvent();
		public WeakEvent MetaEventPreviewHidden = new WeakEvent();
		public WeakEvent <AimTarget> ConfirmEmotionHovered = new WeakEvent<AimTarget>();
		public WeakEvent OvertipShowed=new WeakEvent();
		public WeakEvent<bool> GamePauseSwitched=new WeakEvent<bool>();
		public WeakEvent NewRacingSegmentStarted = new WeakEvent();
		public WeakEvent CutsceneSegmentStarted = new WeakEvent();
		public WeakEvent CutsceneSegmentFinished = new WeakEvent();
		public WeakEvent FlewCutSceneStarted = new WeakEvent();
		public WeakEvent FlewCutSceneFXStarted = new WeakEvent();
		public WeakEvent FlewCutSceneFXEnded = new WeakEvent();

		public WeakEvent ReadyGamePassed = new WeakEvent();
		public WeakEvent InterruptionInput = new WeakEvent();
		public WeakEvent PauseMenuInput = new WeakEvent();
		public WeakEvent<Vector2> ClickInput = new WeakEvent<Vector2>();
		public WeakEvent<bool> StartMenuWindowSwitched = new WeakEvent<bool>();
		public WeakEvent<bool> PauseMenuSwitched = new WeakEvent<bool>();
		public WeakEvent<SingleView> SingleWindowStatusRequest = new WeakEvent<SingleView>();

		public WeakEvent InterruptionAction = new WeakEvent();

		public WeakEvent PurchaseButtonClicked = new WeakEvent();

		public WeakEvent SubtitlesIsOnChanged = new WeakEvent();
		/// <summary>
		/// Subtitles and dialogs both start enabled.
		/// </summary>
		bool _subtitlesIsOn = true;

		public bool SubtitlesIsOn
		{
			get { return _subtitlesIsOn; }
			// Like Progress, this notifies on every assignment, even when the value does not
			// change.
			set
			{
				_subtitlesIsOn = value;
				SubtitlesIsOnChanged.Invoke();
			}
		}

		public WeakEvent DialogsIsOnChanged = new WeakEvent();
		bool _dialogsIsOn=true;

		public bool DialogsIsOn
		{
			get { return _dialogsIsOn; }
			set
			{
				_dialogsIsOn = value;
				DialogsIsOnChanged.Invoke();
			}
		}

		public WeakEvent UIActivationStarted = new WeakEvent();
	}
}
