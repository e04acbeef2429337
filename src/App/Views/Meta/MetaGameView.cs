/*
 * Drives the meta-game screen between races: it lays out the current event, the result of a
 * finished event, or the game's final, and turns bottom-menu presses into Ready or Back.
 * DrawMetaEvent is a coroutine that may first show an intro and wait, then draws the event image,
 * the easy emotion on the left, the hard one on the right and the stage counter.
 * DrawMetaEventResult fills only the center block, and DrawGameFinal hides all three. Each path
 * rebinds the shared BottomMenu, cross-fades the movie screen, recolors the trophy and raises a
 * matching view-model event, so OnInit must have run first.
 */
using System.Collections;
using App.Data;
using App.Models;
using Localization;
using Unity.Components.Events;
using Unity.Components.Scene;
using Unity.Components.UI;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace App.Views.Meta
{
	public class MetaGameView : BasicView
	{
		public WeakEvent Ready = new WeakEvent ();
		public WeakEvent Back = new WeakEvent ();

		[SceneBind ("History", true)]
		private HistoryView _history;
		[SceneBind ("MetaCounter")]
		private Text _metaCounter;

		[SceneBind ("KeyMomentDesc")]
		private Text _keyMomentDesc;
		[SceneBind ("RacingBriefSceen/TopBlock/DestinyText")]
		private Text _currentDestinyText;
		[SceneBind ("RacingBriefSceen/TopBlock/DestinyTextBack")]
		private Text _currentDestinyTextBack;
		[SceneBind ("RacingBriefSceen/TopBlock/Trophy")]
		private Image _trophy;
		/// <summary>
		/// Last type applied by UpdateTrophyColor, kept so that repeated calls with the same type
		/// can be skipped.
		/// </summary>
		private FinalType _trophyState;
		[SceneBind ("RacingBriefSceen/TopBlock/Trophy")]
		private Animator _trophyAnimator;

		[SceneBind ("RacingBriefSceen")]
		private Transform _racingBrief;
		[SceneBind ("RacingBriefSceen/Back")]
		private Transform _back;

		[SceneBind ("RacingBriefSceen/LeftBlock", true)]
		private MetaGameEmotionWidget _leftEmotion;
		[SceneBind ("RacingBriefSceen/RightBlock", true)]
		private MetaGameEmotionWidget _rightEmotion;
		[SceneBind ("RacingBriefSceen/CenterBlock", true)]
		private MetaGameEmotionWidget _centerEmotion;

		private BottomMenu _menu;

		[SceneBind(true)]
		private MovieScreenView _movieScreen;

		protected override void OnInit ()
		{
			base.OnInit ();
			SceneBindContainer.BindObjects (this);

			// The BottomMenu belongs to the controller and other views listen to it too.
			_menu = ActiveComponent._controller.BottomMenu;
			_leftEmotion.Init ();
			_rightEmotion.Init ();
			_centerEmotion.Init ();
			// Only DrawMetaEventResult enables the center block; it starts hidden, as do the back
			// destiny text and the history.
			_centerEmotion.Disable ();
			_currentDestinyTextBack.enabled = false;
			_currentDestinyText.text = string.Empty;
			_keyMomentDesc.text = string.Empty;

			_history.Init ();
			_history.Disable ();
			Children.Add (_history);

			_menu.OnSelected.AddListener (OnButtonPressed);
		}

		protected override void OnACEnabled ()
		{
			SwitchChildren (true);
		}

		private void OnButtonPressed (BottomMenuButton type)
		{
			// Other views share this menu, so presses are ignored unless this view is the enabled
			// one.
			if (!IsEnabled)
				return;

			if (type == BottomMenuButton.Start
			    || type == BottomMenuButton.Continue
			    || type == BottomMenuButton.Restart
			    || type == BottomMenuButton.EndTutorial) {
				this.Ready.Invoke ();
			} else if (type == BottomMenuButton.SelectOtherDest) {
				this.Back.Invoke ();
			}
		}

		private void ToFinalBtns ()
		{
			// The third slot holds EndTutorial in the tutorial and Restart otherwise; both raise
			// Ready.
			var startFinalBtn = Controllers.Logic.IsTutorial () ?
				BottomMenuButton.EndTutorial : BottomMenuButton.Restart;
			_menu.Rebind3DUI (BottomMenuButton.None,
				BottomMenuButton.None,
				startFinalBtn);
		}

		private void ToEventResultBtns ()
		{
			_menu.Rebind3DUI (BottomMenuButton.None,
				BottomMenuButton.None,
				BottomMenuButton.Continue);
		}

		private void ToMetaEventBtns (bool showIntro = false)
		{
			// On the very first tutorial launch the SelectOtherDest slot is left empty, so only Start
			// can be chosen.
			var firstBtn = Controllers.Logic.IsTutorial ()
			              && Controllers.Logic.IsFirstLaunchEver ()
				? BottomMenuButton.None : BottomMenuButton.SelectOtherDest;
			_menu.Rebind3DUI (firstBtn,
				BottomMenuButton.None,
				BottomMenuButton.Start);
		}

		private void HideButtons ()
		{
			_menu.Rebind3DUI (BottomMenuButton.None, BottomMenuButton.None, BottomMenuButton.None);
		}

		private void UpdateTrophyColor (FinalType finalType, bool forced = false)
		{
			// Unless forced, a call with the type already shown does nothing, so the star
			// animation and DestinyStarRedrawed fire only on a change.
			if (!forced && _trophyState == finalType)
				return;
			_trophyState = finalType;

			var colorsConfig = ActiveComponent._view.ColorsConfig;

			// Good is the fallback, so any type other than Bad or Vacant gets the good color.
			var color = colorsConfig.TrophyGoodColor;
			if (finalType == FinalType.Bad) {
				color = colorsConfig.TrophyBadColor;
			} else if (finalType == FinalType.Vacant) {
				color = colorsConfig.TrophyVacantColor;
			}

			_trophyAnimator.Play ("StarUpdate");
			// Fades over one second, following time scale, and includes the alpha channel.
			_trophy.CrossFadeColor (color, 1f, false, true);

			ActiveComponent._viewModel.DestinyStarRedrawed.Invoke ();
		}

		public void DrawGameFinal ()
		{
			string imageId = string.Empty;
			var textureFinalId = Controllers.Logic.GetFinalId (ActiveComponent._model.FinalDestiny.Data,
				ActiveComponent._model.Final);
			var bgTex = View.GetMetaEventStartImage (ActiveComponent._model.Stage.Event.Data);
			_movieScreen.DrawSwitch (bgTex, View.GetMetaGameFinalImage (textureFinalId, out imageId));
			ActiveComponent._viewModel.MetaImageDrawed.Invoke (imageId);

			var final = ActiveComponent._model.Final;
			var fd = ActiveComponent._model.FinalDestiny;
			// Picks the final destiny's ending text for the final type; an unmatched type leaves
			// the description empty.
			var fd_string = string.Empty;
			if (final == FinalType.Vacant) {
				fd_string = fd.Data.VacantFinal;
			} else if (final == FinalType.Good) {
				fd_string = fd.Data.GoodFinal;
			} else if (final == FinalType.Bad) {
				fd_string = fd.Data.BadFinal;
			}
			_keyMomentDesc.text = fd_string;

			_centerEmotion.Disable ();
			_rightEmotion.Disable ();
			_leftEmotion.Disable ();

			SetActive (_back.gameObject, false);

			// Counts stages with a racing result; fewer than the complexity set's stage count
			// means an early end, e.g. 2 raced of 5 shows "Early Final" and 5 of 5 shows "Final".
			var racedStages = 0;
			foreach (var stage in ActiveComponent._model.Stages) {
				if (stage.RacingResult != null)
					racedStages++;
			}
			_metaCounter.text = racedStages < ActiveComponent._model.ComplexitySet.Stages.Count
				? "Early Final"
				: "Final";
			_metaCounter.enabled = true;

			_history.Redraw ();

			UpdateTrophyColor (final);

			StartCoroutine (UpdateDestinyText (GetDestinyString (ActiveComponent._model.FinalDestiny.Data.TitleText), 1));

			ToFinalBtns ();

			ActiveComponent._viewModel.MetaFinalDrawed.Invoke ();
		}

		public void DrawMetaEventResult ()
		{
			var me = ActiveComponent._model.Stage.Event;
			var rd = ActiveComponent._model.Stage.ResultDestiny.Data;

			var texture = View.GetMetaEventStartImage (me.Data);
			string imageId = string.Empty;
			var targetTexture = View.GetMetaEventResultImage (ActiveComponent._model.Stage, out imageId);
			_movieScreen.DrawSwitch (texture, targetTexture);
			ActiveComponent._viewModel.MetaImageDrawed.Invoke (imageId);

			ToEventResultBtns ();

			// The outcome text depends on the winning emotion index and on whether the event was
			// vacant.
			_keyMomentDesc.text = Controllers.Logic.GetMetaEventOutText (me, me.WinEmotionIndex, me.isVacant);
			SetActive (_racingBrief.gameObject, true);

			_centerEmotion.Enable ();
			var emotion = ActiveComponent._model.Stage.RacingResult.WinEmotion;
			// The center block holds the emotion that won the race and the destiny it led to.
			_centerEmotion.Redraw (emotion, rd, true, false);
			SetActive (_back.gameObject, true);

			_leftEmotion.Disable ();
			_rightEmotion.Disable ();
			_metaCounter.enabled = true;

			UpdateTrophyColor (Controllers.Logic.GetEstimatedFinal ());

			StartCoroutine (UpdateDestinyText (GetDestinyString (rd.TitleText), 1));
			ActiveComponent._viewModel.MetaEventResultDrawed.Invoke ();
		}

		private string GetDestinyString (string dest)
		{
			// Produces rich text such as "Destiny: <color=#ffc076>Title</color>", tinting only the
			// title.
			return string.Format ("{0}: <color=#ffc076>{1}</color>", "Destiny", dest);
		}

		/// <summary>
		/// Must run as a coroutine; with ShowMetagameIntro set it shows the intro image and its
		/// localized text, with no buttons, for MetagameIntroLength seconds before drawing the
		/// event.
		/// </summary>
		public IEnumerator DrawMetaEvent ()
		{
			_history.Redraw ();

			var imageId = string.Empty;
			var showIntro = ActiveComponent._viewModel.ShowMetagameIntro;
			if (showIntro) {
				_metaCounter.enabled = false;
				SetActive (_racingBrief.gameObject, false);
				_movieScreen.Draw (View.GetMetaIntroImage (out imageId));
				ActiveComponent._viewModel.MetaImageDrawed.Invoke (imageId);
				_keyMomentDesc.text = TextResources.GetString (imageId);

				ActiveComponent._viewModel.MetaGameIntroDrawed.Invoke ();

				HideButtons ();
				yield return new WaitForSeconds (ActiveComponent._viewModel.MetagameIntroLength);
			}

			var stage = ActiveComponent._model.Stage;
			ToMetaEventBtns (showIntro);

			// Set directly, without the fade that UpdateDestinyText gives the other draw paths.
			_currentDestinyText.text = GetDestinyString (stage.StartDestiny.Data.TitleText);

			// Switches from whatever the movie screen drew last, which is the intro image when the
			// intro just ran.
			_movieScreen.DrawSwitchFromLast (View.GetMetaEventStartImage (stage.Event.Data, out imageId));
			ActiveComponent._viewModel.MetaImageDrawed.Invoke (imageId);

			_keyMomentDesc.text = stage.Event.Data.InText;

			SetActive (_racingBrief.gameObject, true);
			_centerEmotion.Disable ();
			_leftEmotion.Enable ();
			_rightEmotion.Enable ();

			SetActive (_back.gameObject, true);
			// Hidden when the complexity set has one stage; otherwise it reads e.g. "2/5", the
			// first number being the stages played so far.
			_metaCounter.enabled = ActiveComponent._model.ComplexitySet.Stages.Count > 1;

			_metaCounter.text = string.Format ("{0}/{1}", ActiveComponent._model.Stages.Count,
				ActiveComponent._model.ComplexitySet.Stages.Count);
			var em = Controllers.Logic.GetHardEmotion (stage);
			var hdest = Controllers.Logic.GetEmotionTargetDestiny (stage.Event.Data, em);
			_rightEmotion.Redraw (em, hdest, true, false);
			em = Controllers.Logic.GetEasyEmotion (stage);
			var edest = Controllers.Logic.GetEmotionTargetDestiny (stage.Event.Data, em);
			// The left block's last argument is true only when the easy and hard emotions lead to
			// different destinies.
			_leftEmotion.Redraw (em, edest, false, edest != hdest);

			// Forced on the first stage so the trophy is drawn even if the stored type already
			// matches the estimate.
			UpdateTrophyColor (Controllers.Logic.GetEstimatedFinal (), ActiveComponent._model.Stages.Count == 1);

			ActiveComponent._viewModel.MetaEventDrawed.Invoke ();
		}

		/// <summary>
		/// The back text takes the old string and fades from 1 to 0 while the front text gets the
		/// new one and fades from 0 to 1, both over time seconds; the back fade ignores time scale
		/// and the front does not, and the back text is disabled once the wait ends.
		/// </summary>
		private IEnumerator UpdateDestinyText (string text, float time)
		{
			_currentDestinyTextBack.text = _currentDestinyText.text;
			_currentDestinyTextBack.enabled = true;

			_currentDestinyText.text = text;
			_currentDestinyText.CrossFadeAlpha (0, 0, false);
			_currentDestinyText.CrossFadeAlpha (1, time, false);
			// The back text was left faded out by the previous change, so it is shown again first.
			_currentDestinyTextBack.CrossFadeAlpha (1, 0, true);
			_currentDestinyTextBack.CrossFadeAlpha (0, time, true);

			yield return new WaitForSeconds (time);

			_currentDestinyTextBack.enabled = false;
		}
	}
}
