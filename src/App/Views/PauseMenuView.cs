/*
 * Pause menu with resume, restart and exit buttons chosen by aiming; every button raises
 * CloseMenu, after asking the controller to exit or restart where needed, and showing or hiding
 * the menu reports true or false through PauseMenuSwitched.
 */
using Unity.Components.Events;
using Unity.Components.UI;

namespace App.Views
{
	public class PauseMenuView : BasicView
	{
		[SceneBind ("ResumeButton", true)]
		private TargetedUI _resumeButton;
		[SceneBind ("RestartButton", true)]
		private TargetedUI _restartButton;
		[SceneBind ("ExitButton", true)]
		private TargetedUI _exitButton;

		public WeakEvent CloseMenu = new WeakEvent ();

		protected override void OnInit ()
		{
			base.OnInit ();
			SceneBindContainer.BindObjects (this, transform);

			_restartButton.OnActivated.AddListener (OnRestartButton);
			_resumeButton.OnActivated.AddListener (OnResumeButton);
			_exitButton.OnActivated.AddListener (OnExitButton);
			_restartButton.Init ();
			_exitButton.Init ();

			// Restart and exit get an activation duration of 3; resume keeps its default and is
			// not given an Init call here.
			_restartButton.AimTarget.ActivationDuration = 3;
			_exitButton.AimTarget.ActivationDuration = 3;
		}

		protected override void OnACDisabled ()
		{
			ActiveComponent._viewModel.PauseMenuSwitched.Invoke (false);
			base.OnACDisabled ();
		}

		protected override void OnACEnabled ()
		{
			ActiveComponent._viewModel.PauseMenuSwitched.Invoke (true);
			base.OnACEnabled ();
		}

		private void OnExitButton (TargetedUI sender)
		{
			// The controller request comes before CloseMenu, so listeners to CloseMenu run after
			// exit or restart was asked for.
			ActiveComponent._controller.ExitApp ();
			CloseMenu.Invoke ();
		}

		private void OnResumeButton (TargetedUI sender)
		{
			CloseMenu.Invoke ();
		}

		private void OnRestartButton (TargetedUI sender)
		{
			ActiveComponent._controller.RestartApp (false);
			CloseMenu.Invoke ();
		}
	}
}
