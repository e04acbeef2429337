using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using App.Data;
using App.Models;
using Host;
using UnityEngine;
using UnityEngine.Analytics;
using UnityStub;
using Xunit;

// The engine stand-in is one world per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game as the host does: a fresh data folder, the start scene, then typed commands.
/// </summary>
public static class Play
{
	public static readonly List<string> Logs = new List<string>();

	static Play()
	{
		Application.logMessageReceived += (message, stack, type) => Logs.Add(type + " " + message);
	}

	public static string NewDataFolder()
	{
		var dir = Path.Combine(Path.GetTempPath(), "r4-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>
	/// Starts the scene in the given data folder (a new one when null), with the log, Wwise and analytics records
	/// emptied, and runs a second of frames.
	/// </summary>
	public static void Boot(string scene = "loading", string dataFolder = null)
	{
		Engine.DataPath = dataFolder ?? NewDataFolder();
		// The device outlives an engine start: a test that connected the hand controller leaves it connected.
		GvrController.State = GvrConnectionState.Disconnected;
		GvrController.IsTouching = false;
		UnityEngine.Random.InitState(1);
		Logs.Clear();
		AkSoundEngine.Calls.Clear();
		Analytics.Sent.Clear();
		// No texts loaded, as in a new process.
		typeof(Localization.TextResources).GetField("_data", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		HostMain.Start(scene);
		Do("wait 1");
	}

	public static void ToMainMenu(string dataFolder = null)
	{
		Boot(dataFolder: dataFolder);
		Until(() => Model.State == ScenarioState.MainMenu);
	}

	/// <summary>
	/// A later launch (Start leads to destiny selection, not the tutorial) brought to the destiny cubes.
	/// </summary>
	public static void ToDestinySelection()
	{
		ToMainMenu();
		Model.PersistentModel.LaunchNumber = 2;
		Do("look menu03");
		Until(() => Model.State == ScenarioState.DestinySelectionMenu);
	}

	/// <summary>
	/// Presses a bottom-menu slot of the meta screen, looking away first so a slot that stays under the gaze is
	/// entered again; each look takes a second.
	/// </summary>
	public static void Press(string slot)
	{
		Do("look MetaCounter", "look " + slot);
	}

	public static string Do(params string[] lines)
	{
		var output = "";
		foreach (var line in lines)
			output += HostMain.Execute(line);
		return output;
	}

	static T Static<T>(string name)
	{
		return (T)typeof(ActiveComponent).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
	}

	public static T Field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

	public static string Text(string path)
	{
		return GameObject.Find(path).GetComponent<UnityEngine.UI.Text>().text;
	}

	public static Model Model { get { return Static<Model>("_model"); } }
	public static ViewModel ViewModel { get { return Static<ViewModel>("_viewModel"); } }
	public static StaticData Data { get { return Static<StaticData>("_staticData"); } }
	public static App.Views.View View { get { return Static<App.Views.View>("_view"); } }

	/// <summary>
	/// Runs frames until the condition holds, failing after the given game seconds.
	/// </summary>
	public static void Until(Func<bool> condition, float seconds = 60)
	{
		for (float t = 0; !condition(); t += 0.25f)
		{
			Assert.True(t < seconds, "timed out");
			Do("wait 0.25");
		}
	}
}
