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
