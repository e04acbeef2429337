using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.Data;
using R4;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 6: the race of the stage "racing" is built and flown, neurons are collected by gaze, and it ends with a result.
/// Medium games from "family": stage 1 flies into the event picture first, stage 2 starts on the track.
/// </summary>
public class RacingTests
{
	static RacingController Rc { get { return UnityEngine.Object.FindObjectOfType<RacingController>(); } }
	static TrackGenerator Pipe { get { return UnityEngine.Object.FindObjectOfType<TrackGenerator>(); } }
	static Transform Player { get { return GameObject.Find("Player").transform; } }
	static App.Models.RacingModel Racing { get { return Play.Model.Racing; } }

	static bool Posted(string ev)
	{
		return AkSoundEngine.Calls.Contains("PostEvent " + ev);
	}

	static bool InState(ScenarioState s)
	{
		return Play.Model.State == s;
	}

	// A Medium game from "family" until its race is prepared: stage 1 (with the fly-in), or stage 2 after a race 1
	// given up, once the HUD is in, through the HUD's confirm event.
	static void Race(bool flyIn = true, Action setup = null)
	{
		Play.ToDestinySelection();
		Play.Do("look destinty01");
		if (!flyIn)
		{
			Play.Until(() => InState(ScenarioState.MetaStrategy) && Play.Do("show").Contains("(Start)"));
			Play.Press("menu03");
			Play.Until(() => Posted("ReadyGamePassed"));
			Play.Do("wait 0.5");
			UnityEngine.Object.FindObjectOfType<RacingView>().OnEmotionConfirmed.Invoke(Emotion.None);
			Play.Until(() => InState(ScenarioState.MetaStrategy) && Play.Do("show").Contains("(Continue)"));
			Play.Press("menu03");
		}
		Play.Until(() => InState(ScenarioState.MetaStrategy) && Play.Do("show").Contains("(Start)"));
		if (setup != null)
			setup();
		AkSoundEngine.Calls.Clear();
		Play.Press("menu03");
		Play.Until(() => InState(ScenarioState.Racing));
	}

	// The nearest target neuron that fits, those of the segments ahead first, then of the current one.
	static RacingNode Find(Func<RacingNode, bool> fits)
	{
		int passed = Play.Field<int>(Rc, "_segmentsPassed");
		return UnityEngine.Object.FindObjectsOfType<RacingNode>().Where(n => n.GetComponent<AimTarget>().enabled && fits(n))
			.OrderBy(n => passed - int.Parse(n.transform.root.name.Split('-')[1]) >= 0)
			.ThenBy(n => (n.transform.position - Player.position).sqrMagnitude).FirstOrDefault();
	}

	// Looks at the neuron (the detail level shown), picked by its number in the host's target list (neurons share names),
	// a second at a time until it is taken (another may pass in front).
	static Transform Look(RacingNode node)
	{
		for (int i = 0; i < 3; i++)
		{
			var list = UnityEngine.Object.FindObjectsOfType<AimTarget>().Where(t => t.enabled).OrderBy(t => t.name).ToList();
			int n = list.FindIndex(t => t.transform.parent == node.transform.parent);
			if (n < 0)
				break;
			Play.Do("targets", "look #" + (n + 1));
		}
		return node.transform.parent;
	}

	static Transform Look(Func<RacingNode, bool> fits)
	{
		return Look(Find(fits));
	}

	static int Left(Transmitter t)
	{
		return t == Transmitter.Serotonin ? Racing.SerotoninLeft : t == Transmitter.Dopamine ? Racing.DopamineLeft
			: t == Transmitter.Noradrenaline ? Racing.NoradrenalineLeft : 0;
	}

	// Collects neurons that fit (by default the simple ones the emotion panels still ask for) until done, or the race is over.
	static void Collect(Func<bool> done, Func<RacingNode, bool> fits = null)
	{
		Play.Do("look Directional Light");
		while (!done() && InState(ScenarioState.Racing))
		{
			var n = Find(fits ?? (r => r.Type == RacingNode.SpecialType.Simple && Left(r.Transmitter) > 0));
			if (n != null)
				Look(n);
			else
				Play.Do("wait 0.5");
		}
	}

	[Fact]
	public void Job1_TheTrackIsBuiltFromTheStageConfigs_AndFlownAtTheirSpeed()
	{
		Race(flyIn: false);
		Assert.Equal("Medium2_start", Rc.RacingConfigA.Id);
		Assert.Equal("Medium2_end", Rc.RacingConfigB.Id);
		var kinds = Rc.SegmentList.Select(g => g.name.Split('-')[2]).ToList();
		Assert.Equal(new[] { "WarmUp", "Normal" }, kinds.Take(2));
		Assert.Equal("Finish", kinds.Last());
		Assert.Single(kinds, "Cutscene");
		Assert.InRange((Player.position - new Vector3(0, 2, 50)).magnitude, 0, 0.5f);
		Assert.False(Play.Field<bool>(Rc, "_racingStarted"));

		Play.Until(() => Play.Field<bool>(Rc, "_racingStarted"));
		var from = Player.position;
		Play.Do("wait 1");
		Assert.Equal(Rc.RacingConfigA.Speed * Pipe.SegmentLength, (Player.position - from).magnitude, 0);

		// On the way, each pair of detail levels shows its high one near the player and its low one far off.
		var lods = UnityEngine.Object.FindObjectOfType<LODMaster>();
		for (int s = 0; s < 15; s++)
		{
			Play.Do("wait 1");
			foreach (var lod in lods.LODObjects.Where(o => o && o.activeInHierarchy).SelectMany(o => o.transform.Cast<Transform>()))
			{
				var hi = lod.GetChild(0).gameObject;
				var shown = (hi.activeSelf ? hi : lod.GetChild(1).gameObject).GetComponent<MeshRenderer>();
				float off = (shown.bounds.center - Player.position).magnitude - lods.SwitchDistance;
				if (lod.gameObject.layer == lods.LODLayer && Math.Abs(off) > 5)
					Assert.Equal(off < 0, hi.activeSelf);
			}
		}
	}

	[Fact]
	public void Job2_TheReadyTriggerIsPassedOnTheTrack_AndTheHudSlidesIn()
	{
		Race(flyIn: false);
		var ready = GameObject.Find("ReadyGameCollider").transform.position;
		var hud = UnityEngine.Object.FindObjectOfType<RacingView>();
		Assert.Equal(0.01f, hud.transform.localScale.x, 3);
		Play.Until(() => Posted("ReadyGamePassed"));
		Assert.InRange(Player.position.z, ready.z - 1, ready.z + 1);
		Play.Do("wait 0.4");
		Assert.Null(GameObject.Find("ReadyGameCollider"));
		Assert.Equal(1, hud.transform.localScale.x);
		Assert.Equal(Play.Field<float>(hud, "_originalY"), hud.transform.localPosition.y);
	}

	[Fact]
	public void Job3_SimpleFunkyGrelkaChainAndDropperNeuronsAreCollectedByGaze()
	{
		Race();
		var taken = new Dictionary<Transform, Transmitter>();
		var events = new List<Transform>();
		Play.ViewModel.NeuronActivated.AddListener((t, go) => taken[go.transform.parent] = t);
		Play.ViewModel.GrelkaActivated.AddListener(go => events.Add(go.transform.parent));
		Play.ViewModel.ChainActivated.AddListener(go => events.Add(go.transform.parent));
		Play.Do("look Directional Light");
		Play.Until(() => Posted("ReadyGamePassed"));

		int left = Racing.SerotoninLeft;
		var simple = Look(n => n.Type == RacingNode.SpecialType.Simple && n.Transmitter == Transmitter.Serotonin);
		Assert.Equal(Transmitter.Serotonin, taken[simple]);
		Assert.Equal(left - 1, Racing.SerotoninLeft);
		Assert.Equal((left - 1).ToString(), Play.Text("RacingEmotionsLeft/S/Text"));

		var funky = Find(n => n.Type == RacingNode.SpecialType.Funky);
		var shown = Color.clear;
		foreach (var t in funky.transform.parent.GetComponentsInChildren<AimTarget>(true))
			t.ActivationStarted.AddListener(a => shown = a.GetComponent<MeshRenderer>().material.GetColor("_PulseColor"));
		var group = Look(funky);
		Assert.Equal((Play.View.GetTransmitterColor(taken[group]) * 3.375f).ToString(), shown.ToString());

		var grelka = Find(n => n.Type == RacingNode.SpecialType.Grelka);
		group = Look(grelka);
		Assert.Contains(group, events);
		Assert.Equal(grelka.Transmitter, taken[group]);

		var chain = Find(n => n.Type == RacingNode.SpecialType.Chain);
		var linked = chain.ProximityObjects[0].transform;
		Assert.DoesNotContain(linked.GetComponentsInChildren<AimTarget>(), t => t.enabled);
		group = Look(chain);
		Assert.Contains(group, events);
		Assert.False(taken.ContainsKey(group));
		Play.Until(() => linked.GetComponentsInChildren<AimTarget>().Any(t => t.enabled), 2);
		Look(linked.GetComponentInChildren<RacingNode>());
		Assert.Equal(chain.Transmitter, taken[linked]);

		Look(n => n.Transmitter == Transmitter.Dropper);
		Assert.InRange(Racing.Droppers, 1, 2);
		Assert.Equal(Racing.Droppers + "/3", Play.Text("Dropper/Text"));
		Assert.Equal(Mathf.RoundToInt(Racing.Progress * 100) + "%", Play.Text("RacingProgress/Text"));
	}

	[Fact]
	public void Job4_TheEasyEmotionIsCollectedFirst_ThenTheHardOne()
	{
		Race();
		var collected = new List<string>();
		Play.Model.EmotionCollected.AddListener(e => collected.Add(e + " " + Racing.SerotoninLeft + Racing.DopamineLeft + Racing.NoradrenalineLeft));
		var hard = Play.Data.EmotionsByType[Racing.HardEmotion];
		var cfg = Racing.Config;
		Func<int, int> aim = n => n == 0 ? cfg.HardLow : cfg.HardHigh;

		Collect(() => Racing.IsEasyCollected);
		Assert.Equal(new[] { Racing.EasyEmotion + " " + aim(hard.Serotonin) + aim(hard.Dopamine) + aim(hard.Noradrenaline) }, collected);
		Assert.True(Posted("EasyEmotionCollected"));
		Assert.Equal("Confirm\n" + Racing.EasyEmotion, Play.Text("RacingEmotionsLeft/EndRacingButton/Text"));
		Play.Do("wait 0.7");
		Assert.Equal(0, GameObject.Find("RacingEmotionsRight").transform.localPosition.y, 1);

		Collect(() => Racing.IsHardCollected);
		Assert.Equal(Racing.HardEmotion + " 000", collected.Last());
		Assert.True(Posted("HardEmotionCollected"));
		Assert.Equal("Confirm\n" + Racing.HardEmotion, Play.Text("RacingEmotionsRight/EndRacingButton/Text"));
	}

	// The preview icon deactivated while its picture grows (the brief after the ready trigger): once back, the gaze still
	// opens the picture.
	[Fact]
	public void Job7_ThePreviewIconDeactivatedWhileItGrows_OpensAgainByGaze()
	{
		Race(flyIn: false);
		Play.Until(() => Posted("ReadyGamePassed"));
		Play.Do("wait 0.6");
		var icon = GameObject.Find("RacingEmotionsLeft/EmotionWidget/Emotion");
		var pic = GameObject.Find("RacingEmotionsLeft/EmotionWidget/EventPreviewPicture").GetComponent<UnityEngine.UI.RawImage>();
		Assert.True(pic.enabled);
		icon.SetActive(false);
		icon.SetActive(true);
		Assert.False(pic.enabled);
		Play.Do("look RacingEmotionsLeft/EmotionWidget/Emotion", "wait 1");
		Assert.True(pic.enabled);
	}

	// Track end: no emotion (the segments entered match the list); Confirm: a 3 s gaze on the collected easy emotion's
	// button; droppers: the third one taken. The progress only grows meanwhile.
	[Theory]
	[InlineData("track end")]
	[InlineData("confirm")]
	[InlineData("droppers")]
	public void Job5_TheRaceEndsWithAResult_AtTheTrackEnd_ByConfirm_OrByDroppers(string end)
	{
		Race();
		int passed = -1, segments = Rc.SegmentList.Count;
		Rc.TrackFinishedEvent.AddListener(() => passed = Play.Field<int>(Rc, "_segmentsPassed"));
		var progress = new List<float>();
		Play.Model.RacingProgressUpdated.AddListener(() => progress.Add(Racing.Progress));
		if (end == "confirm")
		{
			Collect(() => Racing.IsEasyCollected);
			Play.Do("look RacingEmotionsLeft/EndRacingButton/Button", "wait 1.5");
			Assert.Equal(ScenarioState.Racing, Play.Model.State);
			Play.Do("wait 0.6");
		}
		if (end == "droppers")
			Collect(() => Racing.Droppers == Play.Data.Settings.DroppersToGameOver, n => n.Transmitter == Transmitter.Dropper);
		Play.Until(() => InState(ScenarioState.MetaStrategy));

		var expected = end == "confirm" ? Racing.EasyEmotion : Emotion.None;
		Assert.Equal(expected, Play.Model.Stage.RacingResult.WinEmotion);
		Assert.Equal(Racing.Emotions.IndexOf(expected), Play.Model.Stage.RacingResult.WinEmotionIndex);
		Assert.Equal(end == "track end" ? segments - 1 : -1, passed);
		Assert.Equal(progress.OrderBy(p => p), progress);
	}

	[Fact]
	public void Job6_TheFirstStageFliesIntoTheEventPicture()
	{
		Race();
		var marker = GameObject.Find("EventScreen/family1_start").transform.position;
		Assert.Equal(marker, Pipe.MovementData.First(p => p.Type == CurveType.Flight2).Pos);
		Assert.Null(GameObject.Find("FunkyTrack"));

		Play.Until(() => Posted("FlewCutSceneFXStarted"));
		Assert.True(Posted("FlewCutSceneStarted"));
		Assert.NotNull(GameObject.Find("flight_fx(Clone)"));
		Play.Until(() => GameObject.Find("FLIGHT_SPHERE_ENV") != null);
		Play.Until(() => GameObject.Find("FunkyTrack") != null);
		Assert.False(Rc.SegmentList[0].activeSelf);
		Assert.True(Rc.SegmentList[1].activeSelf);
		Assert.False(Posted("FlewCutSceneFXEnded"));
		Play.Until(() => Posted("FlewCutSceneFXEnded"));
		Assert.Contains(Play.Logs, l => l.EndsWith("exec PCortex"));
	}

	// The track of the scene's generator, with or without the fly-in and the in-track cut scene; generated again, the same
	// track is as long as before.
	[Theory]
	[InlineData(true, 3, true)]
	[InlineData(false, 4, true)]
	[InlineData(false, 5, false)]
	public void Track_IndicesLieInTheMesh_LengthsGrow_AndEveryPointCanBeReached(bool flyIn, int segments, bool cutscene)
	{
		Play.Boot("racing");
		var pipe = Pipe;
		if (!cutscene)
			pipe.CutsceneTracks.Clear();
		pipe.SegmentCount = segments;
		Func<Mesh> generate = () =>
		{
			UnityEngine.Random.InitState(segments);
			return pipe.GenerateSmooth(pipe.transform, flyIn ? Rc.PreSegmentCutsceneObj : null, flyIn, new Vector3(0, 0, 120))
				.GetComponent<MeshFilter>().sharedMesh;
		};
		generate();
		float length = pipe.GetTrackLength();
		var mesh = generate();
		Assert.Equal(length, pipe.GetTrackLength());
		Assert.Equal(length, pipe.MovementData.Last().Length);

		Assert.All(mesh.triangles, i => Assert.InRange(i, 0, mesh.vertexCount - 1));
		var points = pipe.MovementData;
		for (int i = 1; i < points.Count; i++)
		{
			Assert.True(points[i].Length >= points[i - 1].Length, "length at " + i);
			Assert.True((points[i].Pos - points[i - 1].Pos).magnitude > 0.1f, "point " + i);
		}
		var types = string.Concat(points.Select(p => p.Type.ToString()[0]));
		Assert.Equal(flyIn, types.StartsWith("F"));
		Assert.EndsWith("SS", types);
		var cut = cutscene ? "S" + new string('C', pipe.CutsceneTracks[0].transform.GetChild(0).GetComponent<MeshFilter>().sharedMesh.vertexCount - 1) + "S" : "C";
		Assert.Equal(cutscene, types.Contains(cut));
	}

	// Each transmitter count of a segment is blended from config A towards B by the segment's number.
	[Fact]
	public void Generate_BlendsTheCountsTowardsConfigB_SegmentBySegment()
	{
		Race(flyIn: false, setup: () =>
		{
			foreach (var id in new[] { "Medium2_start", "Medium2_end" })
			{
				var c = Play.Data.RacingConfigsById[id];
				c.NumS = id.EndsWith("end") ? 12 : 0;
				c.NumD = c.NumN = c.NumDroppers = c.NumChains = c.NumFunky = c.NumGrelkas = 0;
			}
		});
		var normal = Rc.SegmentList.Where(g => g.name.EndsWith("-Normal")).Skip(1).ToList();
		Assert.NotEmpty(normal);
		foreach (var g in normal)
		{
			int n = int.Parse(g.name.Split('-')[1]);
			Assert.Equal(Mathf.RoundToInt(Mathf.Lerp(0, 12, n / 4f)), g.GetComponentsInChildren<RacingNode>(true).Count(r => r.name.EndsWith("LOD")));
		}
	}

	// More chain roots than free neighbours: the roots left without one stay simple neurons (the search looped for ever).
	[Fact]
	public async Task Generate_AChainRootWithoutAFreeNeighbourStaysSimple()
	{
		var built = Task.Run(() => Race(flyIn: false, setup: () =>
		{
			foreach (var id in new[] { "Medium2_start", "Medium2_end" })
			{
				var c = Play.Data.RacingConfigsById[id];
				c.NumS = c.NumD = c.NumN = 4;
				c.NumChains = 20;
			}
		}));
		Assert.Same(built, await Task.WhenAny(built, Task.Delay(60000)));
		await built;
		var nodes = Rc.SegmentList[1].GetComponentsInChildren<RacingNode>(true).Where(r => !r.name.EndsWith("LOD")).ToList();
		Assert.Contains(nodes, r => r.Type == RacingNode.SpecialType.Chain);
		Assert.Contains(nodes, r => r.Type == RacingNode.SpecialType.Simple && r.Transmitter != Transmitter.Dropper && r.GetComponent<AimTarget>().enabled);
		Assert.All(nodes.Where(r => r.Type == RacingNode.SpecialType.Chain), r =>
			Assert.InRange((r.ProximityObjects[0].transform.GetChild(0).position - r.transform.position).magnitude, 0, Rc.ChainRadius));
	}

	// Fewer passive neurons than passive materials: a material's share of none is not batched (batching it threw).
	[Fact]
	public void Generate_FewerPassiveNeuronsThanPassiveMaterials_StillBuildsTheTrack()
	{
		Race(flyIn: false, setup: () => Play.Model.StateChanged.AddListener((o, n) =>
		{
			if (n == ScenarioState.Racing)
				Rc.NumPassiveNeurons = 1;
		}));
		Assert.Equal("Finish", Rc.SegmentList.Last().name.Split('-')[2]);
		Assert.NotNull(GameObject.Find("PassiveBatchParent"));
		Assert.Null(GameObject.Find("passive_aBatchParent"));
	}
}
