/*
 * Plays the game through the Play driver and checks what the stubbed sound engine, the analytics
 * and the SceneFlash lighting component record. Each test starts with SecondLaunch so that Start
 * leads to destiny selection. Most tests then use ToFirstStage and PlayStage to reach a race and
 * finish it. Posted counts posted cues, and Until waits on that count to know how far the game has
 * got. The assertions compare whole ordered sequences, so an extra, missing or reordered cue,
 * event or preset fails the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Controllers;
using App.Data;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

/// <summary>
/// Issue 9: the Wwise cues, the analytics events and the lighting presets follow a play-through.
/// </summary>
public class FeedbackTests
{
	// A second launch (the first one only boots and quits), so Start leads to destiny selection.
	static void SecondLaunch()
	{
		var data = Play.NewDataFolder();
		Play.Boot(dataFolder: data);
		// Quitting ends the first launch in this data folder. ToMainMenu then boots again on the
		// same folder, which the analytics test sees as LaunchNumber 2.
		Play.Do("quit");
		Play.ToMainMenu(data);
	}

	// Main menu → destiny selection → the first stage of "family", drawn.
	static void ToFirstStage()
	{
		Play.Do("look menu03");
		Play.Until(() => Play.Model.State == ScenarioState.DestinySelectionMenu);
		Play.Do("look destinty01");
		// The count must be exactly 1, so the wait ends at the first drawn stage and not a later
		// one.
		Play.Until(() => Posted("MetaEventDrawed") == 1);
	}

	// Starts the stage's race (looking away first, as the gaze may rest on the button), collects the easy emotion
	// (level 1) or both (level 2) through Logic.AddTransmitter, as a gaze hit does, and waits for the result on the
	// meta screen. Returns the presets queued right after collecting.
	static string[] PlayStage(int level)
	{
		// The result cues posted before the race are counted first, so the final wait looks for a
		// new result and not an earlier one.
		int results = Posted("EventResult");
		Play.Press("menu03");
		Play.Until(() => Play.Model.State == ScenarioState.Racing);
		var r = Play.Model.Racing;
		var neuron = Camera.main.gameObject;
		// At level 0 the loop never runs and the race ends on its own. At level 1 it stops once
		// the easy emotion is collected, and at level 2 once the hard one is. Each pass feeds the
		// transmitter still needed: serotonin while any is left, then dopamine, then
		// noradrenaline.
		for (int n = 0; level > 0 && !(level == 1 ? r.IsEasyCollected : r.IsHardCollected); n++)
		{
			// Caps the loop at 100 transmitters, so a collected flag that never turns true fails
			// the test instead of hanging it.
			Assert.True(n < 100);
			Logic.AddTransmitter(neuron, r.SerotoninLeft > 0 ? Transmitter.Serotonin
				: r.DopamineLeft > 0 ? Transmitter.Dopamine : Transmitter.Noradrenaline);
		}
		// The queue is read before waiting, while the presets queued by collecting are still in
		// Flash.records; PresetShown later waits for that queue to empty.
		var queued = Flash.records.Select(q => Flash.Cset.Presets[q.To].Name).ToArray();
		Play.Until(() => Posted("EventResult") > results);
		return queued;
	}

	/// <summary>
	/// The cue may appear anywhere in the call. So "EventResult" also counts BadEventResult,
	/// GoodEventResult and VacantEventResult, and "Final" counts FinalGood.
	/// </summary>
	static int Posted(string cue)
	{
		return AkSoundEngine.Calls.Count(c => c.StartsWith("PostEvent") && c.Contains(cue));
	}

	/// <summary>
	/// The lookup runs again on each access, so it finds the SceneFlash of whichever scene is
	/// loaded now.
	/// </summary>
	static SceneFlash Flash { get { return UnityEngine.Object.FindObjectOfType<SceneFlash>(); } }

	static string PresetShown()
	{
		// The preset at CurrentState is the one the lighting settles on once no transitions are
		// left queued.
		Play.Until(() => Flash.records.Count == 0);
		return Flash.Cset.Presets[Flash.CurrentState].Name;
	}

	static string Event(KeyValuePair<string, Dictionary<string, object>> e)
	{
		// Formats an event as its name followed by key=value pairs joined with ", ", for example
		// "Vacant value=1". A null payload gives the name alone, such as "HandPresented".
		return e.Key + (e.Value == null ? "" : " " + string.Join(", ", e.Value.Select(p => p.Key + "=" + p.Value)));
	}

	[Fact]
	public void SoundCuesFollowAPlayThroughIntoARaceEachOnce()
	{
		SecondLaunch();
		ToFirstStage();
		PlayStage(0);

		// Dwell and dialog cues come with timing; in the race, those of the gaze and the track are tested apart, here
		// the flight and the previews (they open once the race is under way).
		var all = AkSoundEngine.Calls;
		// end sits one call before the SetState that leaves the race. That keeps the SetRTPCValue
		// which state() puts first in that block.
		int start = all.IndexOf("PostEvent NewStateRacing"), end = all.IndexOf("SetState Default MetaStrategy", start) - 1;
		var calls = all.Where((c, i) => !c.Contains("UIActivationStarted") && !c.Contains("DialogChanged")
			&& (i <= start || i >= end || c.Contains("FlewCutScene") || c.Contains("MetaEventPreview")));
		// Every state change produces the same three calls in this order: reset RedNeuronsCount,
		// set the state, post NewState plus the state name.
		Func<string, string[]> state = s => new[] { "SetRTPCValue RedNeuronsCount 0", "SetState Default " + s, "PostEvent NewState" + s };
		var expected = new[] { "LoadBank Default", "PostEvent Start", "SetRTPCValue RedNeuronsCount 0", "SetState Default Loading" }
			.Concat(state("MainMenu")).Concat(state("DestinySelectionMenu")).Concat(state("MetaStrategy"))
			.Concat(new[] { "PostEvent DestinyStarRedrawed", "SetRTPCValue CurrentStageNumber 1", "SetRTPCValue GameProgress 0.33333334",
				"PostEvent MetaEventDrawed" })
			.Concat(state("Racing"))
			.Concat(new[] { "PostEvent FlewCutSceneStarted", "PostEvent FlewCutSceneFXStarted", "PostEvent FlewCutSceneFXEnded",
				"PostEvent MetaEventPreviewShowed", "PostEvent MetaEventPreviewShowed",
				"PostEvent MetaEventPreviewHidden", "PostEvent MetaEventPreviewHidden" })
			.Concat(state("MetaStrategy")).Concat(new[] { "PostEvent DestinyStarRedrawed", "PostEvent VacantEventResult" });
		Assert.Equal(expected, calls);
		Assert.Equal(new[] { 1, 1 }, new[] { Posted("ReadyGamePassed"), Posted("RacingCriticalPointPassed") });
		// ReadyGamePassed must fall after the race is entered and before the first preview shows.
		Assert.InRange(all.IndexOf("PostEvent ReadyGamePassed"), all.IndexOf("PostEvent NewStateRacing"), all.IndexOf("PostEvent MetaEventPreviewShowed"));
	}

	[Fact]
	public void AnalyticsEventsFollowAPlayThroughWithTheirPayloads()
	{
		SecondLaunch();
		// Connect, disconnect, connect: the expected list still holds a single HandPresented.
		Play.Do("hand connect", "wait 0.5", "hand disconnect", "wait 0.5", "hand connect", "wait 0.5");
		Play.Do("look menu03");
		Play.Until(() => Play.Model.State == ScenarioState.DestinySelectionMenu);
		// menu04 is the BuyPack slot. With the store not paying, the purchase ends with value 0.
		Play.Do("look menu04", "wait 2");
		ToFirstStage();
		// Nothing is collected, so the stage ends as Vacant and sends "Vacant value=1".
		PlayStage(0);
		Play.Press("menu03");
		Play.Until(() => Posted("MetaEventDrawed") == 2);
		// Leaving for destiny selection interrupts the session after two drawn stages, which
		// SessionInterrupted reports.
		Play.Do("look menu01");
		Play.Until(() => Play.Model.State == ScenarioState.DestinySelectionMenu);
		Play.Do("quit");

		Assert.Equal(SystemInfo.deviceUniqueIdentifier, Analytics.UserId);
		var expected = new[] { "LaunchNumber value=2", string.Format("device deviceModel={0}, graphicsDeviceName={1}, "
			+ "graphicsDeviceVendor={2}, graphicsMemorySize={3}", SystemInfo.deviceModel, SystemInfo.graphicsDeviceName,
			SystemInfo.graphicsDeviceVendor, SystemInfo.graphicsMemorySize), "Version:1.0", "HandPresented",
			"PurchaseButtonClicked", "PurchaseStarted", "PurchaseEnded value=0", "DestinySelected value=family",
			"Vacant value=1", "SessionInterrupted stagesCount=2, startDestiny=family, lastDestiny=lost, currentFinal=Bad",
			"QuitTime value=" + Time.realtimeSinceStartup };
		Assert.Equal(expected, Analytics.Sent.Select(Event));
	}

	[Fact]
	public void LightingMovesToThePresetOfEachState()
	{
		SecondLaunch();
		var cset = Flash.Cset;
		Assert.NotEmpty(cset.AdditionalCameras);
		// Checks that the named preset took effect on the ambient and fog colours, on the scene
		// light when there is one, and on every additional camera's background.
		Action<string> shown = name =>
		{
			Assert.Equal(name, PresetShown());
			var p = cset.Presets[cset.NameToIndex(name)];
			var light = UnityEngine.Object.FindObjectOfType<Light>();
			Assert.True(Near(p.AmbientColor, RenderSettings.ambientLight) && Near(p.FogColor, RenderSettings.fogColor));
			// A scene light may be absent outside the race; inside the race one is asserted to
			// exist.
			Assert.True(light == null || Near(p.LightColor, light.color));
			Assert.All(cset.AdditionalCameras, c => Assert.True(Near(p.BgColor, c.backgroundColor)));
		};
		shown("menu_default");
		Play.Do("look menu03");
		Play.Until(() => Play.Model.State == ScenarioState.DestinySelectionMenu);
		shown("destiny_default");
		Play.Do("look destinty01");
		Play.Until(() => Play.Model.State == ScenarioState.MetaStrategy);
		shown("event");
		Play.Press("menu03");
		Play.Until(() => Play.Model.State == ScenarioState.Racing);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<Light>());
		// The race may use any of several art presets, so the shown name is read first and then
		// checked against its own colours.
		var art = PresetShown();
		Assert.Contains(art, new[] { "Default", "art1", "art2", "art3", "art4", "art5" });
		shown(art);
	}

	static bool Near(Color a, Color b)
	{
		// Sums the absolute RGB differences and ignores alpha. For example, 0.02 off in each
		// channel gives 0.06, which is not near.
		return Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b) < 0.05f;
	}

	[Theory]
	[InlineData(1, "EasyEmotionCollected BadEventResult", "EasyEmotion value=1", "usual_win common_emotion")]
	[InlineData(2, "EasyEmotionCollected HardEmotionCollected GoodEventResult", null, "usual_win awesome_win epic_emotion")]
	public void CollectedEmotionsDriveTheirCuesEventsAndPresets(int level, string cues, string analytics, string presets)
	{
		SecondLaunch();
		ToFirstStage();
		var queued = PlayStage(level);
		// The win presets queued while collecting are taken without duplicates in their order,
		// followed by the preset finally shown. At level 2 that gives "usual_win awesome_win
		// epic_emotion".
		Assert.Equal(presets, string.Join(" ", queued.Where(n => n.EndsWith("_win")).Distinct().Append(PresetShown())));
		var cueNames = new[] { "EmotionCollected", "EventResult" };
		// Substring(10) removes the ten-character "PostEvent " prefix. EndsWith keeps only emotion
		// and result cues.
		Assert.Equal(cues, string.Join(" ", AkSoundEngine.Calls.Where(c => cueNames.Any(c.EndsWith)).Select(c => c.Substring(10))));
		// At level 2 neither EasyEmotion nor Vacant is sent, so SingleOrDefault gives null, as the
		// second data row expects.
		Assert.Equal(analytics, Analytics.Sent.Select(Event).SingleOrDefault(e => e.StartsWith("EasyEmotion") || e.StartsWith("Vacant")));
	}

	[Theory]
	[InlineData(2, "Good", "FinalGood", "epic_win")]
	[InlineData(1, "Bad", "FinalBad", "common_win")]
	[InlineData(0, "Vacant", "FinalVacant", "game_over")]
	public void TheFinalDrivesItsEventCueAndPreset(int level, string type, string cue, string preset)
	{
		SecondLaunch();
		ToFirstStage();
		// Every stage is played at the same level until a Final cue appears. Each wait ends on the
		// next drawn stage or on the final, whichever comes first.
		while (Posted("Final") == 0)
		{
			int stages = Posted("MetaEventDrawed");
			PlayStage(level);
			Play.Press("menu03");
			Play.Until(() => Posted("MetaEventDrawed") > stages || Posted("Final") > 0);
		}
		Assert.Equal("Final destiny=" + Play.Model.FinalDestiny.Data.Id + ", type=" + type, Event(Analytics.Sent.Single(e => e.Key == "Final")));
		Assert.Equal("PostEvent " + cue, AkSoundEngine.Calls.Single(c => c.Contains("Final")));
		Assert.Equal(preset, PresetShown());
	}

	[Fact]
	public void TransmittersFlashTheirPresetAndDroppersCountAndWarn()
	{
		SecondLaunch();
		ToFirstStage();
		Play.Press("menu03");
		Play.Until(() => Play.Model.State == ScenarioState.Racing);
		// from is the race's current preset. The expected flashes return to it after each
		// transmitter.
		var from = Flash.Cset.Presets[Flash.To()].Name;
		// The records already queued are skipped, so only those queued by the three transmitters
		// below are compared.
		int queued = Flash.records.Count;
		// Clearing the recorded sound calls leaves only the neuron cues of these three
		// transmitters.
		AkSoundEngine.Calls.Clear();
		foreach (var t in new[] { Transmitter.Serotonin, Transmitter.Dropper, Transmitter.Dropper })
			Logic.AddTransmitter(Camera.main.gameObject, t);
		var names = Flash.records.Skip(queued).Select(q => Flash.Cset.Presets[q.To].Name);
		// The second dropper also queues attention after returning to the race preset.
		Assert.Equal(new[] { "Serotonin", from, "Dropper", from, "Dropper", from, "attention" }, names);
		// Serotonin posts OnNeuronActivated. Each Dropper posts RedNeuronActivated and raises
		// RedNeuronsCount by one.
		Assert.Equal(new[] { "PostEvent OnNeuronActivated", "PostEvent RedNeuronActivated", "SetRTPCValue RedNeuronsCount 1",
			"PostEvent RedNeuronActivated", "SetRTPCValue RedNeuronsCount 2" }, AkSoundEngine.Calls.Where(c => c.Contains("Neuron")));
	}
}
