/*
 * Runs the app's top-level scenario flow. Each ScenarioState maps to a scene name and, for most
 * states, to a StateController. OnInit wires the purchase proxy and the shared controllers, then
 * registers the state controllers disabled and listening for StateDone. A StateDone carries a
 * direction (1 forward, -1 back). DoneState fades out, picks the next state and loads its scene.
 * OnLevelWasLoaded switches to the pending state and fades back in. _nowLoadingState carries the
 * chosen state from DoneState into the next OnLevelWasLoaded pass.
 */
using App.Data;
using App.Stats;
using System.Collections;
using System.Collections.Generic;
using Unity.Components.Scene;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace App.Controllers
{
	public class Controller : ActiveComponent
	{

		/// <summary>
		/// Exposes the transform bound to the scene object named "Player".
		/// </summary>
		public Transform Player { get { return _player; } }
		[SceneBind("HandControllerAnchor", true)]
		private Hand _hand = null;
		[SceneBind] private SoundProxy _soundProxy;
		[SceneBind] private VRSwitcher _vrSwitcher;
		[SceneBind] private PauseMenuController _pause;
		[SceneBind] private Assistant _assistant;
		[SceneBind] private SceneFactory _sceneFactory;
		[SceneBind("Player")] private Transform _player;
		[SceneBind] private AnalyticsController _analyticsController;
		[SceneBind] private InputController _input;
		[SceneBind] private AimController _aim;
		[SceneBind] private StartMenu.DestinySelectionMenuController _destinySelectionMenu;
		[SceneBind] private Meta.MetaGameController _meta;
		[SceneBind] private RacingStateController _racing;
		[SceneBind] private MainMenuController _mainMenu;
		[SceneBind] private TutorialCutSceneState _tutorCutSceneState;
		[SceneBind] private AchievementsController _achievement;
		[SceneBind(true)] private BottomMenu _bottomMenu;
		public BottomMenu BottomMenu { get { return _bottomMenu; } }

		/// <summary>
		/// Next state to enter; DoneState sets it before loading the scene, and OnLevelWasLoaded
		/// reads it.
		/// </summary>
		private ScenarioState _nowLoadingState;

		/// <summary>
		/// Only states with their own scene logic are registered here. Loading has no entry, so
		/// ChangeState simply skips enable and disable for it.
		/// </summary>
		private Dictionary<ScenarioState, StateController> _sceneControllers =
			new Dictionary<ScenarioState, StateController>();

		/// <summary>
		/// Several states share one scene name; for example MainMenu, MetaStrategy and
		/// DestinySelectionMenu all load "meta".
		/// </summary>
		private Dictionary<ScenarioState, string> _statesToScenes = new Dictionary<ScenarioState, string>();


		protected override void OnInit ()
		{
			// Reuses an existing purchase proxy if there is one; otherwise it is created on the
			// Program's game object. Either way, its purchase callbacks are pointed at the model.
			var pproxy = InAppPurchaseProxy.Instance;
			if (pproxy == null)
			{
				Log.Debug("creating new InAppPurchaseProxy");
				pproxy = Scene.GetOrCreate<InAppPurchaseProxy>(Program.Instance.gameObject);
			}
			else
			{
				Log.Debug("found existing InAppPurchaseProxy");
			}
			pproxy.PurchaseEnded = _model.PurchaseEnded;
			pproxy.PurchaseStarted = _model.PurchaseStarted;



			// Runs before any field marked SceneBind is used by the Init calls below.
			SceneBindContainer.BindObjects(this);
			_bottomMenu.Init();
			_assistant.Init();
			_analyticsController.Init();
			_pause.Init();
			_input.Init();
			_achievement.Init ();
			_soundProxy.Init();
			_soundProxy.PrepareCache();
			// Only the hand is null-checked here; it is initialized and enabled only when the
			// binding found it.
			if (_hand != null) {
				_hand.Init();
				_hand.Enable();
			}
			Utils.SceneData.MakeObjectPersistent(_player.gameObject);
			_sceneControllers.Add(ScenarioState.DestinySelectionMenu, _destinySelectionMenu);
			_sceneControllers.Add(ScenarioState.MetaStrategy, _meta);
			_sceneControllers.Add(ScenarioState.Racing, _racing);
			_sceneControllers.Add(ScenarioState.MainMenu, _mainMenu);
			_sceneControllers.Add(ScenarioState.TutorialCutScene, _tutorCutSceneState);
			_statesToScenes.Add(ScenarioState.Loading, "loading");
			_statesToScenes.Add(ScenarioState.MainMenu, "meta");
			_statesToScenes.Add(ScenarioState.MetaStrategy, "meta");
			_statesToScenes.Add(ScenarioState.DestinySelectionMenu, "meta");
			_statesToScenes.Add(ScenarioState.Racing, "racing");
			_statesToScenes.Add(ScenarioState.TutorialCutScene, "tutorial");
			// Each state controller starts disabled; ChangeState enables the one matching the
			// current state. Subscribing to StateDone is what lets a controller end its state.
			foreach (var c in _sceneControllers) {
				c.Value.Init();
				c.Value.Disable();
				c.Value.StateDone.AddListener(OnStateDone);
			}
		}

		void OnDestroy()
		{
			// Removes the StateDone subscriptions added in OnInit.
			foreach (var c in _sceneControllers) {
				c.Value.StateDone.RemoveListener(OnStateDone);
			}
		}

		/// <summary>
		/// Disables the old state's controller before switching and enables the new one after
		/// StateChanged(old, new) fires. Listeners therefore see the model already on the new state
		/// while neither controller is active.
		/// </summary>
		void ChangeState(ScenarioState n)
		{
			ScenarioState o = _model.State;
			StateController c;
			if (_sceneControllers.TryGetValue(o, out c)) {
				c.Disable();
			}
			_model.State = n;
			_model.StateChanged.Invoke(o, n);
			if (_sceneControllers.TryGetValue(n, out c)) {
				c.Enable();
			}
		}

		/// <summary>
		/// Starts the flow by running the scene-entry logic directly for the Loading state.
		/// </summary>
		public void Run ()
		{
			Log.Debug("controller run #{0}", GetInstanceID());
			_aim.Init();
			_aim.Enable();
			// going to level for loading state
			_nowLoadingState = ScenarioState.Loading;
			StartCoroutine(OnLevelWasLoaded(0));
		}

		/// <summary>
		/// For Loading, the state finishes at once with a forward step, which moves on to MainMenu.
		/// For other states, it waits two frames first. It then fades in only if the view is faded
		/// and the state's controller asks for a visual update; states without a controller always
		/// fade in.
		/// </summary>
		IEnumerator OnLevelWasLoaded (int index)
		{
			Log.Debug("controller: level '{0}' was loaded, state {1}", SceneManager.GetActiveScene().name, _nowLoadingState);
			AttachAnchors();
			ChangeState(_nowLoadingState);
			_model.OnStateEnabled.Invoke();
			if (_nowLoadingState == ScenarioState.Loading) {
				OnStateDone(1); // forward
				yield break;
			}

			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			var isFadeInRequired = true;
			StateController controller;
			if (_sceneControllers.TryGetValue(_model.State, out controller))
			{
				isFadeInRequired = controller.IsVisualUpdateRequired;
			}

			// Aim targets stop their activation before the fade-in starts.
			var ats = Scene.FindAll<AimTarget>(); // kinda hack to hide target activation state before fadein
			for (int i = 0; i < ats.Length; i++)
			{
				ats[i].StopActivation();
			}
			if(isFadeInRequired && _view.IsFaded()) {
				yield return StartCoroutine(_view.PlayFadeIn(_staticData.Config.FadeLength));
				_view.RemoveFades();
			}
			_viewModel.PictureReady.Invoke();
			yield break;

		}

		/// <summary>
		/// The direction only matters for DestinySelectionMenu and MetaStrategy. For any other
		/// value in those two states, _nowLoadingState keeps the previous value, so the same state
		/// is loaded again. Example: MetaStrategy with direction 1 goes to TutorialCutScene when
		/// Logic says it is cut-scene time, otherwise to Racing.
		/// </summary>
		IEnumerator DoneState (int direction)
		{
			_viewModel.InterruptionAction.Invoke();
			// Skips the fade-out when the view is already faded, so its start and end events fire
			// only when a fade actually plays.
			if (! _view.IsFaded()) {
				_viewModel.SceneFadeStarted.Invoke();
				yield return StartCoroutine(_view.PlayFadeOut(_staticData.Config.FadeLength));
				_viewModel.SceneFadeded.Invoke();
			}
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			Log.Debug("controller: state {0} done", _model.State);
			// Detaches the anchors attached on scene entry before the scene is replaced.
			DettachAnchors();
			_view.AppearHiddenObjects();
			Log.Debug("controller: selecting level & state");
			ScenarioState ns = _model.State;
			if (ns == ScenarioState.Loading) {
				VRSwitcher.Recenter();
				_nowLoadingState = ScenarioState.MainMenu;
			} else if (ns == ScenarioState.MainMenu) {
				if (Logic.IsTutorial ()) {
					_nowLoadingState = ScenarioState.MetaStrategy;
				} else {
					_nowLoadingState = ScenarioState.DestinySelectionMenu;
				}
			} else if (ns == ScenarioState.DestinySelectionMenu) {
				if (direction == 1) {
					_nowLoadingState = ScenarioState.MetaStrategy;
				} else if (direction == -1) {
					_nowLoadingState = ScenarioState.MainMenu;
				}
			} else if (ns == ScenarioState.MetaStrategy) {
				if (direction == 1) {
					if (Logic.IsTutorialCutSceneTime ()) {
						_nowLoadingState = ScenarioState.TutorialCutScene;
						// Marks the cut scene as visited when it is chosen, before its scene
						// loads.
						_model.TutorialCutSceneVisited = true;
					} else {
						_nowLoadingState = ScenarioState.Racing;
					}
				} else if (direction == -1) {
					_nowLoadingState = ScenarioState.DestinySelectionMenu;
				}
			} else if (ns == ScenarioState.TutorialCutScene) {
				_nowLoadingState = ScenarioState.Racing;
			} else if (ns == ScenarioState.Racing) {
				_nowLoadingState = ScenarioState.MetaStrategy;
			}
			// Every state this method can choose has an entry in _statesToScenes.
			string levelName = _statesToScenes[_nowLoadingState];
			Log.Debug("controller: loading level={0} state={1}", levelName, _nowLoadingState);
			SceneManager.LoadScene(levelName);
		}

		public void OnStateDone(int direction)
		{
			StartCoroutine(DoneState(direction));
		}

		/// <summary>
		/// Holds the anchors returned by the last AttachAnchors call, so DettachAnchors can release
		/// the same set.
		/// </summary>
		private List<Unity.Components.Scene.SceneAnchor> _attached = new List<Unity.Components.Scene.SceneAnchor>();

		void AttachAnchors () {
			_attached = SceneAnchor.AttachAnchors();
		}

		void DettachAnchors () {
			SceneAnchor.DettachAnchors(_attached);
			_attached.Clear();
		}

		public void ExitApp () {
			StartCoroutine(ExitAppInner());
		}

		/// <summary>
		/// Destroys a "SteamManager" object if one exists, then fades out if needed before
		/// quitting.
		/// </summary>
		IEnumerator ExitAppInner () {
			var go = GameObject.Find("SteamManager");
			if (go != null) {
				Destroy(go);
			}
			if (!_view.IsFaded()) {
				_viewModel.SceneFadeStarted.Invoke();
				yield return StartCoroutine(_view.PlayFadeOut(_staticData.Config.FadeLength));
			}
			Application.Quit();
		}

		public void RestartApp (bool gameEnded) {
			StartCoroutine(RestartAppInner());
		}

		/// <summary>
		/// Fades out if the view is not already faded, then relaunches.
		/// </summary>
		IEnumerator RestartAppInner () {
			if (! _view.IsFaded()) {
				_viewModel.SceneFadeStarted.Invoke();
				yield return StartCoroutine(_view.PlayFadeOut(_staticData.Config.FadeLength));
			}
			Relauncher.Relaunch();
		}

		/// <summary>
		/// Writes the persistent model only if a model exists.
		/// </summary>
		public static void UpdateSaves () {
			if (_model != null) {
				ClientDataController.Save(_model.PersistentModel);
			}
		}

	}
}
