using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Data;
using Unity.Tools;
using Unity.Components.SoundsManager;
using Unity.Components.SoundsManager.Tools;
using Unity.Components;


namespace App.Controllers
{
	//Не задевайте переменные класса!!! не меняйте поля классов данных!
	public class DialogsController : ActiveComponent
	{
		/// <summary>
		/// _isPlaying and _isInterrupted are the only link between overlapping PlayFromToDialogs
		/// coroutines.
		/// </summary>
		private bool                                 _isInterrupted;
		private bool                                 _showDialogs;
		private bool                                 _isPlaying;
		private List<Dialog>                      _dialogs;
		private Dictionary<string, Dialog> _dialogsTable = new Dictionary<string, Dialog>();

		public bool IsPlaying{
			get{return _isPlaying;}
		}

		protected override void OnInit()
		{
			_dialogs = ActiveComponent._staticData.Dialogs;
			
			if(_dialogs != null)
			{
				foreach (Dialog d in _dialogs)
				{
					// With duplicate ids the first dialog wins; later ones are reached only
					// through the list order.
					if(!_dialogsTable.ContainsKey(d.Id))
					{
						_dialogsTable.Add(d.Id, d);
					}
				}
			}
			
			ActiveComponent._viewModel.DialogsIsOnChanged.AddListener(OnSettingsChanged);
			// Called once here so _showDialogs starts from the current setting.
			OnSettingsChanged();
			
			Log.Debug("dialogs inited");
		}
		
		//    [DOCS:skip]
		//    <summary>
		//    Трай ту интерраптед  - он прерывает только то что играет сейчас!
		//    </summary>
		 
		public void TryToInterrupt()
		{
			if(_isPlaying){
				// Only raises a flag that the running sequence checks each frame; when idle it
				// does nothing, so the next dialog is not cancelled early.
				_isInterrupted = true;
			}
		}
		//    [DOCS:skip]
		//    <summary>
		//    Плей диалог
		//    </summary>
		//    <returns>The dialog.</returns>
		//    <param name="dialog">Dialog.</param>
		 
		public IEnumerator PlayDialog(App.Data.Dialog dialog)
		{
			return PlayFromToDialogs(dialog, null, DialogSequenceType.PlayFull);
		}
		//    [DOCS:skip]
		//    <summary>
		//    Плей фром ту диалогс
		//    </summary>
		//    <returns>The from to dialogs.</returns>
		//    <param name="from">From.</param>
		//    <param name="to">To.</param>
		 
		public IEnumerator PlayFromToDialogs(string from, string to)
		{
			return PlayFromToDialogs(from, to, DialogSequenceType.PlayFull);
		}
		
		//    [DOCS:skip]
		//    <summary>
		//    Проигрывание Диалогов
		//    </summary>
		//    <returns>The from to dialogs.</returns>
		//    <param name="from">From.</param>
		//    <param name="to">To.</param>
		//    <param name="type">Type.</param>
		 
		public IEnumerator PlayFromToDialogs(string from, string to, DialogSequenceType type)
		{
			Dialog fromDialog = null;
			Dialog toDialog = null;

			// from and to must not be null, since a Dictionary lookup throws on a null key.
			_dialogsTable.TryGetValue(from, out fromDialog);
			_dialogsTable.TryGetValue(to, out toDialog);

			Log.Debug("playing dialogs '{0}' -> '{1}'", from, to);

			if(fromDialog == null)
			{
				// An unknown id becomes a bare Dialog holding only the Id, so it plays as the
				// single clip "Dialogs/<id>".
				fromDialog = new Dialog();
				fromDialog.Id = from;
				
				Log.Debug("dialog {0} not found, so trying to use it as single sound ref", from);
			}
			
			return PlayFromToDialogs(fromDialog, toDialog, type);
		}
		
		//    [DOCS:skip]
		//    <summary>
		//    Проигрывание Диалогов
		//    </summary>
		//    <returns>The from to dialogs.</returns>
		//    <param name="from">From.</param>
		//    <param name="to">To.</param>
		//    <param name="type">Type.</param>
		 
		public IEnumerator PlayFromToDialogs(App.Data.Dialog from, App.Data.Dialog to, DialogSequenceType type)
		{
			//если не нужно показывать то и не нужно показывать
			if(!_showDialogs)
			{
				Log.Debug("skipping dialogs");
				yield break;
			}
			
			//если проигрываем диалог прерываем проигрывание диалога не изменяя состояния в не контроллера
			if(_isPlaying)
			{
				Log.Debug("dialog controller is busy, waiting for interrupting");
				// A new call stops the running sequence and waits until that one clears _isPlaying
				// before taking over.
				_isInterrupted = true;
				
				do{
					yield return new WaitForEndOfFrame();
				}while(_isPlaying);

				Log.Debug("dialog controller interrupted");
			}

			// Cleared only after the old sequence has ended, so its interrupt does not cancel this
			// one.
			_isInterrupted = false;
			_isPlaying = true;
            
			int fi = _dialogs.IndexOf(from);
			int ti = _dialogs.IndexOf(to);
			
			// Example: from at 3 and to missing (-1) or earlier gives ti 3, so only from plays.
			ti = Mathf.Max(fi, ti);//нужно чтобы to было больше from
			ti = Mathf.Min(ti, _dialogs.Count-1);//и меньше конца списка
			
			if(type == DialogSequenceType.PlayRandomOne)
			{
				// The int Random.Range excludes its upper bound, hence ti+1.
				fi = Random.Range(fi, ti+1);
				ti = fi;
			}
			
			bool textless = false;
			
			//если нас нет в начальном сиквенсе (-1, ссылка по ID);
			if(fi < 0)
			{
				// A dialog not in the list plays once on its own and does not set CurrentDialog.
				textless = true;
				fi = 0;
				ti = fi;

				Log.Debug("unable to find start dialog {0}, playing as single", from);
			}
			
			int i = fi;
			while(i <= ti)
			{
				Dialog currentDialog;
				
				//если из диалоговой системы - берем данные из нее
				if(textless)
				{
					currentDialog = from;
				}
				else
				{
					currentDialog = _dialogs[i];
					ActiveComponent._viewModel.CurrentDialog = currentDialog;
				}

				//если звука нет - то хотя бы показываем текст диалога определенное время
				IAudioSourceController clip = null; 
				
				//если у диалога установлен режим "без звука" то не воспроизводим
				if(!currentDialog.NoSound)
				{
					clip = Sound.PlayVoice(DialogVoicePath(currentDialog));
				}
				
				if(clip == null)
				{
					// With no clip and Duration 0 the text stays until it is interrupted.
					if(currentDialog.Duration == 0)
					{
						yield return StartCoroutine(WaitForInterruption());
					}
					else
					{
						yield return StartCoroutine(Wait(currentDialog.Duration));
					}

					// An interrupt ends the whole sequence here too.
					if(_isInterrupted)
					{
						break;
					}
				}
				else
				{
                    //полный цикл проигрывания отдельного диалога!!
					do
					{
						// Keeps waiting while sound is paused, so a pause does not move on to the
						// next dialog.
						yield return new WaitForEndOfFrame();
						
						if(_isInterrupted)
						{
							// The fade lasts 0.8 s but only 0.4 s is waited before leaving.
							clip.FadeOut(SoundConfig.FadeOut);
							yield return new WaitForSeconds(0.4f);
							
							Log.Debug("dialog {0} was interrupted", currentDialog.Id);
							break;
						}
					}while(clip.Player.isPlaying || Sound.IsPaused);

                    //выходим из проигрывания сиквенса
					if(_isInterrupted)
					{
						// An interrupt ends the whole sequence, not only the current dialog.
						break;
					}

					//если диалог был проигран без интеррапта
					yield return StartCoroutine(Wait(ActiveComponent._staticData.Settings.DialogSoundsBreakLength));
				}

				i++;
			}

			Log.Debug("dialogs sequence ended");

			ActiveComponent._viewModel.CurrentDialog = null;
			_isPlaying = false;
			
			yield break;
		}
		
		private IEnumerator Wait(float time)
		{
			float t = 0;
			do
			{
				yield return new WaitForEndOfFrame();
				// Counts scaled time, so with timeScale 0 only an interrupt ends the wait.
				t += Time.deltaTime;
				
				if(_isInterrupted)
				{
					yield break;
				}
			}while(time > t);
		}
		
		private IEnumerator WaitForInterruption()
		{
			do
			{
				yield return new WaitForEndOfFrame();
			}while(!_isInterrupted);
		}
		
		private string DialogVoicePath(Dialog dialog)
		{
			if(dialog == null){return string.Empty;}
			return "Dialogs/" + dialog.Id;
		}
		
		#region handle events

		private void OnSettingsChanged()
		{
			_showDialogs = ActiveComponent._viewModel.DialogsIsOn;
		}
		
		#endregion
	}
}
