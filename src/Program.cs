using System.IO;
using App.Controllers;
using App.Data;
using App.Models;
using App.Views;
using Localization;
using Newtonsoft.Json;
using Unity.Components.Scene;
using UnityEngine;

/// <summary>
/// Starts the game from the scene "loading": loads the config, the static data and the saved
/// progress, makes the model, then starts the view and the controller. Survives scene loads.
/// </summary>
public class Program : ActiveComponent
{
	public static Program Instance { get; private set; }
	public string Version = "1.0";

	private void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		var staticData = LoadStaticData();
		TextResources.Init(staticData);

		var model = new Model();
		model.PersistentModel = ClientDataController.Load() ?? new PersistentModel();
		// Counted once per start, so only the first launch leads into the tutorial.
		model.PersistentModel.LaunchNumber++;
		ClientDataController.Save(model.PersistentModel);

		// The view needs the statics while it inits, and the controller needs the inited view.
		var view = Scene.GetOrCreate<View>(gameObject);
		var controller = Scene.GetOrCreate<Controller>(gameObject);
		View.Head = Camera.main.transform;
		InitGeneralComponents(model, controller, view, new ViewModel(), staticData);
		view.Init();
		controller.Init();
		controller.Run();
	}

	/// <summary>
	/// Reads the config and the static data it names, with the lookup tables built.
	/// </summary>
	public static StaticData LoadStaticData()
	{
		var config = Load<Config>(Path.ChangeExtension(GlobalSettings.CONFIG_FILE, null)) ?? new Config();
		var data = Load<StaticData>(config.StaticDataPath);
		data.Config = config;
		data.UpdateDataFormat();
		return data;
	}

	private static T Load<T>(string resource) where T : class
	{
		var asset = Resources.Load<TextAsset>(resource);
		return asset == null ? null : JsonConvert.DeserializeObject<T>(asset.text, GlobalSettings.SerializerSettings);
	}
}
