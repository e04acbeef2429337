/*
 * Shows and hides the brain object for assistant actions. The brain starts hidden, and only
 * PCortex actions toggle it.
 */
using App.Data;
using Unity.Components.Scene;
using UnityEngine;

namespace App.Views
{
	public class AssistantView : ActiveComponent
	{
		[SceneBind("Brain")]
		private Transform _brain;

		protected override void OnInit()
		{
			// Binding must run first because it fills the brain reference.
			SceneBindContainer.BindObjects(this);
			_brain.gameObject.SetActive(false);
		}

		public void SetTutorialEnvironment()
		{
		}

		#region Commands
		public void TryToShowAction(AssistantAction action)
		{
			if (action.Event == AssistantEvent.PCortex)
				_brain.gameObject.SetActive(true);
		}

		public void TryToHideAction(AssistantAction action)
		{
			if (action.Event == AssistantEvent.PCortex)
				_brain.gameObject.SetActive(false);
		}
		#endregion
	}
}
