/*
 * Translates model and view-model game events into assistant events. Most handlers pick an
 * AssistantEvent from the tutorial, complexity and race state and raise it on the view model.
 * Image and destiny ids are sent as parametrized events instead. It also sets tutorial flags such
 * as the metagame intro and the racing restart request, and shows transmitter overtips on neuron
 * activation.
 */
using System.Collections.Generic;
using App.Controllers;
using App.Data;
using App.Models;
using UnityEngine;
using UnityEngine.Assertions;

public class AssistantProxy : ActiveComponent
{
	/// <summary>
	/// Transmitters already shown in the current scenario state; the set is cleared on every state
	/// change.
	/// </summary>
	HashSet<Transmitter> _showedTransmitters = new HashSet<Transmitter>();

	protected override void OnInit()
	{
		base.OnInit();

		_model.ComplexitySelectedEvent.AddListener(OnComplexitySelected);
		_model.TransmitterCollected.AddListener(OnTransmitterCollected);
		_model.EmotionCollected.AddListener(OnEmotionCollected);
		_viewModel.RacingCriticalPointPassed.AddListener(RacingCriticalPointPassed);
		_model.RacingResultCalculated.AddListener(OnRacingResultCalculated);
		_model.OnStateEnabled.AddListener(OnStateEnabled);
		_model.StateChanged.AddListener(OnStateChanged);
		_viewModel.MetaEventDrawed.AddListener(OnMetaEventDrawed);
		_viewModel.MetaEventResultDrawed.AddListener(OnMetaEventResultDrawed);
		_viewModel.MetaFinalDrawed.AddListener(OnMetaFinalDrawed);
		_viewModel.MetaGameIntroDrawed.AddListener(OnMetaGameIntroDrawed);
		_viewModel.ReadyGamePassed.AddListener(OnReadyGamePassed);
		_viewModel.NeuronActivated.AddListener(OnNeuronActivated);
		_model.StartDestinySelected.AddListener(OnDestinySelected);
		_viewModel.FlewCutSceneFXEnded.AddListener(OnFlewCutSceneFXEnded);
		_viewModel.MetaImageDrawed.AddListener(OnMetaImageDrawed);

		_model.PackAdded.AddListener(() => Fire(AssistantEvent.DestiniesUnlocked));
	}

	void OnComplexitySelected()
	{
		if (Logic.IsTutorial())
		{
			_viewModel.ShowMetagameIntro = true;
			_viewModel.MetagameIntroLength = 7;

			Log.Debug("tutorial: metaintro={0} lenght={1}", _viewModel.ShowMetagameIntro, _viewModel.MetagameIntroLength);
		}
		else
		{
			_viewModel.ShowMetagameIntro = false;
		}
	}

	void OnFlewCutSceneFXEnded()
	{
		Fire(AssistantEvent.PCortex);
	}

	void OnMetaImageDrawed(string imageId)
	{
		FireParametrized(imageId);
	}

	void OnDestinySelected(DestinyData d)
	{
		if (!Logic.IsTutorial())
			FireParametrized(d.Id);
	}

	public void OnEventExecuted(AssistantEvent ev)
	{
	}

	void OnMetaEventResultDrawed()
	{
		var vacant = Logic.IsVacantWin();

		if (vacant)
		{
			// In the tutorial a vacant result raises TutorialVacant before DestinyLost and
			// requests a racing restart.
			if (Logic.IsTutorial())
			{
				Fire(AssistantEvent.TutorialVacant);
				_model.IsRacingRestartRequired = true;
			}

			Fire(AssistantEvent.DestinyLost);
		}
		else
		{
			var hard = Logic.IsHardWin();

			if (hard)
			{
				if (Logic.IsVacant(_model.Stage.StartDestiny.Data))
					Fire(AssistantEvent.DestinyObtained);
			}
			else
			{
				// A non-hard win announces a destiny change only when the played stage count
				// differs from the complexity set's stage count.
				if (_model.Stages.Count != _model.ComplexitySet.Stages.Count)
					Fire(AssistantEvent.DestinyChanged);
			}
		}
	}

	void OnMetaFinalDrawed()
	{
		if (_model.Final == FinalType.Vacant)
		{
			Fire(AssistantEvent.FinalVacant);
			return;
		}

		var isTutorial = Logic.IsTutorial();

		if (_model.Final == FinalType.Good)
			Fire(AssistantEvent.FinalGood);
		else
			Fire(AssistantEvent.FinalBad);

		// TutorialEnd is raised after the good or bad final, so it follows that final; a vacant
		// final returns before reaching this.
		if (isTutorial)
			Fire(AssistantEvent.TutorialEnd);
	}

	void OnMetaEventDrawed()
	{
		Fire(AssistantEvent.Enter);
	}

	void OnMetaGameIntroDrawed()
	{		
	}

	void OnStateChanged(ScenarioState old, ScenarioState current)
	{
		_showedTransmitters.Clear();
	}

	void OnStateEnabled()
	{
		if (_model.State == ScenarioState.MetaStrategy)
			_viewModel.ShowMetagameIntro = false;
	}

	void OnRacingResultCalculated(RacingResult r)
	{
		if (Logic.IsTutorial() && Logic.IsVacantWin(r))
		{
			_model.IsRacingRestartRequired = true;
		}

	}

	void RacingCriticalPointPassed()
	{
		Fire(AssistantEvent.CriticalPoint);
	}

	void OnEmotionCollected(Emotion em)
	{
		Fire(AssistantEvent.EmotionCollected);

		if (em == _model.Racing.HardEmotion)
			Fire(AssistantEvent.HardCollected);
		else
			Fire(AssistantEvent.EasyCollected);
	}

	void OnReadyGamePassed()
	{
		if (!Logic.IsTutorial())
			return;

		if (_model.Stages.Count == 1)
			Fire(AssistantEvent.EnterBrain);
	}

	void OnNeuronActivated(Transmitter t, GameObject go)
	{
		// The overtip shows when TryAdd on the set reports a new transmitter, or every time in the
		// tutorial.
		bool isFirstSight = _showedTransmitters.TryAdd(t);

		if (isFirstSight || Logic.IsTutorial())
			_view.ShowSingleOvertip(go, App.Views.View.GetTransmitterText(t));
	}

	void OnTransmitterCollected(Transmitter t)
	{
		if (t == Transmitter.Dropper)
		{
			Fire(AssistantEvent.DropperCollected);

			// While the racing dropper count is at most 2, DropperCollectedTutorial is raised in
			// addition to DropperCollected.
			if (_model.Racing.Droppers <=2)
			{
				Fire(AssistantEvent.DropperCollectedTutorial);
			}
		}
	}

	void Fire(AssistantEvent ev)
	{
        _viewModel.AssistantEvent.Invoke(ev);
	}

	void FireParametrized(string id)
	{
		_viewModel.ParametrizedAssistantEvent.Invoke(id);
	}
}
