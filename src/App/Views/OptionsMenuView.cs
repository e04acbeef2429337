/*
 * Options screen that maps bottom-menu presses to the Back, RestorePurchases and Reset events;
 * while enabled it hides the movie screen and binds Back and ResetProgress to the shared menu.
 */
using App.Models;
using App.Views.Meta;
using Unity.Components.Events;
using Unity.Components.Scene;
using Unity.Components.UI;
using UnityEngine;

namespace App.Views
{
	public class OptionsMenuView : BasicView
	{
		public WeakEvent Back = new WeakEvent ();
		public WeakEvent RestorePurchases = new WeakEvent ();
		public WeakEvent Reset = new WeakEvent ();

		private BottomMenu _menu;

		protected override void OnInit ()
		{
			base.OnInit ();
			SceneBindContainer.BindObjects (this, transform);

			_menu = ActiveComponent._controller.BottomMenu;
			_menu.OnSelected.AddListener (OnButtonPressed);
		}

		private void OnButtonPressed (BottomMenuButton type)
		{
			// The menu is shared with other views, so presses count only while this view is
			// enabled.
			if (!IsEnabled)
				return;

			if (type == BottomMenuButton.Back) {
				Back.Invoke ();
			} else if (type == BottomMenuButton.RestorePurchases) {
				RestorePurchases.Invoke ();
			} else if (type == BottomMenuButton.ResetProgress) {
				Reset.Invoke ();
			}
		}

		protected override void OnACEnabled ()
		{
			base.OnACEnabled ();

			MovieScreenView.SwitchMovieScreen (false);

			_menu.Rebind3DUI (BottomMenuButton.Back,
				BottomMenuButton.None, BottomMenuButton.ResetProgress,
				BottomMenuButton.None,
				BottomMenuButton.None);
		}
	}
}
