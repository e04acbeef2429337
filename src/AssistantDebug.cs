/*
 * Debug harness that builds a fresh model with easy complexity and loaded static data, initializes
 * the Assistant and draws IMGUI buttons. In dialogs mode, each button runs a static-data action
 * directly through ExecAction, bypassing queueing and filters. Otherwise, each button raises an
 * AssistantEvent through the normal event path.
 */
using App.Controllers;
using App.Data;
using App.Models;
using App.Views;
using UnityEngine;

public class AssistantDebug : ActiveComponent
{
	[SceneBind]
	private Assistant _assistant;
	
	private bool _dialogsMode = false;
	private Vector2 _pos = Vector2.zero;

	private void Start()
	{			
		SceneBindContainer.BindObjects(this);
		var sd = Program.LoadStaticData();
		InitGeneralComponents(new Model { PersistentModel = new PersistentModel() }, null, null, new ViewModel(), sd);
		_model.ComplexitySet = _staticData.GetSet(Complexity.Easy);
		Init();
		_assistant.Init();
	}

	private void OnGUI()
	{
		_dialogsMode = GUILayout.Toggle(_dialogsMode, "Test Dialogs");

		_pos = GUILayout.BeginScrollView(_pos);

		if (_dialogsMode)
		{
			foreach(var a in _staticData.Assistant)
			{
				if (GUILayout.Button(a.Event.ToString()))
				{
					StartCoroutine(_assistant.ExecAction(a));
				}
			}
		}
		else
		{
			var all = System.Enum.GetValues(typeof(AssistantEvent)) as AssistantEvent[];
			foreach(var e in all)
			{
				if (GUILayout.Button(e.ToString()))
				{
					_viewModel.AssistantEvent.Invoke(e);
				}
			}
		}

		GUILayout.EndScrollView();
	}
 }
