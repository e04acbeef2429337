/*
 * Runs the main menu state: it binds the menu and options views, swaps which one is enabled, and
 * leaves with FireStateDone(1) once a complexity is chosen. Start goes to the tutorial on the
 * first session ever and otherwise to Medium. The tutorial also sets the start destiny from
 * settings. From options, the player can reset persistent progress or restore purchases.
 */
using App.Controllers;
using App.Views;

public class MainMenuController : StateController
{
	[SceneBind("MainMenu", true)]
	private MainMenuView _menuView;

	[SceneBind("OptionsMenu", true)]
	private OptionsMenuView _optionsMenuView;
	
	protected override void OnInit ()
	{
		base.OnInit ();
		
		SceneBindContainer.BindObjects (this);

		_menuView.Init ();
		_optionsMenuView.Init ();
		
		_menuView.OnStartClicked.AddListener (OnStart);
		_menuView.OnTutorialClicked.AddListener (OnTutorial);
		_menuView.OnOptionsClicked.AddListener(ToOptions);
		_optionsMenuView.Back.AddListener (ToMenu);
		_optionsMenuView.Reset.AddListener (OnReset);
		_optionsMenuView.RestorePurchases.AddListener(OnRestorePurchases);
	}

	protected override void OnACEnabled ()
	{
		base.OnACEnabled ();

		ToMenu ();
	}

	protected override void OnACDisabled ()
	{
		base.OnACDisabled ();

		_menuView.Disable ();
		_optionsMenuView.Disable ();
	}

	private void OnRestorePurchases ()
	{
		InAppPurchaseProxy.Instance.Restore();
	}
	
	private void OnReset ()
	{
		Logic.ResetProgress ();
		ToMenu ();
	}

	private void ToMenu ()
	{
		_optionsMenuView.Disable ();
		_menuView.Enable ();
	}
	
	private void ToOptions ()
	{
		_menuView.Disable ();
		_optionsMenuView.Enable ();
	}

	private void OnTutorial ()
	{
		Logic.SelectComplexity (global::App.Data.Complexity.Tutorial);
		
		Logic.SetStartDestiny (_staticData.DestiniesById [_staticData.Settings.TutorialDestinyId]);

		FireStateDone (1);
	}

	private void OnStart ()
	{
		// After a progress reset LaunchNumber is 1 again, so this takes the tutorial path unless
		// the model was reset during this instance.
		if (Logic.IsFirstSessionEver ()) {
			OnTutorial();
		} else {
			Logic.SelectComplexity (global::App.Data.Complexity.Medium);
			FireStateDone(1);
		}
	}
}
