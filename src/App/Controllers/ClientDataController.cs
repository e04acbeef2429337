/*
 * Persists a PersistentModel as one JSON string in PlayerPrefs under a fixed key. Save serializes
 * the model and flushes it to storage. Load returns null when the key is absent or deserialization
 * throws, so callers must handle null.
 */
using UnityEngine;
using App.Models;
using Newtonsoft.Json;

namespace App.Controllers
{
	public class ClientDataController
	{
		private const string APP_KEY = "NIVALVR_R4_KEY";

		public static PersistentModel Load()
		{
			if (UnityEngine.PlayerPrefs.HasKey(APP_KEY))
			{
				var json = UnityEngine.PlayerPrefs.GetString(APP_KEY);

				try
				{
					Log.Debug("loaded: {0}", json);
					return JsonConvert.DeserializeObject<PersistentModel>(json, GlobalSettings.SerializerSettings);
				}
				catch
				{
					Log.Warning("unable to read persistent data");
				}
			}	
			
			Log.Debug("unable to load persistent data");
			return null;
		}

		public static void Save(PersistentModel data)
		{
			// A null model is ignored and leaves the stored value unchanged.
			if (data != null)
			{
				var str = JsonConvert.SerializeObject(data, Formatting.None, GlobalSettings.SerializerSettings);
				Log.Debug("saved: {0}", str);
				UnityEngine.PlayerPrefs.SetString(APP_KEY, str);
				UnityEngine.PlayerPrefs.Save();
			}
		}
	}
}
