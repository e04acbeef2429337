/*
 * Drives the running game with key, gaze, tap and hand commands through Play. It checks pausing,
 * the paused sound, analytics, fades, the reticle and the hand. BootToMenu waits until no fade or
 * assistant is running, so the first input is not ignored. Frames moves one frame at a time, up to
 * 3600 frames, for checks that must catch a transition partway through.
 */
using System;
using System.IO;
using System.Linq;
using App.Controllers;
using App.Data;
using Unity.Components.SoundsManager;
using Unity.Utils;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.VR;
using UnityStub;
using Xunit;

/// <summary>
/// Issue 8: the pause menu, keys, the VR trigger, the hand controller, fades and the reticle.
/// </summary>
public class InputTests
{
	static void BootToMenu()
	{
		Play.ToMainMenu();
		Play.Until(() => !Play.View.IsFadeInProgress && !Play.ViewModel.AssistantIsWorking);
	}

	// Runs single frames until the condition holds.
	static void Frames(Func<bool> condition)
	{
		for (int i = 0; !condition(); i++)
		{
			Assert.True(i < 3600, "timed out");
			Play.Do("wait 0");
		}
	}

	/// <summary>
	/// The pause menu counts as shown while an active object of that name exists.
	/// </summary>
	static bool MenuShown { get { return GameObject.Find("PauseMenu") != null; } }

	[Fact]
	public void PauseKeyStopsTheGameAndResumeByGazeGoesOn()
	{
		BootToMenu();
		Play.Do("key Pause");
		Assert.Equal(0, Time.timeScale);
		Assert.True(Sound.IsPaused);
		Assert.True(MenuShown);
		Assert.Contains("PostEvent GamePaused", AkSoundEngine.Calls);

		// The completed dwell is reported as completed only, not as interrupted, and the reticle empties.
		var dwell = "";
		var resume = GameObject.Find("ResumeButton").GetComponent<AimTarget>();
		resume.ActivationInterrupted.AddListener(t => dwell += " interrupted");
		resume.ActivationCompleted.AddListener(t => dwell += " completed");
		Play.Do("look ResumeButton");
		Assert.Equal(" completed", dwell);
		Assert.Equal(0, Camera.main.transform.Find("Reticle").GetComponent<Reticle>().Progress);
		Assert.Equal(1, Time.timeScale);
		Assert.False(Sound.IsPaused);
		Assert.False(MenuShown);
		Assert.Contains("PostEvent GameUnpaused", AkSoundEngine.Calls);
	}

	[Fact]
	public void GamepadButtonsToggleAndTheTriggerPausesOnlyInVrWhenNothingCanBeSkipped()
	{
		BootToMenu();
		// JoystickButton7 pauses the game and JoystickButton9 resumes it.
		Play.Do("key JoystickButton7");
		Assert.True(PauseMenuController.IsPaused);
		Play.Do("key JoystickButton9");
		Assert.False(PauseMenuController.IsPaused);

		// Outside VR mode a tap never pauses.
		Play.Do("tap");
		Assert.False(PauseMenuController.IsPaused);

		Play.Data.Config.VrMode = VRSwitcher.VRMode.On;
		Play.ViewModel.IsSkippableCutScenePlaying = true;
		// In VR, while a skippable cut scene plays, the tap interrupts the assistant instead of
		// pausing.
		Play.Do("tap");
		Assert.False(PauseMenuController.IsPaused);
		Assert.Contains("Log assistant: interrupt all", Play.Logs);

		Play.ViewModel.IsSkippableCutScenePlaying = false;
		Play.Do("tap");
		Assert.True(PauseMenuController.IsPaused);
		// A tap while paused does not resume. The Pause key then closes the menu, because IsPaused
		// is static and would otherwise carry into the next test.
		Play.Do("tap");
		Assert.True(PauseMenuController.IsPaused);
		Play.Do("key Pause");
	}

	[Fact]
	public void RestartByGazeRelaunchesTheGameWithANewProgram()
	{
		BootToMenu();
		var first = Program.Instance;
		var model = Play.Model;
		Play.Do("key Pause", "look RestartButton", "wait 1.5");
		// After the 1.5 s wait the old Program is still the instance; the relaunch comes later.
		Assert.Same(first, Program.Instance);
		Play.Until(() => Program.Instance != first && Play.Model != model && Play.Model.State == ScenarioState.MainMenu);
		// The relaunch reuses the data folder, so it counts as launch 2.
		Assert.Equal(2, Play.Model.PersistentModel.LaunchNumber);
		Assert.False(PauseMenuController.IsPaused);
		Assert.DoesNotContain(Play.Logs, l => l.StartsWith("Exception"));
	}

	[Fact]
	public void ExitByGazeFadesOutAndQuits()
	{
		BootToMenu();
		Play.Do("key Pause", "look ExitButton", "wait 1.5");
		// Quit is not requested at once. It follows a fade, within 3 more seconds.
		Assert.False(Engine.QuitRequested);
		Play.Until(() => Engine.QuitRequested, 3);
		Assert.True(Play.View.IsFaded());
		Assert.Equal("QuitTime", Analytics.Sent.Last().Key);
	}

	[Fact]
	public void KeysRecenterSwitchTheDeviceViewShootTheScreenAndToggleCursorCanvasesAndHelmet()
	{
		BootToMenu();
		var head = Camera.main.transform;
		// Turns the head 40 degrees so that recentring with Space has something to undo.
		head.localRotation = Quaternion.Euler(0, 40, 0);
		Play.Do("key Space");
		Assert.True(Quaternion.Angle(Quaternion.identity, head.localRotation) < 0.01f);

		var deviceView = VRSettings.showDeviceView;
		Play.Do("key M");
		Assert.NotEqual(deviceView, VRSettings.showDeviceView);

		// Screenshots go to a screenshots folder beside the data folder. Any old file is deleted
		// first, so the check proves a new one was written.
		var shot = Path.Combine(Engine.DataPath, "..", "screenshots", "shot.png");
		if (File.Exists(shot)) File.Delete(shot);
		Play.Do("key F10");
		Assert.True(File.Exists(shot));

		// Escape's move of the task to the back appears only as a log line here.
		Play.Do("key Escape");
		Assert.Contains(Play.Logs, l => l.Contains("currentActivity.moveTaskToBack(True)"));

		var cursor = Cursor.visible;
		Play.Do("key F4");
		Assert.NotEqual(cursor, Cursor.visible);
		var aim = head.GetComponent<AimWatcher>();
		var helmetUI = GameObject.Find("HelmetUI").GetComponent<Canvas>();
		// F5 switches the helmet canvas and the gaze watcher off and back on together; F6 hides
		// the helmet mesh.
		Play.Do("key F5");
		Assert.False(helmetUI.enabled || aim.enabled);
		Play.Do("key F5");
		Assert.True(helmetUI.enabled && aim.enabled);
		var helmet = GameObject.Find("HelmetGeo").GetComponent<MeshRenderer>();
		Assert.True(helmet.enabled);
		Play.Do("key F6");
		Assert.False(helmet.enabled);
	}

	[Fact]
	public void HandFollowsTheControllerAndDrawsOnTheBrushCanvas()
	{
		BootToMenu();
		Play.Do("hand connect", "hand turn 10 20");
		Assert.True(Play.ViewModel.IsHandPresented);
		var hand = GameObject.Find("Hand").transform;
		// The hand's rotation is the player's rotation turned by the controller's 10 and 20
		// degrees.
		Assert.True(Quaternion.Angle(hand.rotation, GameObject.Find("Player").transform.rotation * Quaternion.Euler(10, 20, 0)) < 0.01f);

		// Trails without a parent are the strokes left on the canvas.
		Func<int> strokes = () => UnityEngine.Object.FindObjectsOfType<TrailRenderer>().Count(t => t.transform.parent == null);
		Play.Do("look BrushCanvas", "hand touch on", "wait 0.5", "hand touch off");
		Assert.Equal(1, strokes());
		Play.Do("hand app");
		Assert.Equal(0, strokes());

		Play.Do("hand disconnect", "hand connect", "hand disconnect");
		Assert.False(Play.ViewModel.IsHandPresented);
		// Connecting again does not send HandPresented a second time.
		Assert.Single(Analytics.Sent, e => e.Key == "HandPresented");
	}

	[Fact]
	public void AStateChangeFadesOutAndInAndPauseIsIgnoredMeanwhile()
	{
		BootToMenu();
		Play.Do("look menu03");
		// Stops on the first frame of the fade so that Pause is tried during the fade.
		Frames(() => Play.View.IsFadeInProgress);
		Play.Do("key Pause");
		Assert.False(PauseMenuController.IsPaused);
		Assert.False(Play.View.IsFaded());

		Frames(() => Play.View.IsFaded());
		Assert.Equal(1, Camera.main.GetComponent<Fade>().Alpha);
		// At full black the state has not changed yet; the change comes during the fade back in.
		Assert.Equal(ScenarioState.MainMenu, Play.Model.State);

		Frames(() => !Play.View.IsFadeInProgress);
		Assert.NotEqual(ScenarioState.MainMenu, Play.Model.State);
		Assert.False(Play.View.IsFaded());
		// The Fade component is removed once the fade back in ends.
		Assert.Null(Camera.main.GetComponent<Fade>());
	}

	[Fact]
	public void ReticleSitsAtTheGazeDistanceAndFillsDuringADwell()
	{
		BootToMenu();
		var reticle = Camera.main.transform.Find("Reticle").GetComponent<Reticle>();
		Play.Do("key Pause", "look RestartButton", "wait 0.5");
		// Half a second into the dwell, the reticle sits on the button 2.5 units away and is half
		// filled.
		Assert.Equal(2.5f, reticle.transform.localPosition.z, 1);
		Assert.Equal(0.5f, reticle.Progress, 1);
		Assert.True(reticle.Focused);

		// Closing the menu removes the target, so the reticle returns to a distance of 1 and
		// empties.
		Play.Do("key Pause", "wait 2");
		Assert.Equal(1f, reticle.transform.localPosition.z, 1);
		Assert.Equal(0f, reticle.Progress);
		Assert.False(reticle.Focused);
	}
}
