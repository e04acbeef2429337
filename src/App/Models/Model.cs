/*
 * Runtime game state split by lifetime. PersistentModel is the serializable part, InstanceModel
 * holds reset and selection counters, and Model holds the current playthrough with its stages,
 * destinies and racing state. Model also exposes WeakEvent channels that signal state changes,
 * stage starts, racing results, finals and purchases to listeners.
 */
using System.Collections.Generic;
using App.Data;
using Unity.Components.Events;
using UnityEngine;
using App;

namespace App.Models
{
	/// <summary>
	/// модель состояния игры
	/// </summary>
	public class Model
	{
		public PersistentModel PersistentModel;
		public InstanceModel InstanceModel = new InstanceModel();
		public ComplexitySet ComplexitySet;

		/// <summary>
		/// Keyed by the DestinyData instance, so a lookup needs the same object held in StaticData,
		/// not an equal copy.
		/// </summary>
		public Dictionary<DestinyData, Destiny> Destinies = new Dictionary<DestinyData, Destiny>();
		
		public List<Stage> Stages = new List<Stage>();

		public bool IsTutorial=false;
		public bool IsMedium=false;
		public bool TutorialCutSceneVisited = false;
		public FinalType Final;
		public Destiny FinalDestiny;
		public DestinyData StartDestiny;
		public HashSet<string> UsedEvents = new HashSet<string>();
		public HashSet<string> LockedEvents = new HashSet<string>();
		/// <summary>
		/// состояние текущей стадии
		/// </summary>
		public RacingModel Racing;

		/// <summary>
		/// состояние конечного автомата метагеры
		/// </summary>
		public ScenarioState State;
		
		public bool IsRacingRestartRequired;
		
		
		/// <summary>
		/// Carries two ScenarioState values with each change.
		/// </summary>
		public WeakEvent<ScenarioState, ScenarioState> StateChanged = new WeakEvent<ScenarioState, ScenarioState>();
		public WeakEvent RacingProgressUpdated = new WeakEvent();
		public WeakEvent OnStateEnabled=new WeakEvent();
		public WeakEvent ComplexitySelectedEvent = new WeakEvent();
		public WeakEvent PackAdded = new WeakEvent();
		
		public WeakEvent<DestinyData> StartDestinySelected = new WeakEvent<DestinyData>();
		public WeakEvent<Stage> NewStageStarted = new WeakEvent<Stage>();
		public WeakEvent<RacingResult> RacingResultsApplied = new WeakEvent<RacingResult>();
		/// <summary>
		/// расчитан финал игры
		/// </summary>
		public WeakEvent<FinalType> FinalCalculated = new WeakEvent<FinalType>();
		public WeakEvent<Emotion> EmotionCollected = new WeakEvent<Emotion>();
		public WeakEvent<Transmitter> TransmitterCollected = new WeakEvent<Transmitter>();
		public WeakEvent<RacingResult> RacingResultCalculated = new WeakEvent<RacingResult>();
		public WeakEvent SessionInterrupted = new WeakEvent();
		
		//параметры для сервера
		public WeakEvent PurchaseStarted = new WeakEvent();
		public WeakEvent<int> PurchaseEnded = new WeakEvent<int>();

		/// <summary>
		/// текущая стадия
		/// </summary>
		public Stage Stage
		{
			// Null while Stages is empty, so callers must check for null before the first stage is
			// added.
			get { return Stages.Count == 0 ? null : Stages.LastItem(); }
		}
	}

	public class RacingModel
	{
		/// <summary>
		/// текущий конфиг
		/// </summary>
		public App.Data.RacingConfig Config
		{
			// Reads the first element of Configs, so Configs must hold at least one entry; a null
			// or empty array makes this getter throw.
			get { return Configs[0]; }
		}

		/// <summary>
		/// прогресс в текущем конфиге [0..1]
		/// </summary>
		public float Progress;

		public List<Emotion> Collected = new List<Emotion>();
		
		public RacingResult Result;

		public RacingConfig[] Configs;

		public List<Emotion> Emotions;
		public Emotion HardEmotion;
		public Emotion EasyEmotion;
		public Emotion CurrentEmotion;
		public bool IsEasyCollected;
		public bool IsHardCollected;

		public int Droppers = 0;
		public int DopamineLeft;
		public int SerotoninLeft;
		public int NoradrenalineLeft;
	}

	public class Destiny
	{
		public App.Data.DestinyData Data;
		public int Visits;
	}

	public class MetaEvent
	{
		public MetaEventData Data;
		public int WinEmotionIndex;
		public bool isVacant = false;
		public bool isEasyEmotionWin;
	}

	public class Stage
	{
		public Destiny StartDestiny;
		public Destiny ResultDestiny;
		public App.Data.StageData Data;
		public MetaEvent Event;
		public RacingResult RacingResult;
	}
	
	[System.Serializable]
	public class PersistentModel
	{
		public int LaunchNumber;

		/// <summary>
		/// Assistant events that have already played, kept in the serializable model;
		/// ViewModel.PlayedEvents is a separate set.
		/// </summary>
		public List<AssistantEvent> PlayedAssistantEvents = new List<AssistantEvent>();

		/// <summary>
		/// Destiny status keyed by destiny id string, unlike Model.Destinies, which is keyed by
		/// DestinyData objects.
		/// </summary>
		public Dictionary<string, DestinyStatus> Destinies = new Dictionary<string, DestinyStatus>();
		public List<string> Packs = new List<string>();
	}
	public class InstanceModel
	{
		public int ResetsNumber;
		public int DestinySelectionNum;
	}

	public class RacingResult
	{
		public Emotion HardEmotion;
		public Emotion WinEmotion;
		public int WinEmotionIndex;
	}
}
