/*
 * Racing panel for one emotion: it shows the remaining dopamine, serotonin and noradrenaline
 * counts and offers a confirm button once the emotion is collected. Redraw stores the emotion and
 * reads the racing model, and the confirm button raises EmotionConfirmed with that stored emotion.
 * The embedded widget shows the icon and destiny preview, and its preview icon is linked as the
 * confirm button's hover.
 */
using App.Data;
using App.Views;
using Unity.Components.Events;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

public class RacingEmotionView : BasicView
{
	public WeakEvent<Emotion> EmotionConfirmed = new WeakEvent<Emotion> ();

	[SceneBind ("EndRacingButton")]
	private Transform _endRacingButtonGroup;
	[SceneBind ("EndRacingButton/Text")]
	private Text _endRacingButtonText;
	[SceneBind ("EndRacingButton/Button", true)]
	private TargetedUI _endRacingButton;

	[SceneBind ("EmotionWidget", true)]
	private RacingEmotionWidget _emotionWidget;

	[SceneBind ("DisableOverlay")]
	private Transform _disableOverlay;

	[SceneBind ("D/Text")]
	private Text _dText;
	[SceneBind ("S/Text")]
	private Text _sText;
	[SceneBind ("N/Text")]
	private Text _nText;
	[SceneBind ("D/Check")]
	private Image _dCheck;
	[SceneBind ("S/Check")]
	private Image _sCheck;
	[SceneBind ("N/Check")]
	private Image _nCheck;

	[SceneBind ("D")]
	private Transform _d;
	[SceneBind ("S")]
	private Transform _s;
	[SceneBind ("N")]
	private Transform _n;

	private Emotion _em;
	private bool _fullView;

	public void Init (bool right)
	{
		base.Init ();
		SceneBindContainer.BindObjects (this, transform);
		_emotionWidget.Init (right);

		_endRacingButton.Init ();
		_endRacingButton.AimTarget.ActivationDuration = 3;
		// The lambda reads _em at activation, so it confirms whichever emotion the latest Redraw
		// set.
		_endRacingButton.OnActivated.AddListener (s => EmotionConfirmed.Invoke (_em));
		_endRacingButton.AimTarget.LinkedAimHover = _emotionWidget.EmotionPreviewIcon;
		_endRacingButton.AimTarget.ActivationStarted.AddListener (ActiveComponent._viewModel.ConfirmEmotionHovered.Invoke);
	}

	public void SwitchFullView (bool enabled)
	{
		_fullView = enabled;

		// The compact view shows the overlay and hides the three counters.
		TrySetActive (_disableOverlay, !_fullView);
		SetActive (_s, _fullView);
		SetActive (_d, _fullView);
		SetActive (_n, _fullView);
	}

	public void ShowBrief ()
	{
		_emotionWidget.ShowBrief ();
	}

	public void Redraw (Emotion em)
	{
		_em = em;

		var rm = ActiveComponent._model.Racing;

		var ser = rm.SerotoninLeft;
		var dop = rm.DopamineLeft;
		var nor = rm.NoradrenalineLeft;

		// Counters refresh only in full view; a count of 0 hides the number and shows the check,
		// while e.g. 3 remaining shows "3".
		if (_fullView) {

			_dText.text = dop.ToString ();
			_dText.enabled = dop != 0;
			_dCheck.enabled = dop == 0;
			_sText.text = ser.ToString ();
			_sText.enabled = ser != 0;
			_sCheck.enabled = ser == 0;
			_nText.text = nor.ToString ();
			_nText.enabled = nor != 0;
			_nCheck.enabled = nor == 0;
		}

		// The confirm group appears only when this emotion is in the collected set.
		var avail = rm.Collected.Contains (_em);

		SetActive (_endRacingButtonGroup, avail);
		if (avail)
			_endRacingButtonText.text = "Confirm\n" + _em.ToString ();
		
		_emotionWidget.Redraw (_em, avail, ActiveComponent._view.GetEmotionIcon (_em),
			ActiveComponent._model.Racing.HardEmotion == _em);
	}
}
