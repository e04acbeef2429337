/*
 * Shows a race result as the emotion's icon plus a line with the emotion's name and, in
 * parentheses, the title of the destiny it led to.
 */
using App.Data;
using App.Views;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

public class RacingResultView : BasicView
{
	[SceneBind ("EmotionIcon")]
	private Image _emotionIcon;
	[SceneBind ("EmotionText")]
	private Text _emotionText;

	protected override void OnInit ()
	{
		SceneBindContainer.BindObjects (this);
	}

	public void Redraw (Emotion em, DestinyData resultDest)
	{
		_emotionText.text = string.Format ("{0} ({1})", em.ToString (), resultDest.TitleText);
		_emotionIcon.sprite = ActiveComponent._view.GetEmotionIcon (em);
	}
}
