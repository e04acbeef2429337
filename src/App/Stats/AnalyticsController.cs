/*
 * Sends custom analytics events. On init it sets the user id to the device identifier and reports
 * launch number, gamepad presence, device and graphics details and version. It then subscribes to
 * model and view-model events, so race results, finals, interrupted sessions, purchases, destiny
 * choices and the first hand detection are reported as they happen. Each event carries no
 * parameters, a single "value" parameter or a dictionary built by the handler.
 */
using System.Collections.Generic;
using UnityEngine;
using App.Controllers;
using App.Data;
using App.Models;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;


namespace App.Stats
{
    public class AnalyticsController : ActiveComponent
    {
		private const string VALUE = "value";
		/// <summary>
		/// Set on the first report of a present hand, so HandPresented is sent at most once for
		/// this component's lifetime.
		/// </summary>
		private bool _handWasRegistred = false;

        protected override void OnInit()
        {
			Analytics.SetUserId(SystemInfo.deviceUniqueIdentifier);

			Log.Debug("deviceUniqueIdentifier={0}", SystemInfo.deviceUniqueIdentifier);

			Fire("LaunchNumber", _model.PersistentModel.LaunchNumber);
			
			if (InputController.IsGamepad())
				Fire("GamepadPresented");
			
			Dictionary<string, object> deviceArgs = new Dictionary<string, object>();
			deviceArgs.Add("deviceModel", SystemInfo.deviceModel);
			deviceArgs.Add("graphicsDeviceName", SystemInfo.graphicsDeviceName);
			deviceArgs.Add("graphicsDeviceVendor", SystemInfo.graphicsDeviceVendor);
			deviceArgs.Add("graphicsMemorySize", SystemInfo.graphicsMemorySize);
			
			Fire("device", deviceArgs);
			
			Fire(string.Format("Version:{0}", Program.Instance.Version.ToString()));
			
			_model.RacingResultCalculated.AddListener(OnRacingResultCalculated);
			_model.FinalCalculated.AddListener(OnFinalCalculated);	
			_model.SessionInterrupted.AddListener(OnSessionInterrupted);
			_viewModel.PurchaseButtonClicked.AddListener(()=>Fire("PurchaseButtonClicked"));
			_model.PurchaseEnded.AddListener((int v)=>Fire("PurchaseEnded", v));
			_model.PurchaseStarted.AddListener(()=>Fire("PurchaseStarted"));
			_model.StartDestinySelected.AddListener((DestinyData d)=>Fire("DestinySelected", d.Id));

			_viewModel.HandChanged.AddListener(OnHandChanged);
        }

		void OnHandChanged()
		{
			if (_handWasRegistred)
				return;

			if (_viewModel.IsHandPresented)
			{				
				_handWasRegistred = true;
				Fire("HandPresented");
			}
		}

		/// <summary>
		/// A vacant win reports TutorialVacant in the tutorial and otherwise Vacant with the stage
		/// count. A non-vacant win that is not hard reports EasyEmotion, and a hard win sends
		/// nothing.
		/// </summary>
		void OnRacingResultCalculated(RacingResult r)
		{
			if (Logic.IsVacantWin(r))
			{
				if (Logic.IsTutorial())
					Fire("TutorialVacant");
				else
					Fire("Vacant", _model.Stages.Count);
			}
			else if(!Logic.IsHardWin(r))
				Fire("EasyEmotion", _model.Stages.Count);
		}

		void OnSessionInterrupted()
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("stagesCount", _model.Stages.Count);
			args.Add("startDestiny", _model.StartDestiny.Id);
			args.Add("lastDestiny", _model.Stage.StartDestiny.Data.Id);
			args.Add("currentFinal", Logic.GetEstimatedFinal());

			Fire("SessionInterrupted", args);
		}

		void OnFinalCalculated(FinalType type)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("destiny", _model.FinalDestiny.Data.Id);
			args.Add("type", type.ToString());

			Fire("Final", args);
		}



		void OnApplicationQuit()
		{
			Fire("QuitTime", Time.realtimeSinceStartup);
		}

		/// <summary>
		/// A non-null value is wrapped in a one-entry dictionary keyed by vname, which is "value"
		/// by default, and a null value sends the event with no parameters. For example,
		/// Fire("PurchaseEnded", 2) sends {value: 2}.
		/// </summary>
		static void Fire(string name, object value = null, string vname = VALUE)
		{
			if (value != null)
			{
				Dictionary<string, object> stats = new Dictionary<string, object>();
				stats.Add(vname, value);

				Analytics.CustomEvent(name, stats);
			}
			else
			{
				Analytics.CustomEvent(name, null);
			}
		}

		/// <summary>
		/// Chosen over the object overload when a dictionary is passed, so its entries become the
		/// event parameters directly.
		/// </summary>
		static void Fire(string name, Dictionary<string, object> arg)
		{
			Analytics.CustomEvent(name, arg);
		}
	}
}
