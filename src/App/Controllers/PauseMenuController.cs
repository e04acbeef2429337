/*
 * Toggles a pause state kept entirely in Time.timeScale (0 paused, 1 running), pauses or resumes
 * UI sound, shows or hides the scene-bound pause menu and raises GamePauseSwitched with the new
 * state. OnInit binds scene objects before it touches _menuView. Pause input toggles the state
 * unless a fade is in progress, and closing the menu always resumes.
 */
using Unity.Components.Scene;
using UnityEngine;
using Unity.Components.SoundsManager;
using App.Views;

namespace App.Controllers
{
	public class PauseMenuController : ActiveComponent
	{
		[SceneBind("PauseMenu", true)]
		PauseMenuView _menuView;
		
		public static bool IsPaused
		{
			get
			{
				return Time.timeScale == 0;
			}
		}
		
		protected override void OnInit()
		{
			base.OnInit();
			
			SceneBindContainer.BindObjects(this);
			
			_menuView.Init();
			_menuView.Disable();
			_menuView.CloseMenu.AddListener(OnCloseMenu);
			
			_viewModel.PauseMenuInput.AddListener(OnPauseMenuInput);
		}
		
		public void Pause(bool enabled)
		{
			Time.timeScale = enabled ? 0 : 1;
			if (enabled)
			{
				Sound.PauseUI();
			}
			else
			{
				Sound.UnPauseUI();
			}

			if (enabled)
			{
				_menuView.Enable();
			}
			else
			{
				_menuView.Disable();
			}

			_viewModel.GamePauseSwitched.Invoke(enabled);
		}
		
		void OnCloseMenu()
		{
			Pause(false);
		}
		
		void OnPauseMenuInput()
		{
			if (!_view.IsFadeInProgress)
			{
				Pause(!IsPaused);
			}
		}
	}
}
