using UnityEngine;
using UnityEngine.SceneManagement;

public static class Relauncher
{
	/// <summary>
	/// Starts the game over: every root object goes, persistent ones included, and the start
	/// scene is loaded again with a new Program.
	/// </summary>
	public static void Relaunch()
	{
		foreach (var t in Object.FindObjectsOfType<Transform>())
			if (t.parent == null)
				Object.Destroy(t.gameObject);
		SceneManager.LoadScene(0);
	}
}
