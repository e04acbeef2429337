/*
 * Runs a start-menu state that shows a destiny selection screen above a bottom menu and ends the
 * state with a result code. Init binds scene objects and subscribes to screen, menu and pack
 * events. Enabling shows and redraws the screen and rebinds the menu buttons, and disabling hides
 * the screen. Picking a destiny stores it and reports 1, while Back reports -1.
 */
using System.Collections;
using App;
using App.Controllers.StartMenu;
using App.Data;
using App.Models;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;


namespace App.Controllers.StartMenu
{
	public class DestinySelectionMenuController : StateController
	{
		[SceneBind("ImportantMessage", true)]
		private Text _message;

		[SceneBind("DestinySelectionScreen", true)]
		private DestinySelectionView _destinySelectionScreen;

		private BottomMenu _menu;


		protected override void OnInit()
		{
			SceneBindContainer.BindObjects(this);
			_menu = ActiveComponent._controller.BottomMenu;
			if(_destinySelectionScreen != null)
			{
				_destinySelectionScreen.Init();
				_destinySelectionScreen.OnSelected.AddListener(OnDestinySelected);
				// The screen starts hidden and is shown only when the state is enabled.
				_destinySelectionScreen.Disable();
			}

			_menu.OnSelected.AddListener(OnSelected);
			ActiveComponent._model.PackAdded.AddListener(OnPackChanged);
		}

		private void OnPackChanged()
		{
			if(IsEnabled)
			{
				_destinySelectionScreen.Redraw();
				BindButtons();
			}
		}

		private void OnSelected(BottomMenuButton result)
		{
			// The menu listener stays subscribed while the state is disabled, so clicks are
			// ignored then.
			if(!IsEnabled){return;}
			if(result == BottomMenuButton.BuyPack)
			{
				ActiveComponent._viewModel.PurchaseButtonClicked.Invoke();
				InAppPurchaseProxy.Instance.BuyPack();
			}
			else if(result == BottomMenuButton.Back)
			{
				FireStateDone(-1);
			}
		}


		protected override void OnACEnabled()
		{
			base.OnACEnabled();
			_destinySelectionScreen.Enable();
			_destinySelectionScreen.Rebind3DUI();
			_destinySelectionScreen.Redraw();

			BindButtons();
		}

		private void BindButtons()
		{
			// The fourth slot offers BuyPack only while the pack is not owned, and stays empty
			// once it is. The slot order is Back, two empty slots, then the pack button.
			BottomMenuButton packbutton = Logic.IsPackOwned() ? BottomMenuButton.None : BottomMenuButton.BuyPack;
			_menu.Rebind3DUI(new BottomMenuButton[]{BottomMenuButton.Back, BottomMenuButton.None, BottomMenuButton.None, packbutton});
		}

		protected override void OnACDisabled()
		{
			if(_destinySelectionScreen != null)
			{
				_destinySelectionScreen.Disable();
			}
		}

		public void OnDestinySelected(DestinyData destiny)
		{
			Logic.SetStartDestiny(destiny);
			StartCoroutine(Done());
		}

		private IEnumerator Done()
		{
			// The state finishes only after the assistant stops working, checked once per frame.
			while(ActiveComponent._viewModel.AssistantIsWorking)
			{
				yield return new WaitForEndOfFrame();
			}
			FireStateDone(1);
		}
	}
}
