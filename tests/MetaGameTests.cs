/*
 * Tests of the meta game, driven through Play's single static engine world, so each test boots or
 * reaches a menu first. Tutorial and Medium bring a game to its first event screen, Race ends a
 * race by invoking the HUD's confirm event, and Play.Press moves the gaze through the bottom menu.
 * Later theories skip the screens: after Play.Boot they build Stage objects with NewStage and call
 * the Logic methods directly. Because Boot seeds Random with 1, the event rolls are repeatable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Controllers;
using App.Data;
using App.Models;
using Localization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The meta game (issue 5): stages, events, race results and the final, played by gaze through the real Program.
/// Races are ended by the track's end or, where the race is not the subject, by RacingView.OnEmotionConfirmed.
/// </summary>
public class MetaGameTests
{
	/// <summary>
	/// Reads the model's current stage. EventDrawn checks Stages.Count before it reaches this.
	/// </summary>
	static Stage Stage { get { return Play.Model.Stage; } }

	static bool EventDrawn()
	{
		// The && short-circuits, so Stage is never read on an empty stage list. A missing
		// RacingResult separates the event screen from the result screen.
		return Play.Model.State == ScenarioState.MetaStrategy && Play.Model.Stages.Count > 0
			&& Stage.RacingResult == null && Play.Text("KeyMomentDesc") == Stage.Event.Data.InText;
	}

	static bool ResultDrawn()
	{
		// Any race result shown in MetaStrategy counts as the result screen.
		return Play.Model.State == ScenarioState.MetaStrategy && Stage.RacingResult != null;
	}

	static void Tutorial()
	{
		Play.ToMainMenu();
		// On the first launch, Start leads into the tutorial. ToDestinySelection sets LaunchNumber
		// to 2 to avoid that.
		Play.Do("look menu03");
		Play.Until(() => Play.Model.State == ScenarioState.MetaStrategy);
		// Moves the gaze off menu03, so the Start button that appears later in the same slot is
		// not entered at once.
		Play.Do("look MetaCounter");
	}

	static void Medium(Action beforePick = null)
	{
		Play.ToDestinySelection();
		// Runs before the destiny is picked, so a test can change the model that the event roll
		// will read.
		if (beforePick != null)
			beforePick();
		Play.Do("look destinty01");
		// Also stops on a log of type Exception. A failed roll therefore ends the wait instead of
		// timing out after 60 s.
		Play.Until(() => Play.Logs.Any(l => l.StartsWith("Exception")) || EventDrawn());
	}

	// Start, then once under way the race ends with that emotion as if confirmed in the race HUD.
	static void Race(Emotion emotion)
	{
		Play.Press("menu03");
		// Waits until Progress is above 0, so the race is under way before it is confirmed.
		Play.Until(() => Play.Model.State == ScenarioState.Racing && Play.Model.Racing.Progress > 0);
		// Ends the race with this emotion without collecting any neurons.
		UnityEngine.Object.FindObjectOfType<RacingView>().OnEmotionConfirmed.Invoke(emotion);
		Play.Until(ResultDrawn);
	}

	static Color Trophy()
	{
		// The trophy's tint is read from its CanvasRenderer.
		return GameObject.Find("TopBlock/Trophy").GetComponent<Image>().canvasRenderer.GetColor();
	}

	static ColorsViewConfig Colors { get { return Play.View.ColorsConfig; } }

	[Fact]
	public void NewStage_TheTutorialShowsTheIntroThenTheRolledEvent()
	{
		Tutorial();
		Assert.Equal(TextResources.GetString("intro"), Play.Text("KeyMomentDesc"));
		// During the intro the bottom menu shows no items.
		Assert.DoesNotContain("  menu ", Play.Do("show"));
		Play.Do("wait 5");
		Assert.Equal(TextResources.GetString("intro"), Play.Text("KeyMomentDesc"));

		// After 7.5 s in all, the intro has given way to the rolled event.
		Play.Do("wait 2.5");
		// With Random seeded 1, the tutorial rolls school1 and records it as used.
		Assert.Equal("school1", Stage.Event.Data.Id);
		Assert.Contains("school1", Play.Model.UsedEvents);
		var show = Play.Do("show");
		Assert.Contains("text MetaCounter: 1/2", show);
		Assert.Contains("menu menu03: Start (Start)", show);
		// The tutorial has no option to switch destiny.
		Assert.DoesNotContain("SelectOtherDest", show);
		Assert.Equal("Fear", Play.Text("RightBlock/EmotionText"));
		Assert.Equal("School days", Play.Text("RightBlock/DestinyText"));
		Assert.Equal("Joy", Play.Text("LeftBlock/EmotionText"));
		Assert.Contains("Unknown", Play.Text("LeftBlock/DestinyText"));
		Assert.Equal(Colors.TrophyGoodColor, Trophy());
	}

	[Fact]
	public void NewStage_AnEventAlreadyUsedIsNotRolledAgain()
	{
		// Marking family1 as used is enough to exhaust the events for this pick, so no event is
		// set.
		Medium(() => Play.Model.UsedEvents.Add("family1"));
		Assert.Contains(Play.Logs, l => l.Contains("all events are already rolled"));
		Assert.Null(Stage.Event);
	}

	[Theory]
	[InlineData(true, ScenarioState.TutorialCutScene)]
	[InlineData(false, ScenarioState.Racing)]
	public void Start_BeginsTheRaceOrTheTutorialCutSceneFirst(bool tutorial, ScenarioState next)
	{
		if (tutorial)
			Tutorial();
		else
			Medium();
		Play.Until(EventDrawn);
		Play.Press("menu03");
		Play.Until(() => Play.Model.State == next);
		// Only the tutorial path passes through the cut scene and marks it visited.
		Assert.Equal(tutorial, Play.Model.TutorialCutSceneVisited);
	}

	[Fact]
	public void BackFromRace_TheResultIsDrawn_AndATutorialVacantRacesAgain()
	{
		Tutorial();
		Play.Until(EventDrawn);
		// Marked visited, so Start goes straight to the race.
		Play.Model.TutorialCutSceneVisited = true;
		Play.Press("menu03");
		Play.Until(() => Play.Model.State == ScenarioState.Racing);
		// Nothing is confirmed, so the race runs to the track's end and its result is lost.
		Play.Until(ResultDrawn);

		Assert.Equal("lost", Stage.ResultDestiny.Data.Id);
		Assert.Equal("You sleep through it.", Play.Text("KeyMomentDesc"));
		Assert.Equal("Lost", Play.Text("CenterBlock/DestinyText"));
		Assert.Contains("menu menu03: Continue (Continue)", Play.Do("show"));

		// Continue on a vacant tutorial stage races the same stage again. It adds no stage and
		// clears the old result.
		Play.Press("menu03");
		Play.Until(() => Play.Model.State == ScenarioState.Racing);
		Assert.Single(Play.Model.Stages);
		Assert.Null(Stage.RacingResult);
		Assert.Null(Stage.ResultDestiny);
	}

	[Fact]
	public void Continue_LeadsToTheNextStageWithTheHistory()
	{
		Medium();
		// From family1, Fear leads to career, so the next stage starts from career with the event
		// career2.
		Race(Emotion.Fear);
		Play.Press("menu03");
		Play.Until(EventDrawn);

		Assert.Equal("career2", Stage.Event.Data.Id);
		Assert.Equal("career", Stage.StartDestiny.Data.Id);
		Assert.Equal("2/3", Play.Text("MetaCounter"));
		Assert.Equal("1/3", Play.Text("HistoryItem/Counter"));
		Assert.Equal("You skip dinner for a job interview.", Play.Text("HistoryItem/Text"));
		Play.Do("wait 1");
		// The trophy turns to the bad colour a second after the new stage is drawn.
		Assert.Equal(Colors.TrophyBadColor, Trophy());
	}

	[Fact]
	public void Final_TheTutorialEndsGood_IsSaved_AndEndTutorialLeadsToDestinySelection()
	{
		Tutorial();
		Play.Until(EventDrawn);
		Play.Model.TutorialCutSceneVisited = true;
		Race(Emotion.Fear);
		Play.Press("menu03");
		Play.Until(EventDrawn);
		// The second tutorial race with Interest yields the Good final.
		Race(Emotion.Interest);
		Play.Press("menu03");

		Assert.Equal(FinalType.Good, Play.Model.Final);
		Assert.Equal("You finished school with a smile.", Play.Text("KeyMomentDesc"));
		Assert.Equal("Final", Play.Text("MetaCounter"));
		Assert.Equal("school_final_good",
			GameObject.Find("MovieScreen").GetComponent<MeshRenderer>().material.GetTexture("_MainTex2").name);
		var show = Play.Do("show");
		Assert.Contains("text Counter: 1/2", show);
		Assert.Contains("text Counter: 2/2", show);
		Assert.Contains("(EndTutorial)", show);

		// EndTutorial empties the stages, switches to Medium and counts one reset.
		Play.Press("menu03");
		Play.Until(() => Play.Model.State == ScenarioState.DestinySelectionMenu);
		Assert.Empty(Play.Model.Stages);
		Assert.True(Logic.IsMedium());
		Assert.Equal(1, Play.Model.InstanceModel.ResetsNumber);

		// Rebooting on the same data folder shows that the GoodDone flag was saved.
		Play.Boot(dataFolder: UnityStub.Engine.DataPath);
		Assert.True(Play.Model.PersistentModel.Destinies["school"].HasFlag(DestinyStatus.GoodDone));
	}

	[Fact]
	public void SelectOtherDest_OnTheEventScreenLeavesForDestinySelectionAfterThreeSeconds()
	{
		Medium();
		Play.Press("menu01");
		Play.Do("wait 1");
		Assert.Equal(ScenarioState.MetaStrategy, Play.Model.State);
		// Checks the remaining two seconds of the delay. The wait gives up after 3 s.
		Play.Until(() => Play.Model.State == ScenarioState.DestinySelectionMenu, 3);
		Assert.Empty(Play.Model.Stages);
		Assert.Contains(UnityEngine.Analytics.Analytics.Sent, e => e.Key == "SessionInterrupted");
	}

	// Medium from "family": family1 gives Joy -> family (hard), Fear -> career (easy); from "lost" the choice
	// is swapped: lost2's Joy -> career is hard and Sadness -> lost is easy and counts as vacant.
	[Theory]
	[InlineData("Joy", "family", false, false, "The dinner brings everyone closer.")]
	[InlineData("Fear", "career", false, true, "You skip dinner for a job interview.")]
	[InlineData("None", "lost", true, false, "You sit through dinner feeling nothing.")]
	[InlineData("None Joy", "career", false, false, "A small joy gets you a job.")]
	[InlineData("None Sadness", "lost", true, true, "Nothing happens.")]
	public void RaceResult_GivesTheResultDestinyVacantAndEasyWin(string emotions, string destiny, bool vacant, bool easy, string text)
	{
		Medium();
		// Every emotion after the first is raced in the next stage. For "None Joy", stage 1 ends
		// lost (vacant), then lost2 with Joy gives career.
		var list = emotions.Split(' ');
		for (int i = 0; i < list.Length; i++)
		{
			if (i > 0)
			{
				Play.Press("menu03");
				Play.Until(EventDrawn);
			}
			Race((Emotion)Enum.Parse(typeof(Emotion), list[i]));
		}

		Assert.Equal(destiny, Stage.ResultDestiny.Data.Id);
		Assert.Equal(vacant, Stage.Event.isVacant);
		Assert.Equal(easy, Stage.Event.isEasyEmotionWin);
		Assert.Equal(text, Play.Text("KeyMomentDesc"));
	}

	[Theory]
	[InlineData(2, false, 2, true)]
	[InlineData(2, true, 1, true)]
	[InlineData(0, false, 2, false)]
	public void GameOver_OnAVacantCriticalStageOrVacantCount(int vacantLimit, bool firstStageCritical, int races, bool over)
	{
		Medium();
		// Case (2, false, 2): two vacant races reach the limit. Case (2, true, 1): the vacant
		// first stage ends the game at once. Case (0, false, 2): limit 0 ends nothing.
		Play.Model.ComplexitySet.VacantCountForGameOver = vacantLimit;
		Play.Data.StagesById["1"].VacantIsGameOver = firstStageCritical;
		for (int i = 0; i < races; i++)
		{
			Race(Emotion.None);
			Play.Press("menu03");
		}

		Assert.Equal(over ? FinalType.Vacant : FinalType.None, Play.Model.Final);
		// Without a game over, the counter shows the next stage, for example 3/3 after two races.
		Assert.Equal(over ? "Early Final" : (races + 1) + "/3", Play.Text("MetaCounter"));
		if (over)
			Assert.Equal("Nobody remembers why the family broke.", Play.Text("KeyMomentDesc"));
	}

	/// <summary>
	/// The stage has no race result. ResultDestiny is set only when result is given.
	/// </summary>
	static Stage NewStage(string start, string result = null, string ev = "family1")
	{
		var s = new Stage();
		s.StartDestiny = Logic.GetOrCreateDestiny(Play.Data.DestiniesById[start]);
		s.Event = new MetaEvent { Data = Play.Data.EventsById[ev] };
		if (result != null)
			s.ResultDestiny = Logic.GetOrCreateDestiny(Play.Data.DestiniesById[result]);
		return s;
	}

	[Theory]
	[InlineData("family1", "family", Emotion.Joy, Emotion.Fear)]
	[InlineData("lost1", "lost", Emotion.Interest, Emotion.Fear)]
	public void HardEmotion_KeepsTheStartDestiny_SwappedOnVacant(string ev, string start, Emotion hard, Emotion easy)
	{
		Play.Boot();
		// Complexity is chosen without an argument, so the hard and easy emotions come from the
		// event and start destiny alone.
		Logic.SelectComplexity();
		var s = NewStage(start, null, ev);
		Assert.Equal(hard, Logic.GetHardEmotion(s));
		Assert.Equal(easy, Logic.GetEasyEmotion(s));
	}

	// Stages as "start>result", with "!" marking an easy-emotion win.
	[Theory]
	[InlineData("family>family family>family", FinalType.Good, "family", DestinyStatus.GoodDone)]
	[InlineData("family>family! family>career", FinalType.Bad, "career", DestinyStatus.BadDone)]
	[InlineData("family>career career>lost lost>lost", FinalType.Vacant, "career", DestinyStatus.VacantDone)]
	public void FinalType_FromTheStages(string stages, FinalType type, string destiny, DestinyStatus flag)
	{
		Play.Boot();
		Logic.SelectComplexity();
		foreach (var st in stages.Split(' '))
		{
			// For "family>career", the trailing "!" is stripped before the split. It only sets
			// isEasyEmotionWin.
			var ends = st.TrimEnd('!').Split('>');
			var s = NewStage(ends[0], ends[1]);
			s.Event.isEasyEmotionWin = st.EndsWith("!");
			// Vacancy is derived from the result destiny, as a real race would set it.
			s.Event.isVacant = Logic.IsVacant(s.ResultDestiny.Data);
			Play.Model.Stages.Add(s);
		}

		// For "family>career career>lost lost>lost", the final is Vacant and names career.
		Logic.CalculateAndFillFinal();
		Assert.Equal(type, Play.Model.Final);
		Assert.Equal(destiny, Play.Model.FinalDestiny.Data.Id);
		Assert.True(Play.Model.PersistentModel.Destinies[destiny].HasFlag(flag));
	}

	[Theory]
	[InlineData(Complexity.Medium, "2", "Medium2_start", "Medium2_end")]
	[InlineData(Complexity.Tutorial, "3", null, null)]
	public void RacingConfigs_AreFoundByComplexityAndStage(Complexity c, string stage, string start, string end)
	{
		Play.Boot();
		Logic.SelectComplexity(c);
		var s = NewStage("family");
		// Configs are looked up by complexity and stage id, so Medium with stage 2 gives
		// Medium2_start and Medium2_end.
		s.Data = Play.Data.StagesById[stage];
		Play.Model.Stages.Add(s);

		if (start == null)
		{
			// Tutorial has no stage-3 config. The lookup logs the missing id and throws
			// KeyNotFoundException.
			Assert.Throws<KeyNotFoundException>(() => Logic.GetRacingConfigs());
			Assert.Contains(Play.Logs, l => l.Contains("no racing config data found for id=Tutorial3_start"));
			return;
		}
		var configs = Logic.GetRacingConfigs();
		Assert.Equal(start, configs[0].Id);
		Assert.Equal(end, configs[1].Id);
	}
}
