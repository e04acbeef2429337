// Stand-in for the platform's relaunch of the application (the game calls Relauncher.Relaunch to restart): the engine
// stand-in starts afresh from the start scene, as a new process would.
using UnityEngine;

public static class Relauncher
{
	/// <summary>
	/// Starts the game over as a new process would: the engine starts afresh from the start
	/// scene, which makes a new Program. Called inside a frame, so the old coroutines stop first.
	/// </summary>
	public static void Relaunch()
	{
		foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>())
			mb.StopAllCoroutines();
		UnityStub.Engine.Start("loading");
	}
}
