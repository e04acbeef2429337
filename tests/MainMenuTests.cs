/*
 * Plays the main menu by gaze, starting from a new data folder or one holding a prepared save. It
 * checks which bottom-menu slots are bound, where each choice leads, how the pack purchase behaves
 * and what is saved. Saved writes the given JSON into the PlayerPrefs file under Key. Slots parses
 * the driver's show output. Select looks at a target until a state is entered, then waits a
 * second. After the game acts, saves are read back through ClientDataController.Load.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using App.Controllers;
using App.Data;
using App.Views;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// Issue 4: main menu, options, destiny selection, pack purchase and saved progress, played by gaze.
/// </summary>
public class MainMenuTests
{
	/// <summary>
	/// The PlayerPrefs key that Saved writes the save text under.
	/// </summary>
	const string Key = "NIVALVR_R4_KEY";

	// A data folder whose PlayerPrefs file holds this text under the game's key.
	static string Saved(string save)
	{
		var folder = Play.NewDataFolder();
		File.WriteAllText(Path.Combine(folder, "playerprefs.json"), JsonConvert.SerializeObject(new Dictionary<string, string> { { Key, save } }));
		return folder;
	}

	// The bound bottom-menu slots as "menu01 Back, menu04 BuyPack".
	static string Slots()
	{
		// Each match takes the slot name and the bound action in brackets from a line such as
		// "menu menu04: ... (BuyPack)".
		return string.Join(", ", Regex.Matches(Play.Do("show"), @"menu (menu0\d): .* \((\w+)\)").Select(m => m.Groups[1] + " " + m.Groups[2]));
	}

	// Looks at the target until that state is entered and its picture is in (targets are stopped meanwhile).
	static void Select(string target, ScenarioState state)
	{
		Play.Do("look " + target);
		Play.Until(() => Play.Model.State == state);
		Play.Do("wait 1");
	}

	static bool Targetable(string cube)
	{
		// A cube can be gazed at only while its AimTarget is enabled.
		return GameObject.Find(cube).GetComponent<AimTarget>().enabled;
	}

	[Fact]
	public void StartLeadsIntoTheTutorialFirstThenIntoDestinySelectionAndReplayTutorialAlways()
	{
		var folder = Play.NewDataFolder();
		Play.ToMainMenu(folder);
		// On a first launch menu05 shows ReplayTutorial a second time instead of Options.
		Assert.Equal("menu01 ReplayTutorial, menu03 Start, menu05 ReplayTutorial", Slots());
		Select("menu03", ScenarioState.MetaStrategy);
		Assert.True(Play.Model.IsTutorial);
		Assert.Equal(Play.Data.Settings.TutorialDestinyId, Play.Model.StartDestiny.Id);

		// Booting again on the same folder makes Start lead to destiny selection.
		Play.ToMainMenu(folder);
		Assert.Equal("menu01 ReplayTutorial, menu03 Start, menu05 Options", Slots());
		Select("menu03", ScenarioState.DestinySelectionMenu);
		Assert.True(Play.Model.IsMedium);
		Select("menu01", ScenarioState.MainMenu);
		// Looking at menu02 moves the gaze off menu01, so the next look starts a new dwell.
		Play.Do("look menu02");
		Select("menu01", ScenarioState.MetaStrategy);
		Assert.True(Play.Model.IsTutorial);
	}

	[Fact]
	public void OptionsGoBackAndResetProgressAfterThreeSecondsKeepingPacks()
	{
		Play.ToMainMenu(Saved("{\"LaunchNumber\":4,\"PlayedAssistantEvents\":[\"CriticalPoint\"],\"Destinies\":{\"family\":9},\"Packs\":[\"destinies0\"]}"));
		Play.Do("look menu05");
		Assert.Equal("menu01 Back, menu03 ResetProgress", Slots());
		Play.Do("look menu01");
		Assert.Equal("menu01 ReplayTutorial, menu03 Start, menu05 Options", Slots());

		// After 1.5 s the save is untouched: LaunchNumber is 5, the saved 4 plus this launch. One
		// more second and the reset has written LaunchNumber 1, kept the packs and cleared
		// everything else.
		Play.Do("look menu05", "look menu03", "wait 1.5");
		Assert.Equal(5, ClientDataController.Load().LaunchNumber);
		Play.Do("wait 1");
		var save = ClientDataController.Load();
		Assert.Equal(1, save.LaunchNumber);
		Assert.Empty(save.Destinies);
		Assert.Empty(save.PlayedAssistantEvents);
		Assert.Equal(new[] { "destinies0" }, save.Packs);
		// After the reset the menu looks like a first launch again.
		Assert.Equal("menu01 ReplayTutorial, menu03 Start, menu05 ReplayTutorial", Slots());

		Play.Do("look menu02");
		Select("menu03", ScenarioState.MetaStrategy);
		Assert.True(Play.Model.IsTutorial);
	}

	[Fact]
	public void OptionsAreSetUpWithABottomMenuObjectAbsentFromTheScene()
	{
		Play.ToMainMenu(Saved("{\"LaunchNumber\":4}"));
		// With menu04 removed, options must still bind the remaining slots.
		Object.Destroy(GameObject.Find("menu04"));
		Play.Do("look menu05");
		Assert.Equal("menu01 Back, menu03 ResetProgress", Slots());
		// The four buttons found are redrawn: their labels show.
		Assert.Contains("text Text: Back", Play.Do("show"));
	}

	[Fact]
	public void DestinySelectionShowsLockedCubesAndStartsAnUnlockedOneAfterTheAssistant()
	{
		// A save with LaunchNumber 1 makes this boot the second, so Start opens destiny selection.
		Play.ToMainMenu(Saved("{\"LaunchNumber\":1}"));
		Select("menu03", ScenarioState.DestinySelectionMenu);
		Select("menu01", ScenarioState.MainMenu);
		Select("menu03", ScenarioState.DestinySelectionMenu);
		Assert.Equal("menu01 Back, menu04 BuyPack", Slots());

		var cubes = Enumerable.Range(1, 4).Select(i => GameObject.Find("destinty0" + i).GetComponent<DestinyButtonView>()).ToArray();
		Assert.Equal(new[] { "Family", "Career", "Artist", "Traveller" }, cubes.Select(c => Play.Field<OvertipView>(c, "_textOvertip").GetComponentInChildren<UnityEngine.UI.Text>().text));
		// The image overtip shows only on the two locked cubes, and these are the cubes that
		// cannot be targeted.
		Assert.Equal(new[] { false, false, true, true }, cubes.Select(c => Play.Field<OvertipView>(c, "_imageOvertip").gameObject.activeSelf));
		Assert.Equal(new[] { true, true, false, false }, cubes.Select(c => Targetable(c.name)));
		Assert.Null(GameObject.Find("destinty05").GetComponent<DestinyButtonView>());

		// Even a long look at a locked cube selects nothing.
		Play.Do("look destinty03", "wait 2");
		Assert.Null(Play.Model.StartDestiny);
		int from = Play.Logs.Count;
		Play.Do("look destinty02");
		Play.Until(() => Play.Model.State == ScenarioState.MetaStrategy);
		Assert.Equal("career", Play.Model.StartDestiny.Id);
		// The assistant's dialogs must end before the selection state is done.
		Assert.InRange(Play.Logs.IndexOf("Log dialogs sequence ended", from), from, Play.Logs.IndexOf("Log controller: state DestinySelectionMenu done", from));
		Assert.Equal("career", Analytics.Sent.Last(e => e.Key == "DestinySelected").Value["value"]);
	}

	[Fact]
	public void BuyPackFailsUnpaidAndUnlocksTheDestiniesWhenTheStorePays()
	{
		var folder = Saved("{\"LaunchNumber\":1}");
		Play.ToMainMenu(folder);
		Select("menu03", ScenarioState.DestinySelectionMenu);
		// Cleared so that only the three purchase events are compared.
		Analytics.Sent.Clear();
		Play.Do("look menu04", "wait 1");
		Assert.Equal(new[] { "PurchaseButtonClicked", "PurchaseStarted", "PurchaseEnded" }, Analytics.Sent.Select(e => e.Key));
		Assert.Equal(0, Analytics.Sent[2].Value["value"]);
		Assert.Empty(ClientDataController.Load().Packs);
		Assert.False(Targetable("destinty03"));
		Assert.Equal("menu01 Back, menu04 BuyPack", Slots());

		// The fake store pays only while WillPay is set. finally resets it so that later tests see
		// an unpaid store.
		FakeStore.WillPay = true;
		try
		{
			// menu02 moves the gaze off menu04 so the purchase dwell starts again.
			Play.Do("look menu02", "look menu04", "wait 1");
		}
		finally
		{
			FakeStore.WillPay = false;
		}
		Assert.Equal(1, Analytics.Sent.Last(e => e.Key == "PurchaseEnded").Value["value"]);
		Assert.Contains("PostEvent Purchased", AkSoundEngine.Calls);
		Assert.Equal(new[] { "destinies0" }, ClientDataController.Load().Packs);
		Assert.True(Targetable("destinty03") && Targetable("destinty04"));
		// Once the pack is owned, BuyPack is no longer bound.
		Assert.Equal("menu01 Back", Slots());

		// The purchase survives a reboot on the same folder.
		Play.ToMainMenu(folder);
		Select("menu03", ScenarioState.DestinySelectionMenu);
		Assert.True(Targetable("destinty04"));
		Assert.Equal("menu01 Back", Slots());
	}

	[Fact]
	public void ProgressSurvivesARestartAndAnUnreadableSaveStartsAfresh()
	{
		var folder = Play.NewDataFolder();
		Play.ToMainMenu(folder);
		Select("menu03", ScenarioState.MetaStrategy);
		// The second boot sees launch 2 and school marked as Visited.
		Play.ToMainMenu(folder);
		Assert.Equal(2, Play.Model.PersistentModel.LaunchNumber);
		Assert.Equal(DestinyStatus.Visited, Play.Model.PersistentModel.Destinies["school"]);

		// A cut-off JSON save is logged as unreadable and replaced by fresh progress, which is
		// written back with LaunchNumber 1.
		Play.ToMainMenu(Saved("{\"LaunchNumber\":"));
		Assert.Contains("Warning unable to read persistent data", Play.Logs);
		Assert.Equal(1, Play.Model.PersistentModel.LaunchNumber);
		Assert.Empty(Play.Model.PersistentModel.Destinies);
		Assert.Equal(1, ClientDataController.Load().LaunchNumber);
		Assert.Equal("menu01 ReplayTutorial, menu03 Start, menu05 ReplayTutorial", Slots());
	}
}
