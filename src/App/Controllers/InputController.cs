using UnityEngine;
using System.IO;
using App.Models;
using Unity.Tools;
using UnityEngine.VR;

using Unity.Components;


namespace App.Controllers
{
	public class InputController : ActiveComponent
	{
		public InputController(){}
		
		protected override void OnInit()
		{
			base.OnInit();
			
			SceneBindContainer.BindObjects(this);
			
			//inform connected devices
			string[] cs = Input.GetJoystickNames();
			foreach (string s in cs)
			{
				Log.Debug("gamepad: {0}", s);
			}
		}
		
		//   [DOCS:skip]
		//   <summary>
		//   метод вызова паузы
		//   </summary>
		private void HandlePauseCall()
		{
			ActiveComponent._viewModel.PauseMenuInput.Invoke();
		}
		
		private bool IsInterruptibleActivityLive(){
			return ActiveComponent._viewModel.IsSkippableCutScenePlaying||ActiveComponent._viewModel.AssistantIsWorking;
		}
		
		private bool HandleActivityInterruption(){
			bool result = IsInterruptibleActivityLive();
			if(result){
				ActiveComponent._viewModel.InterruptionInput.Invoke();
				}
			return result;
		}
		
		private void Update()
		{
			if(IsEnabled)
			{

				if(Input.GetMouseButtonDown(0))
				{
					ActiveComponent._viewModel.ClickInput.Invoke(Input.mousePosition);
				}

				//handle pause menu command
				if(Input.GetKeyDown(KeyCode.JoystickButton7) || //start button
				   Input.GetKeyDown(KeyCode.JoystickButton9) ){ //back button 9
					HandlePauseCall();
				}
				
				//handle other skip commands
				if(Input.GetKeyDown(KeyCode.JoystickButton1) ||
				   Input.GetKeyDown(KeyCode.JoystickButton17) ){
					HandleActivityInterruption();
				}

				// The same tap was already sent as ClickInput above.
				bool tilted = Input.GetMouseButtonDown(0);

				//handle pause menu command for vr
				if(Time.timeScale > 0 && //таймскейл больше нуля - то есть игра выполняется
				   VRSwitcher.IsVRModeEnabled() && //ВР режим
				   (GvrViewer.Instance.Tilted || //действие от тача на телефоне
				    GvrViewer.Instance.Triggered || //действие от нажатия на кнопку на гарнитуре
				    tilted) &&//легаси - ляпанье по экрану
				   !HandleActivityInterruption())//если не пришедший интерраптет
				{
					HandlePauseCall();
				}
				
				//"Pause" key
				if(Input.GetKeyDown(KeyCode.Pause))
				{
					HandlePauseCall();
				}
				
				//android "Back" key
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					// Back sends the app to the background through the Android activity instead of
					// quitting.
					AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
					AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
					activity.Call<bool>("moveTaskToBack", true);
				}

				//take screenshot
				if(Debug.isDebugBuild && Input.GetKeyDown(KeyCode.F10))
				{
					// Saves to <dataPath>/../screenshots/shot as png.
					ScreenShotsTool.ShotRealSize(string.Format("{0}{1}..{1}screenshots{1}shot", Application.dataPath, Path.DirectorySeparatorChar), "png");
				}
				
				//reset vr pos
				if(Input.GetKeyDown(KeyCode.Space))
				{
					VRSwitcher.Recenter();
				}
				
				if(Input.GetKeyDown(KeyCode.M))
				{
					VRSettings.showDeviceView = !VRSettings.showDeviceView;
				}
			}
		}

		public static float GetTouchInput()
		{
			if(Input.touchCount > 0)
			{
				float x = Input.touches[0].position.x;
				x /= Screen.width;
				
				// Maps the first touch to -1..1: left edge -1, centre 0, right edge 1; 0 with no
				// touch.
				return 2*(x - 0.5f);
			}

			return 0;
		}

		public static bool IsGamepad()
		{
			string[] gamepads = Input.GetJoystickNames();
			
			// Only counts entries; the names are not checked.
			return gamepads != null && gamepads.Length > 0;
		}
	}
}
