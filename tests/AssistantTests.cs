/*
 * Drives the assistant through its view model and checks the outcome: the cut scene's events and
 * overtips, the dialog queue an event starts, subtitles, interrupts, overtip placement, and the
 * rules that gate an action by complexity, saved history and play frequency. Each test starts from
 * the main menu, then moves time with Play.Do("wait …") and Play.Until. It watches DialogChanged,
 * OvertipShowed and AssistantIsWorking. SetAction swaps an event's action in the loaded static
 * data, and Fire then reports whether that action was accepted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.Controllers;
using App.Data;
using App.Views;
using UnityEngine;
using Unity.Components.SoundsManager.Tools;
using UnityStub;
using Xunit;
using Text = UnityEngine.UI.Text;

/// <summary>
/// Issue 7: the tutorial cut scene, the assistant's spoken hints with subtitles, and overtips.
/// </summary>
public class AssistantTests
{
	// Puts an action for that event into the loaded static data's assistant table.
	static void SetAction(AssistantAction action)
	{
		// The table is reached by reflection, so the string must match the private field's name
		// exactly as spelled there. Assigning by event key replaces whatever action the loaded
		// data held for that event.
		Play.Field<Dictionary<AssistantEvent, AssistantAction>>(Play.Data, "_assitantData")[action.Event] = action;
	}

	// Fires the event and tells whether the assistant queued it.
	static bool Fire(AssistantEvent ev)
	{
		// Waits for any earlier queue to finish first. Otherwise a still-running dialog would
		// leave AssistantIsWorking true whatever the new event does.
		Play.Until(() => !Play.ViewModel.AssistantIsWorking);
		Play.ViewModel.AssistantEvent.Invoke(ev);
		// Read straight after Invoke, so the tests rely on an accepted event starting work within
		// that call. An event with no action, or one its gates reject, leaves the flag false.
		return Play.ViewModel.AssistantIsWorking;
	}

	/// <summary>
	/// Builds a one-line description such as "Dopamine Dopamine on blue03": the child Text's words,
	/// then a space and the sprite name when the image is enabled, then the name of the private
	/// _target. An overtip with empty text and no enabled image gives " on menu05".
	/// </summary>
	static string Shown(OvertipView o)
	{
		var text = o.GetComponentInChildren<Text>();
		var image = o.Image;
		var target = (Transform)typeof(OvertipView).GetField("_target", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		return (text != null ? text.text : "") + (image != null && image.enabled ? " " + image.sprite.name : "") + " on " + target.name;
	}

	[Fact]
	public void CutSceneRaisesAssistantEventsAndOvertipsThenLeadsToTheRace()
	{
		Play.ToMainMenu();
		Play.Do("look menu03");
		Play.Until(() => Play.Model.State == ScenarioState.TutorialCutScene);
		var events = new List<AssistantEvent>();
		var overtips = new List<string>();
		Play.ViewModel.AssistantEvent.AddListener(events.Add);
		// The object named "Overtip" is looked up as each OvertipShowed fires, so every entry
		// records that overtip's content and target at that moment.
		Play.ViewModel.OvertipShowed.AddListener(() => overtips.Add(Shown(GameObject.Find("Overtip").GetComponent<OvertipView>())));

		Play.Until(() => Play.Model.State == ScenarioState.Racing, 40);

		// Assert.Equal compares the sequences element by element, so the cut scene must raise
		// exactly these seven events, in this order, before the state reaches Racing.
		Assert.Equal(new[] { AssistantEvent.Emotions, AssistantEvent.Theory, AssistantEvent.Serotonin, AssistantEvent.Dopamine,
			AssistantEvent.Noradrenaline, AssistantEvent.DropperTutorial, AssistantEvent.MediatorsToEmotions }, events);
		// Five overtips. The first shows text only, with no enabled image. Each of the others
		// shows a name, then a sprite of the same name.
		Assert.Equal(new[] { "Neuron on geo1", "Serotonin Serotonin on yellow01", "Dopamine Dopamine on blue03",
			"Noradrenaline Noradrenaline on green02", "Dropper Dropper on red03" }, overtips);
		Assert.Contains(AssistantEvent.MediatorsToEmotions, Play.ViewModel.PlayedEvents);
	}

	[Fact]
	public void AssistantEventPlaysItsDialogsInTurnOnceQueued()
	{
		Play.ToMainMenu();
		// The first line has a one-second voice clip, so the break follows it; the second has none and lasts its Duration.
		Assets.Resource("Dialogs/dlg_DestinyChanged1", () => AudioClip.Create("voice", 44100, 1, 44100, false));
		// The expected ids below are the start dialog, the end dialog and then null, so this
		// action plays two lines and then clears.
		SetAction(new AssistantAction { Event = AssistantEvent.DestinyChanged, StartId = "dlg_DestinyChanged1", EndId = "dlg_DestinyChanged2" });
		Assert.False(Fire(AssistantEvent.Custom)); // no action for it in the data
		var seen = new List<(float time, string id, bool working)>();
		// Each entry records the time, the current dialog id (null once cleared) and the working
		// flag at that change.
		Play.ViewModel.DialogChanged.AddListener(() => seen.Add((Time.time, Play.ViewModel.CurrentDialog?.Id, Play.ViewModel.AssistantIsWorking)));

		Play.ViewModel.AssistantEvent.Invoke(AssistantEvent.DestinyChanged);
		// The second identical Invoke adds no dialogs: the expected list has only three entries.
		Play.ViewModel.AssistantEvent.Invoke(AssistantEvent.DestinyChanged);
		Play.Until(() => !Play.ViewModel.AssistantIsWorking);

		Assert.Equal(new[] { "dlg_DestinyChanged1", "dlg_DestinyChanged2", null }, seen.Select(s => s.id));
		// Even the change to null arrives while AssistantIsWorking is still true, so the flag
		// drops only after the last DialogChanged.
		Assert.All(seen, s => Assert.True(s.working));
		// The 44100-sample clip at 44100 Hz lasts 1 s. This range therefore leaves 0.15 to 0.3 s
		// for the break before the second line.
		Assert.InRange(seen[1].time - seen[0].time, 1.15f, 1.3f);
		// With no clip, the gap to the clear comes from the second dialog's Duration, which must
		// lie near 1 s.
		Assert.InRange(seen[2].time - seen[1].time, 0.95f, 1.1f);
	}

	[Theory]
	[InlineData("dlg_FinalGood1", "dlg_FinalGood1", 2f)]
	[InlineData("school1_start", null, 1f)]
	public void ParametrizedEventPlaysItsIdAsADialogOrAsAVoiceWithoutText(string id, string shown, float seconds)
	{
		Play.ToMainMenu();
		Play.ViewModel.ParametrizedAssistantEvent.Invoke(id);
		// Checked 0.2 s in. School1_start has no dialog entry, so CurrentDialog stays null while
		// its voice plays.
		Play.Do("wait 0.2");
		Assert.Equal(shown, Play.ViewModel.CurrentDialog?.Id);
		// For seconds = 2 this waits 1.6 s, so the assistant must still be working 1.8 s after the
		// event and must stop within the following 2.
		Play.Do("wait " + (seconds - 0.4f));
		Assert.True(Play.ViewModel.AssistantIsWorking);
		Play.Until(() => !Play.ViewModel.AssistantIsWorking, seconds);
	}

	[Fact]
	public void SubtitlesShowEachDialogAndClearAfterUntilDestroyed()
	{
		Play.ToMainMenu();
		Dialog good;
		Assert.True(Play.Data.TryGetDialog("dlg_FinalGood1", out good));

		Play.ViewModel.AssistantEvent.Invoke(AssistantEvent.FinalGood);
		// Half a second after FinalGood, the "show" output lists the subtitle object holding the
		// dialog's English text.
		Assert.Contains("text SubtitlesText: " + good.en, Play.Do("wait 0.5", "show"));
		// After 2.5 s the subtitle object is absent from that output, so the line has been
		// cleared.
		Assert.DoesNotContain("SubtitlesText", Play.Do("wait 2", "show"));

		// A destroyed view is no longer told of dialog changes.
		var text = GameObject.Find("SubtitlesText").GetComponent<Text>();
		// The Text is fetched before the destroy so it can still be read afterwards. The wait
		// gives the destroy a frame to take effect.
		Object.Destroy(GameObject.Find("SubtitlesView"));
		Play.Do("wait 0.1");
		Play.ViewModel.CurrentDialog = good;
		// The text stays as the empty string the earlier clear left. Good.en here would mean the
		// destroyed view still listens.
		Assert.Equal("", text.text);
	}

	[Theory]
	[InlineData("key JoystickButton1")]
	[InlineData("tap")]
	[InlineData("look menu03")]
	public void InterruptInputOrStateChangeStopsTheQueue(string input)
	{
		Play.ToMainMenu();
		Play.Data.Config.VrMode = VRSwitcher.VRMode.On;
		// A 60-second clip (44100 × 60 samples at 44100 Hz) keeps FinalGood's first line playing
		// far past the 5-second bound below, so only the interrupt can end it.
		Assets.Resource("Dialogs/dlg_FinalGood1", () => AudioClip.Create("voice", 44100 * 60, 1, 44100, false));
		var seen = new List<string>();
		Play.ViewModel.DialogChanged.AddListener(() => seen.Add(Play.ViewModel.CurrentDialog?.Id));

		Play.ViewModel.AssistantEvent.Invoke(AssistantEvent.FinalGood);
		// FinalBad is queued behind FinalGood. Its dialog must never appear, so the interrupt
		// drops the whole queue, not only the current line.
		Play.ViewModel.AssistantEvent.Invoke(AssistantEvent.FinalBad);
		// The input under test arrives 0.5 s in, while the first clip is still playing.
		Play.Do("wait 0.5", input);
		Play.Until(() => !Play.ViewModel.AssistantIsWorking, 5);
		Play.Do("wait 2");

		// Only the first two changes are pinned: FinalGood's first line, then the clear.
		Assert.Equal(new[] { "dlg_FinalGood1", null }, seen.Take(2));
		Assert.DoesNotContain("dlg_FinalBad1", seen);
		// After the interrupt, time scale is 1 and the voice source is not playing.
		Assert.Equal(1, Time.timeScale);
		Assert.False(Object.FindObjectOfType<AudioSourceController>().Player.isPlaying);
	}

	[Fact]
	public void OvertipsReplaceHideCloneAndFollowTheirTargets()
	{
		Play.ToMainMenu();
		var view = Play.View;
		GameObject a = GameObject.Find("menu01"), b = GameObject.Find("menu05");

		var first = view.ShowSingleOvertip(a, "A", null, 5);
		var single = view.ShowSingleOvertip(b, "B", null, 1);
		// ShowSingleOvertip reuses one overtip. The second call returns the same object, with text
		// and target replaced by B on menu05.
		Assert.Same(first, single);
		Assert.Equal("B on menu05", Shown(single));

		b.transform.position += new Vector3(1, 2, 3);
		Play.Do("wait 0.5");
		var head = View.Head.position;
		// The overtip follows its moved target and sits 1 unit short of it on the line from the
		// head. For example, a target 5 units away puts it 4 units out along that direction.
		var expected = head + (b.transform.position - head).normalized * (Vector3.Distance(head, b.transform.position) - 1);
		Assert.True(Vector3.Distance(expected, single.transform.position) < 0.001f);
		// Its last argument here was 1 (the replaced call's 5 no longer counts). It is still
		// enabled at 0.5 s and hidden by 1.1 s.
		Assert.True(single.IsEnabled);
		Play.Do("wait 0.6");
		Assert.False(single.IsEnabled);

		var sprite = Resources.Load<Sprite>("Transmitters/Dopamine");
		var clones = new OvertipView[] { view.ShowTextOvertip(a, "x"), view.ShowTextOvertip(b, "y"), view.ShowImageOvertip(a, sprite), view.ShowTrophyOvertip(b) };
		// The image overtip has no text, so its description starts with a space. The trophy
		// overtip shows neither text nor an enabled image.
		Assert.Equal(new[] { "x on menu01", "y on menu05", " Dopamine on menu01", " on menu05" }, clones.Select(Shown));
		Assert.Equal(4, clones.Distinct().Count());
		Assert.All(clones, c => Assert.True(c.gameObject.activeSelf && c.name.EndsWith("(Clone)")));
		// No active object named TextOvertip remains, so the source the clones come from is not
		// itself shown.
		Assert.Null(GameObject.Find("TextOvertip"));
	}

	[Theory]
	[InlineData(AssistantExecutionType.Always, Complexity.Tutorial, true, true)]
	[InlineData(AssistantExecutionType.Tutorial, Complexity.Tutorial, true, true)]
	[InlineData(AssistantExecutionType.Tutorial, Complexity.Easy, false, false)]
	[InlineData(AssistantExecutionType.NotTutorial, Complexity.Tutorial, false, false)]
	[InlineData(AssistantExecutionType.NotTutorial, Complexity.Easy, true, true)]
	[InlineData(AssistantExecutionType.AlwaysMediumOncePerUserOther, Complexity.Tutorial, false, false)]
	[InlineData(AssistantExecutionType.AlwaysMediumOncePerUserOther, Complexity.Medium, true, true)]
	[InlineData(AssistantExecutionType.AlwaysMediumOncePerUserOther, Complexity.Easy, true, false)]
	[InlineData(AssistantExecutionType.None, Complexity.Medium, false, false)]
	public void ExecTypeGatesTheActionAcrossSaves(AssistantExecutionType exec, Complexity complexity, bool first, bool afterRelaunch)
	{
		// Both launches share one fresh data folder, so the second launch reads what the first one
		// saved.
		var folder = Play.NewDataFolder();
		// Every launch reloads to the main menu from that folder, sets the complexity, installs
		// the action again and reports whether the event was accepted.
		bool Launch()
		{
			Play.ToMainMenu(folder);
			Logic.SelectComplexity(complexity);
			SetAction(new AssistantAction { Event = AssistantEvent.HardCollected, ExecType = exec, StartId = "dlg_HardCollected1" });
			return Fire(AssistantEvent.HardCollected);
		}

		Assert.Equal(first, Launch());
		// The saves are written between launches. For example, AlwaysMediumOncePerUserOther on
		// Easy plays the first time but not after the save, while on Medium it plays both times.
		Controller.UpdateSaves();
		Assert.Equal(afterRelaunch, Launch());
	}

	[Theory]
	[InlineData(DialogSequenceFreq.Always, 0, 0, true, true)]
	[InlineData(DialogSequenceFreq.OncePerSession, 0, 0, true, false)]
	[InlineData(DialogSequenceFreq.Cooldown, 10, 0, true, false)]
	[InlineData(DialogSequenceFreq.Cooldown, 10, 11, true, true)]
	[InlineData(DialogSequenceFreq.Probably, 1, 0, true, true)]
	[InlineData(DialogSequenceFreq.Probably, 0, 0, false, false)]
	public void PlayFreqGatesTheRepeat(DialogSequenceFreq freq, float value, float pause, bool first, bool second)
	{
		Play.ToMainMenu();
		// Value depends on the frequency: a cooldown length for Cooldown, and for Probably, 1
		// always fires and 0 never does.
		SetAction(new AssistantAction { Event = AssistantEvent.HardCollected, PlayFreq = freq, Value = value, StartId = "dlg_HardCollected1" });

		Assert.Equal(first, Fire(AssistantEvent.HardCollected));
		// Fire waits for the first dialog to end before repeating. With a cooldown of 10, no pause
		// rejects the repeat and an 11-second pause allows it; OncePerSession rejects it even
		// straight away.
		Play.Do("wait " + pause);
		Assert.Equal(second, Fire(AssistantEvent.HardCollected));
	}
}
