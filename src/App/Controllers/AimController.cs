/*
 * Shows or hides the aim and its watcher according to input and VR mode. OnInit binds scene
 * objects, initialises the watcher and the view, and starts switched off. It then listens for the
 * view model's AimViewSwitched and VRModeChanged events and applies the current VR mode at once.
 * Switch(true) shows the aim and enables the component. Switch(false) hides the aim, interrupts
 * the current gaze activation and disables the component. OnAimViewSwitched separately turns the
 * watcher's raycasting on or off.
 */
using App.Views;
using UnityEngine;
namespace App.Controllers
{
	public class AimController : ActiveComponent
	{
		[SceneBind(true)]
		AimView _view;

		[SceneBind]
		AimWatcher _aim;

		bool _beforePauseMenu;
		bool _subscribed;
		protected override void OnInit()
		{
			// Binding must come first, because _aim and _view are filled by it and used next.
			SceneBindContainer.BindObjects(this);
			_aim.Init();
			_view.Init();

			_viewModel.IsAimPresented = InputController.IsGamepad() || VRSwitcher.IsVR();
			Switch(false);
			OnAimViewSwitched(false);

			if (_viewModel.IsAimPresented)
			{
				Subscribe();
			}

			_viewModel.AimViewSwitched.AddListener(OnAimViewSwitched);
			_viewModel.VRModeChanged.AddListener(OnVRModeChanged);
			OnVRModeChanged();
		}

		void OnVRModeChanged()
		{
			_viewModel.IsAimPresented = InputController.IsGamepad() || VRSwitcher.IsVRModeEnabled();
			_viewModel.IsAimPresented = true;
			
			if (_viewModel.IsAimPresented)
			{
				Subscribe();
				Switch(true);
				OnAimViewSwitched(true);
			}
			else
			{
				UnSubscribe();
				Switch(false);
				OnAimViewSwitched(false);
			}
		}

		void UnSubscribe()
		{
			// The guards make repeated calls do nothing; only the flag changes.
			if (!_subscribed)
			{
				return;
			}
		

			_subscribed = false;
		}

		void Subscribe()
		{
			if (_subscribed)
			{
				return;
			}
		

			_subscribed = true;
		}

		void OnShootingModeSwitched(bool enabled)
		{
			if (enabled)
			{
				Enable(true);
			}
			else
			{
				Disable();
			}
		}

		void OnPauseMenuSwitched(bool enabled)
		{
			if (enabled)
			{
				// Opening the pause menu records the prior state and turns the aim off and on
				// again, which reshows it. Closing the menu restores the recorded state.
				_beforePauseMenu = IsEnabled;
				Switch(false);
				Switch(enabled);
			}
			else
			{
				Switch(_beforePauseMenu);
			}
		}

		void OnEndScreenWindowSwitched(bool enabled)
		{
			if (enabled)
			{
				Switch(enabled);
			}
		}

		void OnStartMenuWindowSwitched(bool enabled)
		{
			if (enabled)
			{
				Switch(enabled);
			}
		}

		void OnFlightToNewNodeStarted()
		{
			Switch(false);
		}

		void OnSceneFadeStarted()
		{
			Switch(false);
		}

		void OnCarouselSwitched(bool enabled, bool isInteractible)
		{
			if (isInteractible)
			{
				Switch(enabled);
			}
		}

		void OnNewRootDrawed()
		{
			Switch(true);
		}

		void OnAimViewSwitched(bool enabled)
		{
			if (_aim != null)
			{
				// Disabling the watcher component stops its Update, so no raycasts are made.
				_aim.enabled = enabled;
			}
		}

		public override void Disable()
		{
			if (_view != null)
			{
				_view.HideAim();
			}

			// Stops the activation of AimTarget.Current, so a hidden aim cannot complete a pending
			// gaze.
			AimTarget.TryToInterrupt();
			base.Disable();
		}

		public void Enable(bool immediate)
		{
			if (_view != null)
			{
				_view.ShowAim();
			}
			base.Enable();
		}

		public void Switch(bool enabled)
		{
			Log.Debug("aim controller switch {0}", enabled);
			if (enabled)
			{
				Enable(false);
			}
			else
			{
				Disable();
			}
		}

	}
}
