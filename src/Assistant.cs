/*
 * Queues assistant actions triggered by events and plays them one at a time as dialog sequences.
 * Plain events are looked up in static data, and parametrized ones are built from an id. Each
 * action is filtered by execution type and frequency, marked as played and appended to a queue.
 * Update dequeues the head once nothing executes and the post-dialog cooldown has passed, and
 * ExecAction plays it as a coroutine. Interruptions either clear everything or target one event.
 */
using System.Collections;
using System.Collections.Generic;
using App.Controllers;
using App.Data;
using App.Models;
using App.Views;
using UnityEngine;

public class Assistant : ActiveComponent
{
	[SceneBind]
	private DialogsController _dialogs;
	[SceneBind("SubtitlesView", true)]
	private SubtitlesView _sview;
	[SceneBind]
	private AssistantView _assistantView;
	[SceneBind]
	private AssistantProxy _assistantProxy;

	/// <summary>
	/// For a Cooldown-frequency action, the time before which it is rejected. It is set at dequeue
	/// to Time.time plus the action's Value.
	/// </summary>
	private Dictionary<AssistantAction, float> _cooldowns = new Dictionary<AssistantAction, float>();
	private HashSet<AssistantEvent> _interruptions = new HashSet<AssistantEvent>();
	private bool _allInterrupted = false;
	private bool _isExecuting = false;
	private float _lastEndedTime = 0f;
	private float _currentCooldown = 0f;
	private float _dialogsCooldown = 1f;
	private float _dialogsCooldownBig = 1f;
	private HashSet<AssistantEvent> _playedThisSession = new HashSet<AssistantEvent> ();
	private List<AssistantAction> _actions = new List<AssistantAction>();

	public DialogsController Dialogs {
		get{ return _dialogs;}
	}

	public bool IsWorking{
		get{ return _isExecuting || _actions.Count >0;}
	}

	protected override void OnInit ()
	{
		SceneBindContainer.BindObjects(this);
		_assistantProxy.Init();
		_dialogs.Init();
		_sview.Init();
		_assistantView.Init();
		_viewModel.InterruptionInput.AddListener(InterruptAll);
		_viewModel.InterruptionAction.AddListener(InterruptAll);

		_viewModel.AssistantEvent.AddListener(OnAssistantEvent);

		_viewModel.ParametrizedAssistantEvent.AddListener(OnParametrizedAssistantEvent);
	}



	private static AssistantEvent TryToAdaptEvent(AssistantEvent ev)
	{
		return ev;
	}


	/// <summary>
	/// Actions are marked when queued, not when played, so a OncePerSession action later cleared by
	/// InterruptAll still counts as played.
	/// </summary>
	void MarkActionAsPlayed(AssistantAction action)
	{
		if(action.ExecType == AssistantExecutionType.AlwaysMediumOncePerUserOther)
			_model.PersistentModel.PlayedAssistantEvents.TryAdd(action.Event);

		_playedThisSession.TryAdd(action.Event);
	}

	void OnParametrizedAssistantEvent(string s)
	{
		AssistantAction act = new AssistantAction();
		act.StartId = s;
		act.BigCooldown = true;

		TryAddAction(act);
	}


	void OnAssistantEvent(AssistantEvent ev)
	{
		var adapted = TryToAdaptEvent(ev);

		var action = _staticData.GetAssistantAction(adapted);

		if (action == null)
		{
			Log.Debug("unable to exec assistant event, no data found for '{0}'", ev);
			return;
		}
		
		TryAddAction(action);
	}

	void TryAddAction(AssistantAction action)
	{
		if (IsActionActual(action))
		{
			MarkActionAsPlayed(action);

			_actions.Add(action);
			UpdatePublicWorkingState();
		}
	}

	void UpdatePublicWorkingState()
	{
		_viewModel.AssistantIsWorking = IsWorking;
	}

	void Update()
	{
		// Example: with an action that ended at time 10 and a cooldown of 1, the next queued
		// action starts only after time 11.
		if (_actions.Count > 0 && !_isExecuting && Time.time > (_lastEndedTime + _currentCooldown))
		{		
			var act = _actions[0];
			_actions.RemoveAt(0);

			if (act.PlayFreq == DialogSequenceFreq.Cooldown)
			{
				_cooldowns.TryAdd(act,0);
				_cooldowns[act] = Time.time + act.Value;
			}
			StartCoroutine(ExecAction(act));
		}

		UpdatePublicWorkingState();
	}

	public IEnumerator ExecAction(AssistantAction action)
	{
		_isExecuting = true;
		_assistantView.TryToShowAction(action);

		Log.Debug("assistant: exec {0}", action.Event);

		var endId = action.EndId;

		if (string.IsNullOrEmpty(endId))
			endId = action.StartId;

		// Dialogs run in their own coroutine. The loop waits a frame before each check, then stops
		// on interruption or when playback ends.
		StartCoroutine(_dialogs.PlayFromToDialogs(action.StartId, endId, action.PlayType));
		do
		{
			yield return new WaitForEndOfFrame();
			if (MarkInterruptedIfSo(action))
			{
				Log.Debug("assistant: interrupted {0}", action.Event);
				_dialogs.TryToInterrupt();
				break;
			}
		}
		while(_dialogs.IsPlaying);

		_viewModel.PlayedEvents.TryAdd(action.Event);

		_assistantView.TryToHideAction(action);

		_assistantProxy.OnEventExecuted(action.Event);

		_isExecuting = false;
		// Targeted interruptions are dropped once the queue empties, so they cannot affect events
		// queued later.
		if (_actions.Count == 0)
			_interruptions.Clear();

		if (action.BigCooldown)
			_currentCooldown = _dialogsCooldownBig;
		else
			_currentCooldown = _dialogsCooldown;

		_lastEndedTime = Time.time;
	}

	public void TryToInterrupt(AssistantEvent ev)
	{
		if (_actions.Count > 0 || IsWorking)
			_interruptions.TryAdd(ev);
	}

	public void InterruptAll()
	{
		Log.Debug("assistant: interrupt all");

		foreach(var a in _actions)
			Log.Debug(a.Event.ToString());
		
		if (_actions.Count >0)
			_actions.Clear();

		// The running action sees this flag at its next frame check, and consuming the flag resets
		// it.
		if (_isExecuting)
			_allInterrupted = true;
	}

	bool MarkInterruptedIfSo(AssistantAction action)
	{
		if (_allInterrupted)
		{
			_allInterrupted = false;
			return true;
		}

		if (_interruptions.Contains(action.Event))
		{
			_interruptions.Remove(action.Event);
			return true;
		}

		return false;
	}

	private bool IsActionActual(AssistantAction action)
	{
		return CheckExecType(action) && CheckFreq(action);
	}

	bool CheckFreq(AssistantAction action)
	{
		// An action already waiting in the queue is rejected, so duplicates are not queued. Any
		// frequency not matched below is also rejected.
		if (_actions.Contains(action))
			return false;

		if (action.PlayFreq == DialogSequenceFreq.Always)
			return true;

		if (action.PlayFreq == DialogSequenceFreq.OncePerSession)
			return !IsPlayedForThisSession(action);

		if (action.PlayFreq == DialogSequenceFreq.Cooldown)
		{
			float lastPlayTime = 0f;
			_cooldowns.TryGetValue(action, out lastPlayTime);
			return Time.time > lastPlayTime;
		}

		// Value acts as a probability: Random.value lies between 0 and 1, so a Value of 0.3 passes
		// roughly 30% of the time.
		if (action.PlayFreq == DialogSequenceFreq.Probably)
			return Random.value <= action.Value;

		return false;
	}

	bool CheckExecType(AssistantAction action)
	{
		if (action.ExecType == AssistantExecutionType.Always)
			return true;

		if (action.ExecType == AssistantExecutionType.Tutorial)
			return Logic.IsTutorial();

		// The action never plays in the tutorial and always plays on medium. Otherwise it plays
		// only if the persisted per-user set lacks the event.
		if (action.ExecType == AssistantExecutionType.AlwaysMediumOncePerUserOther)
		{
			bool isTutorial = Logic.IsTutorial();

			if (isTutorial)
				return false;

			bool isMedium = Logic.IsMedium();

			if (isMedium)
				return true;

			return !IsPlayedForThisUser(action);
		}

		if (action.ExecType == AssistantExecutionType.NotTutorial)
			return !Logic.IsTutorial();

		return false;
	}

	bool IsPlayedForThisSession(AssistantAction action)
	{
		return _playedThisSession.Contains(action.Event);
	}

	bool IsPlayedForThisUser(AssistantAction action)
	{
		return _model.PersistentModel.PlayedAssistantEvents.Contains(action.Event);
	}
}
