/*
 * Holds all loaded configuration lists and derives lookup tables from them. UpdateDataFormat
 * builds the id and type tables once, and it must run before GetAssistantAction, because only
 * UpdateDataFormat creates that method's table. Text and dialog tables are instead built lazily on
 * the first TryGetText or TryGetDialog call, with lowercased ids so that lookups ignore case.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Unity.Components.Scene;

namespace App.Data
{
	public class StaticData
	{
		public Config Config;
		public List<Text> Texts = new List<Text>();
		public Settings Settings;
		public List<MetaEventData> Events;
		public List<StageData> Stages;
		public List<DestinyData> Destinies;
		public List<ComplexitySet> ComplexitySets;
		public List<Dialog> Dialogs;
		public List<AssistantAction> Assistant;
		public List<RacingConfig> RacingConfigs;
		public List<EmotionData> Emotions;
		bool _textsInited = false;
		Dictionary<string, Text> _texts = null;
		private Dictionary<AssistantEvent, AssistantAction> _assitantData;

		public Dictionary<string, StageData> StagesById = new Dictionary<string, StageData>();
		public Dictionary<string, MetaEventData> EventsById = new Dictionary<string, MetaEventData>();
		public Dictionary<string, DestinyData> DestiniesById = new Dictionary<string, DestinyData>();
		public Dictionary<string, RacingConfig> RacingConfigsById = new Dictionary<string, RacingConfig>();
		public List<RacingConfig> SpecialRacingConfigs = new List<RacingConfig>();
		public Dictionary<Emotion, EmotionData> EmotionsByType = new Dictionary<Emotion, EmotionData>();
		public List<string> StartDestinies = new List<string>();
		/// <summary>
		/// Maps each destiny id to the ids of the events that can roll it; every destiny starts
		/// with an empty set.
		/// </summary>
		public Dictionary<string, HashSet<string>> EventsByDestinies = new Dictionary<string, HashSet<string>>();

		private Dictionary<string, Dialog> _dialogs;
		
		/// <summary>
		/// Emotions, Destinies, Stages and Assistant must be non-null and are filled with Add, so a
		/// repeated key throws. Events may be null, and events and racing configs use TryAdd
		/// instead.
		/// </summary>
		public void UpdateDataFormat()
		{
			foreach (var e in Emotions)
			{
				EmotionsByType.Add(e.Emotion, e);
			}
			// Destinies are indexed before events so that each event's RollDestinies can be
			// checked against EventsByDestinies.
			foreach (var d in Destinies)
			{
				DestiniesById.Add(d.Id, d);
				EventsByDestinies.TryAdd(d.Id, new HashSet<string>());
				if (d.Start)
				{
					StartDestinies.Add(d.Id);
				}
			}
			if (Events != null)
			{
				foreach (var e in Events)
				{
					EventsById.TryAdd(e.Id, e);
					foreach (var d in e.RollDestinies)
					{
						if (!EventsByDestinies.ContainsKey(d))
						{
							// An unknown destiny id is logged and skipped, so the tables below are
							// still built.
							Log.Error("unknown destiny {0} in event {1}", d, e.Id);
							continue;
						}
						EventsByDestinies[d].TryAdd(e.Id);
					}
				}
			}
			foreach (var s in Stages)
			{
				StagesById.Add(s.Id,s);
			}
			_assitantData = new Dictionary<AssistantEvent, AssistantAction>();
			foreach (var a in this.Assistant)
			{
				_assitantData.Add(a.Event, a);
			}

			foreach (var r in RacingConfigs)
			{
				RacingConfigsById.TryAdd(r.Id, r);
				// This is a case-sensitive substring match: an Id like RaceSpecial1 lands in
				// SpecialRacingConfigs and also stays in RacingConfigsById.
				if (r.Id.Contains("Special"))
				{
					SpecialRacingConfigs.Add(r);
				}
			}
		}

		public void LoadDataFromScene()
		{
		}
		
		/// <summary>
		/// Linear scan that returns the first set with the given complexity, or null when none
		/// matches.
		/// </summary>
		public ComplexitySet GetSet(Complexity c)
		{
			foreach (var s in ComplexitySets)
			{
				if(s.Complexity==c)
					return s;
			}
			return null;
		}


		private void TryInitTexts()
		{
			if (_textsInited)
				return;
			// The flag is set before the tables are built, so building happens at most once per
			// instance.
			_textsInited = true;
			_texts = new Dictionary<string, Text>();
			foreach (var t in Texts)
			{
				var key = t.Id.ToLowerInvariant();
				var r = _texts.TryAdd(key, t);
				if (!r)
				{
					Log.Warning("texts: collision {0}",key);
				}
			}
			// Dialogs are added after texts, so an id shared with a text is reported as a dialogs
			// collision.
			foreach (var d in Dialogs)
			{
				var key = d.Id.ToLowerInvariant();
				var r = _texts.TryAdd(key, d);
				if (!r)
				{
					Log.Warning("dialogs: collision {0}",key);
				}
			}
		}

		public bool TryGetText(string key, out Text value)
		{
			TryInitTexts();
			value = null;
			if (Texts == null)
				return false;
			// Keys are compared in lowercase. A miss logs a warning and returns false with value
			// set to null.
			var k = key.ToLowerInvariant();
			var result = _texts.TryGetValue(k,out value);
			if (!result)
			{
				Log.Warning("text '{0}' not found",k);
			}

			return result;
		}
		
		public bool TryGetDialog(string id, out Dialog dialog)
		{
			// This cache holds only Dialogs and keeps the first dialog for each lowercased id.
			// Unlike TryGetText, it logs nothing on a miss.
			if (_dialogs == null)
			{
				_dialogs = new Dictionary<string, Dialog>();
				foreach (var d in Dialogs)
				{
					var key = d.Id.ToLowerInvariant();
					if (!_dialogs.ContainsKey(key))
					{
						_dialogs.Add(key,d);	
					}
				}
			}

			return _dialogs.TryGetValue(id.ToLowerInvariant(), out dialog);
		}

		public AssistantAction GetAssistantAction(AssistantEvent ev)
		{
			AssistantAction action;
			if (_assitantData.TryGetValue(ev, out action))
			{
				return action;
			}

			return null;
		}
	}
}
