/*
 * On start, additively loads the "loading" scene when Scene.Find finds no Program component.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Components.Scene;
using App;

public class DebugLoader : MonoBehaviour
{
	public void Start()
	{
		var containProgram = Scene.Find<Program>() != null;
		
		if (!containProgram)
		{
			SceneManager.LoadScene("loading", LoadSceneMode.Additive);	
		}
	}
}
