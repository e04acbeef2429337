/*
 * Plain configuration records, many of which StaticData gathers into lists and lookups: items,
 * complexity sets, texts and dialogs, assistant actions, settings, meta events, stages, ranges and
 * racing configs. Most types only carry fields; two compute values. RacingObjectDistribution.Fill
 * turns its percentage fields into a fraction table keyed by RacingObjectType, and
 * RacingConfig.Lerp blends two racing configs into a new one. Dialog derives from Text so that
 * dialogs can share the text lookup.
 */
using System;
using System.Collections.Generic;
using Unity.Components.Scene;
using UnityEngine;

namespace App.Data
{
	public class MetaObjectPoolItem
	{
		public MetaObjectType Type;
	}

	public class MetaObjectData
	{
		public MetaObjectType Type;
		public string Name;
		public string Description;
		public int Cost;
		public int K1;
		public string ItemTypes;
		public List<ItemData> Items;
	}

	public class ItemData
	{
		public ItemType Type;
		public string Name;
		public string DescriptionGame;
		public string DescriptionFiction;
		public float Value1;
		public float Value2;
		public float Value3;
		public int PointsCost;
		public int TimeCost;
	}

	public class CarouselItem
	{
		public CarouselType Type;
		public string Slides;
		public bool IsCycled;
		public bool ShowPageNumber;
		public string ButtonText;
	}

	public class ScoreItem
	{
		public int Score;
		public float Value;
	}

	[System.Serializable]
	public class RacingObjectDistribution
	{
		public string Name;
		/// <summary>
		/// The five default percentages sum to 100, so Fill yields fractions summing to 1.0 when
		/// every one of these fields maps to an enum member.
		/// </summary>
		public float LinearBonus = 15;
		public float RadialBonus = 15;
		public float EmptySpace = 15;
		public float VirusGates = 20;
		public float SpeedBonus = 35;

		/// <summary>
		/// Not serialized, so the table holds only what Fill puts in it.
		/// </summary>
		[System.NonSerialized]
		Dictionary<RacingObjectType, float> _values = new Dictionary<RacingObjectType, float>();
		
		public Dictionary<RacingObjectType, float> Values
		{
			get { return _values; }
		}


		/// <summary>
		/// Reflects over every public field of the type. A field whose name parses
		/// case-insensitively as a RacingObjectType member adds its value divided by 100; for
		/// example, SpeedBonus 35 gives 0.35 when that member exists. Fields whose names don't
		/// parse are skipped, and Name is one of them unless the enum has such a member.
		/// </summary>
		public void Fill()
		{
			// Clearing first lets Fill run again without Add throwing on keys that are already
			// present.
			Values.Clear();
			foreach (var f in typeof(RacingObjectDistribution).GetFields())
			{
				var type = RacingObjectType.None;
				var parseFailed = false;
				try
				{
					type = (RacingObjectType) Enum.Parse(typeof(RacingObjectType), f.Name, true);
				}
				catch
				{
					parseFailed = true;
				}

				if (!parseFailed)
				{
					Values.Add(type,(float)f.GetValue(this)/100f);
				}
			}
		}
	}

	public class ComplexitySet
	{
		public Complexity Complexity;
		public int VacantCountForGameOver;
		public string VacantDestinyId;
		public float HardEmotionDScore;
		public float EasyEmotionDScore;
		public List<string> Stages = new List<string>();
	}

	/// <summary>
	/// очки опыта
	/// </summary>
	public class ProgressItem
	{
		public int Key;
		public float Value;
	}

	public class Text
	{
		public string Id;
		public string en;

		public Text()
		{
		}

		public Text(string id, string value)
		{
			Id = id;
			en = value;
		}
	}

	/// <summary>
	/// внутриигровое действие (в зависимости от состояния игры и тд)
	/// </summary>
	public class AssistantAction
	{
		public AssistantEvent Event;
		public AssistantExecutionType ExecType = AssistantExecutionType.Always;
		public string StartId;
		public string EndId;
		public DialogSequenceType PlayType;
		public DialogSequenceFreq PlayFreq;
		public bool BigCooldown;
		public float Value;
	}

	/// <summary>
	/// Deriving from Text lets StaticData store dialogs in the same id-to-Text table as plain
	/// texts.
	/// </summary>
	public class Dialog : Text
	{
		public bool NoSound;
		public float Duration = 1f;
	}
	
	/// <summary>
	/// конфигурация настроек
	/// </summary>
	public class Settings
	{
		//задержка на всех диалогах
		public float OnCharDialogDuration;
		
		//задержка перед перезапуском игры
		public float PauseBeforeRestart;
		
		public float NeuronsActivationTime;
		public float GrelkaActivationTime;

		public float DialogSoundsBreakLength = 0.2f; //Pauza between sounds 
		
		//включаем CriticalPoint если один из типов эмоций меньше этого значения
		public float CriticalRacingPoint;

		public string TutorialDestinyId;
		public int DroppersToGameOver;
	}

	/// <summary>
	/// метаигровая функция призыв/диалоги
	/// </summary>
	public class MetaEventData
	{
		public string Id;
		public string Title;
		public string InText;
		public string OutText1;
		public string OutText2;
		public string OutTextVacant;
		public string Result1;
		public string Result2;
		/// <summary>
		/// все возможные эмоции (обычно две)
		/// </summary>
		public List<Emotion> Emotions;
		
		/// <summary>
		/// все возможные судьбы для призыва
		/// </summary>
		public List<string> RollDestinies;
		
		/// <summary>
		/// все возможные стадии
		/// </summary>
		public List<string> RollStages;
	}

	public class StatValuePair
	{
		public string Stat;
		public float Value;
	}

	/// <summary>
	/// стадия метаигры
	/// </summary>
	public class StageData
	{
		public string Id;
		public bool VacantIsGameOver;
	}
	
	public class RangeData
	{
		public float Min;
		public float Max;

		/// <summary>
		/// Both bounds are inclusive: with Min 0 and Max 1, Contains(1) is true. If Min exceeds
		/// Max, no value is contained.
		/// </summary>
		public bool Contains(float val)
		{
			return val >= Min && val <= Max;
		}
	}

	[System.Serializable]
	public class RacingConfig
	{
		public string Id;
		public float Speed;
		public int SegmentCount;
		public float NumS;
		public float NumD;
		public float NumN;
		public float NumDroppers;
		public float NumChains;
		public float NumFunky;
		public float NumGrelkas;
		public int NumSpecialSegments;
		public int EasyLow;
		public int EasyHigh;
		public int HardLow;
		public int HardHigh;

		/// <summary>
		/// Speed and the float Num rates are interpolated with Mathf.Lerp, which clamps t to 0..1.
		/// SegmentCount, NumSpecialSegments and the easy and hard bounds are copied from start
		/// unchanged. Example: Speed 10 to 20 at t 0.25 gives 12.5. The new Id names both source
		/// ids and t.
		/// </summary>
		public static RacingConfig Lerp(RacingConfig start, RacingConfig end, float t)
		{
			return new RacingConfig
			{
				Id = string.Format("{0}->{1} at {2}", start.Id, end.Id, t),
				Speed = Mathf.Lerp(start.Speed, end.Speed, t),
				SegmentCount = start.SegmentCount,
				EasyLow = start.EasyLow,
				EasyHigh = start.EasyHigh,
				HardLow = start.HardLow,
				HardHigh = start.HardHigh,
				NumSpecialSegments = start.NumSpecialSegments,
				NumS = Mathf.Lerp(start.NumS, end.NumS, t),
				NumD = Mathf.Lerp(start.NumD, end.NumD, t),
				NumN = Mathf.Lerp(start.NumN, end.NumN, t),
				NumDroppers = Mathf.Lerp(start.NumDroppers, end.NumDroppers, t),
				NumChains = Mathf.Lerp(start.NumChains, end.NumChains, t),
				NumFunky = Mathf.Lerp(start.NumFunky, end.NumFunky, t),
				NumGrelkas = Mathf.Lerp(start.NumGrelkas, end.NumGrelkas, t)
			};
		}
	}
}
