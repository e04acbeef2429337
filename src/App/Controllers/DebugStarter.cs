/*
 * In debug builds, lets a scene start on its own: it creates a ViewModel when general init has not
 * run, attaches scene anchors, and creates and enables an aim controller on its own object. In
 * other builds, it destroys its game object.
 */
using Unity.Components.Scene;
using UnityEngine;

namespace App.Controllers
{
	public class DebugStarter : ActiveComponent
	{
		private void Awake()
		{

			if (UnityEngine.Debug.isDebugBuild)
			{
				Log.Debug("debug starter is active on {0}", gameObject.name);
				if(!IsGeneralInited) {
					_viewModel = new Models.ViewModel();
				}

				Unity.Components.Scene.SceneAnchor.AttachAnchors();
				var aim = Scene.GetOrCreate<AimController>(gameObject);
				aim.Init();
				aim.Enable();
			}
			else
			{
				Destroy(gameObject);
			}
		}
	}
}
