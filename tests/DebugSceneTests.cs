/*
 * Boots debug and sample scenes one at a time with Play.Boot and checks each one's visible result:
 * gaze targeting, loading into the meta scene, subtitles, a debug race, the small neural-network
 * samples, pulses on a graph, overtip pinning, sound-bank calls, helper widgets and editor menu
 * tools. Results are read through GameObject.Find, Play.Text, material floats and lines captured
 * in Play.Logs. Tests that change a static engine setting restore it in a finally block, so the
 * tests after them see the default.
 */
using System.Linq;
using System.Reflection;
using App.Controllers;
using App.Data;
using Localization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStub;
using Xunit;

/// <summary>
/// Issue 10: the debug and sample scenes, each started on its own as pressing play in it, and the editor tools.
/// </summary>
public class DebugSceneTests
{
	static float Pulse(string node)
	{
		// Reads the node's own material copy, taken from the shared one. A float never set gives
		// 0, so the value is 0 before any pulse.
		return GameObject.Find(node).GetComponent<MeshRenderer>().material.GetFloat("_PulseProgress");
	}

	static void Near(Vector3 expected, Vector3 actual)
	{
		// The tolerance is 0.01 units, and the message shows both vectors on failure.
		Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);
	}

	[Fact]
	public void DebugStarterTurnsTheGazeOnInDebugBuildsAndRemovesItselfOtherwise()
	{
		// Clears the static init flag and cached view model by reflection, so debugstarter has to
		// set up the general state itself.
		typeof(ActiveComponent).GetProperty("IsGeneralInited", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		typeof(ActiveComponent).GetField("_viewModel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Play.Boot("debugstarter");
		// In a debug build the player sits under PlayerAnchor. Looking at the cube then makes its
		// AimTarget the current one.
		Assert.Equal("PlayerAnchor", GameObject.Find("Player").transform.parent.name);
		Play.Do("look cube", "wait 0.5");
		Assert.True(Play.ViewModel.IsTargetRaycasted);
		Assert.Same(GameObject.Find("cube").GetComponent<AimTarget>(), AimTarget.Current);

		Engine.DebugBuild = false;
		try
		{
			Play.Boot("debugstarter");
			// With DebugBuild off, the starter object is gone and the player is left without a
			// parent.
			Assert.Null(GameObject.Find("DebugStarter"));
			Assert.Null(GameObject.Find("Player").transform.parent);
		}
		finally
		{
			// Restored even when an assertion fails, so later tests still boot as debug builds.
			Engine.DebugBuild = true;
		}
	}

	[Fact]
	public void DebugLoaderStartsTheGameOnlyWhenNoProgramExists()
	{
		Play.Boot("debugloader");
		Play.Until(() => SceneManager.GetActiveScene().name == "meta");
		Assert.Equal(ScenarioState.MainMenu, Play.Model.State);

		// A second DebugLoader added once a Program exists leaves exactly one Program, and the
		// active scene stays meta.
		new GameObject("DebugLoader").AddComponent<DebugLoader>();
		Play.Do("wait 0.5");
		Assert.Single(Object.FindObjectsOfType<Program>());
		Assert.Equal("meta", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void AssistantDebugRaisesEventsOrPlaysActionsIntoTheSubtitles()
	{
		Play.Boot("assistantdebug");
		Play.Do("press Theory", "press CriticalPoint", "wait 0.2");
		// 0.2 s after both presses the subtitle holds the CriticalPoint line, not the Theory one.
		Assert.Equal("Hurry, the track is almost over.", Play.Text("SubtitlesText"));

		Play.Do("wait 3", "press Test Dialogs", "press Theory", "wait 0.2");
		// After Test Dialogs, the same Theory button yields a different subtitle line.
		Assert.Equal("Let us look closer at how a feeling is made.", Play.Text("SubtitlesText"));
	}

	[Fact]
	public void RacingTestRunsADebugRaceWhenNoStageWasPlayed()
	{
		Play.Boot("racingtest");
		Play.Do("wait 2");
		// Two seconds after boot, the screen is neither faded nor fading.
		Assert.False(Play.View.IsFaded() || Play.View.IsFadeInProgress);
		Play.Do("key Pause");
		Assert.True(PauseMenuController.IsPaused);
		Play.Do("key Pause");
		Assert.False(PauseMenuController.IsPaused);
		// Waits, with a bound of 120, for the log line the race writes when the track is finished.
		// The state is still Racing at that point, and the stage uses destiny debug1 with Joy and
		// Fear.
		Play.Until(() => Play.Logs.Any(l => l.StartsWith("Log Received OnTrackFinished Event, winner = ")), 120);
		Assert.Equal(ScenarioState.Racing, Play.Model.State);
		Assert.Equal("debug1", Play.Model.Stage.StartDestiny.Data.Id);
		Assert.Equal(new[] { Emotion.Joy, Emotion.Fear }, Play.Model.Stage.Event.Data.Emotions);
	}

	[Fact]
	public void NeuralNetworkRealTrainsOnItsSamplesAndTests()
	{
		Play.Boot("nnreal");
		Assert.NotNull(GameObject.Find("n_0_2"));
		Assert.NotNull(GameObject.Find("n_2_0"));
		Play.Do("press Start");
		Assert.EndsWith("4/4", Play.Logs.Last(l => l.StartsWith("Log epoch ")));
		// Start logs six result lines, and Test adds six more, twelve in all.
		Assert.Equal(6, Play.Logs.Count(l => l.StartsWith("Warning result Input=")));
		Play.Do("press Test");
		Assert.Equal(12, Play.Logs.Count(l => l.StartsWith("Warning result Input=")));

		// XOR is learned only through a rightly trained hidden layer.
		var nn = Object.FindObjectOfType<NNReal.NeuralNetworkReal>();
		// The last sample's first expected result is set to 0, the error target is tightened to
		// 0.1 and the epoch limit raised to 2000. The final epoch line must again end in 4/4.
		nn.TrainSamples.Last().Results[0] = 0;
		nn.EnoughError = 0.1f;
		nn.Epochs = 2000;
		Play.Do("press Start");
		Assert.EndsWith("4/4", Play.Logs.Last(l => l.StartsWith("Log epoch ")));
	}

	[Fact]
	public void NeuralNetworkRealTextLearnsTheNextLetter()
	{
		Play.Boot("nnrealtext");
		Play.Do("press Start");
		// The last epoch line contains "/2 er=", and the logs hold both "tes" and "test".
		Assert.Contains("/2 er=", Play.Logs.Last(l => l.StartsWith("Log epoch ")));
		Assert.Contains("Log tes", Play.Logs);
		Assert.Contains("Log test", Play.Logs);
	}

	[Fact]
	public void NNetworkSpreadsSignalsAndClicksCutLinks()
	{
		Play.Boot("nnetwork");
		Play.Do("wait 4");
		// Each check waits 4 s (5 after Reset) so the signals finish spreading before Result is
		// read.
		Assert.Equal("result S=4 D=3 N=0", Play.Text("Result"));

		Play.Do("click s", "click a", "wait 4");
		Assert.Equal("result S=0 D=6 N=0", Play.Text("Result"));

		Play.Do("click d", "key Escape", "click d", "click b", "wait 4");
		Assert.Equal("result S=0 D=3 N=2", Play.Text("Result"));

		Play.Do("press Reset", "wait 5");
		// Reset must bring back the counts seen right after boot.
		Assert.Equal("result S=4 D=3 N=0", Play.Text("Result"));
	}

	[Fact]
	public void ConnectionsGraphSendsPulsesAlongTheGraphFromItsResource()
	{
		Play.Boot("graphtest");
		// The graph resource holds six nodes. The pulse reaches n6 first and n1 later: n1 is still
		// 0 once n6 has passed 0.35.
		Assert.Contains("Log nodes on graph found 6", Play.Logs);
		Assert.Equal(0, Pulse("n6"));
		Play.Until(() => Pulse("n6") > 0.35f, 5);
		Assert.Equal(0, Pulse("n1"));
		Play.Until(() => Pulse("n1") > 0.35f, 5);
	}

	[Fact]
	public void SphereCanvasTestPinsTheOvertipWhereTheHeadLooks()
	{
		Play.Boot("spherecanvas");
		var overtip = GameObject.Find("OgranelleOvertip").transform;
		Play.Do("look up", "key Space");
		// After looking at a marker and pressing Space, the overtip sits 2 units from the origin
		// toward that marker. A marker at (0, 5, 0), for example, puts it at (0, 2, 0).
		Near(2 * GameObject.Find("up").transform.position.normalized, overtip.position);
		Play.Do("look left", "key Space");
		Near(2 * GameObject.Find("left").transform.position.normalized, overtip.position);
	}

	[Fact]
	public void WwiseTestLoadsItsBankAndPostsItsEvent()
	{
		Play.Boot("wwisetest");
		Play.Do("press Wwise Test");
		// Calls are recorded in order: the bank load, then the event post.
		Assert.Equal(new[] { "LoadBank Test", "PostEvent Play_Test" }, AkSoundEngine.Calls);
	}

	[Fact]
	public void HelperWidgetsTypeCountLocaliseAndFlyCreepWaves()
	{
		Play.Boot("helpers");
		var widget = Object.FindObjectOfType<InfoWidgetView>();
		// The counters fill until they read 50% of SecondValue. Meanwhile the Label text is empty
		// and the widget image is enabled.
		Play.Until(() => Play.Text("Counters") == "50% of " + widget.SecondValue, 5);
		Assert.Equal("", Play.Text("Label"));
		Assert.True(widget.Image.enabled);

		Assert.Equal("Start", Play.Text("StartLabel"));
		var data = Program.LoadStaticData();
		App.Data.Text text;
		data.TryGetText("btn_Start", out text);
		text.en = "Go";
		TextResources.Init(data);
		// Changing the English text for btn_Start and running TextResources.Init again relabels
		// the live StartLabel, so the label follows the reloaded text table.
		Assert.Equal("Go", Play.Text("StartLabel"));

		Play.Do("wait 4.5");
		var creeps = GameObject.Find("__Creeps__").GetComponentsInChildren<CreepController>();
		// By 4.5 s, ten creeps exist under __Creeps__. The first one moves within a second and is
		// destroyed within ten.
		Assert.Equal(10, creeps.Length);
		var from = creeps[0].transform.position;
		Play.Do("wait 1");
		Assert.NotEqual(from, creeps[0].transform.position);
		Play.Until(() => creeps[0] == null, 10);
	}

	[Fact]
	public void InfoWidgetCountsOnThroughAFrameHitch()
	{
		Play.Boot("helpers");
		var widget = Object.FindObjectOfType<InfoWidgetView>();
		// The widget's own count, 86 billion in 3 s, and a frame of 0.1 s while counting.
		widget.SecondValue = 86000L * 1000000;
		widget.CountersFillingTime = 3;
		var frame = Engine.FrameTime;
		Engine.FrameTime = 0.1f;
		try { Play.Do("wait 0.1"); } finally { Engine.FrameTime = frame; }
		// 86 billion over 3 s is about 28.7 billion per second, so the single 0.1 s frame adds
		// 86e9 × 0.1 / 3 ≈ 2.867 billion, inside this range.
		Assert.InRange(Play.Field<long>(widget, "_sv"), 2860000000L, 2880000000L);
	}

	[Fact]
	public void RotationHelpersFollowTheHead()
	{
		Play.Boot("helpers");
		var keyhole = GameObject.Find("Keyhole").transform;
		Play.Do("look right", "wait 0.5");
		// The angle between forward and (-2, 0, 5) is atan(2/5), about 21.8°. The keyhole's yaw
		// must match 180 + camera yaw − 21.8 when both are rounded to one decimal place.
		float limit = Vector3.Angle(Vector3.forward, new Vector3(-2, 0, 5));
		Assert.Equal(180 + Camera.main.transform.eulerAngles.y - limit, keyhole.eulerAngles.y, 1);
		Play.Do("look Keyhole", "wait 1");
		// Looking straight at the keyhole, it turns back to within 1° of no rotation within a
		// second.
		Assert.True(Quaternion.Angle(Quaternion.identity, keyhole.rotation) < 1);

		// LookAt faces (0.6, 0, 0.8), which is a unit vector.
		Near(new Vector3(0.6f, 0, 0.8f), GameObject.Find("LookAt").transform.forward);
	}

	[Fact]
	public void EditorToolsCopyLodSettingsAndSizeColliders()
	{
		Play.Boot("editortools");
		Play.Do("menu LODs Make");
		foreach (var child in new[] { "lod_a", "lod_b" })
		{
			var group = GameObject.Find(child).GetComponent<LODGroup>();
			// LODs Make gives both children the same group settings: animated cross-fading,
			// SpeedTree fade, reference point (0, 1, 0) and size 12.
			Assert.True(group.animateCrossFading);
			Assert.Equal(LODFadeMode.SpeedTree, group.fadeMode);
			Assert.Equal(new Vector3(0, 1, 0), group.localReferencePoint);
			Assert.Equal(12, group.size);
		}
		new GameObject("bare").AddComponent<R4.LODMaker>().Make();
		// Make on an object whose parent has no LODGroup logs this error.
		Assert.Contains("Error No LODGroup on parent !", Play.Logs);

		Play.Do("menu Colliders Make");
		// Colliders Make sizes sphere colliders by object: radius 6 for race_4_active_01, and a
		// trigger of radius 3 for a_2_b.
		Assert.Equal(6, GameObject.Find("race_4_active_01").GetComponent<SphereCollider>().radius);
		Assert.True(GameObject.Find("a_2_b").GetComponent<SphereCollider>().isTrigger);
		Assert.Equal(3, GameObject.Find("a_2_b").GetComponent<SphereCollider>().radius);
		// Cell_01 gets no sphere collider at all.
		Assert.Null(GameObject.Find("cell_01").GetComponent<SphereCollider>());
	}
}
