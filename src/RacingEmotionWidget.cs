/*
 * MetaPreviewEmotionIcon is an aim-hover icon that, once hovered longer than HoverTimeout, grows a
 * preview picture out of its own position and shrinks it back when the hover ends.
 * RacingEmotionWidget shows an emotion's icon, name and destiny and hands that icon the result
 * image the emotion would lead to. The _inProgress flag stops Update from starting a second
 * animation while ShowPic or HidePic runs, and _isShowed records which state the picture ended in.
 */
using App.Controllers;
using App.Data;
using App.Views;
using Unity.Components.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

public class MetaPreviewEmotionIcon : AimHover
{
	private RawImage _img;
	private Vector3 _orScale;
	private Vector3 _orPos;

	private bool _isShowed;
	private float _hoveredTime;
	private PointerEventData _pointer;

	private bool _inProgress;

	private Vector3 MIN_SCALE = Vector3.one * 0.01f;

	public void Init (RawImage t)
	{
		base.Init ();

		_img = t;
		_orScale = _img.transform.localScale;
		_orPos = _img.transform.localPosition;

		// One pointer event from the current EventSystem is reused to forward hover starts and
		// ends to this object's pointer handlers.
		_pointer = new PointerEventData (EventSystem.current);

		HidePicImm ();
	}

	public override void OnHover ()
	{
		base.OnHover ();
		ExecuteEvents.Execute (gameObject, _pointer, ExecuteEvents.pointerEnterHandler);
	}

	public override void OnHoverEnd ()
	{
		base.OnHoverEnd ();
		ExecuteEvents.Execute (gameObject, _pointer, ExecuteEvents.pointerExitHandler);
	}

	private void Update ()
	{
		if (!IsEnabled || _inProgress)
			return;

		if (IsHovered) {

			_hoveredTime += Time.deltaTime;
		} else {
			_hoveredTime = 0;
		}

		// Hiding takes priority once the hover is gone; showing needs a hover lasting past the
		// timeout, and _hoveredTime resets to 0 on any frame without hover.
		if (!IsHovered && _isShowed) {
			StartCoroutine (HidePic ());
		} else if (_hoveredTime > ActiveComponent._viewModel.HoverTimeout && !_isShowed) {
			StartCoroutine (ShowPic ());
		}
	}

	public void UpdateData (Texture2D tex)
	{
		_img.texture = tex;
	}

	private void HidePicImm ()
	{
		_img.enabled = false;
	}

	private void OnDisable ()
	{
		// Deactivating the GameObject stops its coroutines, so the flags are reset here; otherwise
		// _inProgress could stay true and block Update.
		HideImmediatly ();
	}

	private void HideImmediatly ()
	{
		if (_img != null) {
			_img.enabled = false;
			_isShowed = false;
			_inProgress = false;

			// Collapses the picture onto the icon's local position at 1% scale, the same start
			// state ShowPic uses.
			_img.transform.localPosition = transform.localPosition;
			_img.transform.localScale = MIN_SCALE;
		}
	}

	public System.Collections.IEnumerator HidePic ()
	{
		_inProgress = true;

		var targetPos = transform.localPosition;
		var targetScale = MIN_SCALE;

		yield return StartCoroutine (UnityUtils.MoveAndScaleTransform (_img.transform, targetPos, targetScale, 0.4f));

		_isShowed = false;
		_img.enabled = false;

		_inProgress = false;
		ActiveComponent._viewModel.MetaEventPreviewHidden.Invoke ();
	}

	public System.Collections.IEnumerator ShowPic (float timeout = 0)
	{
		_inProgress = true;

		_img.transform.localPosition = transform.localPosition;
		_img.transform.localScale = MIN_SCALE;

		_img.enabled = true;

		Vector3 targetPos = _orPos;
		Vector3 targetScale = _orScale;

		yield return StartCoroutine (UnityUtils.MoveAndScaleTransform (_img.transform, targetPos, targetScale, 0.4f));
		// A nonzero timeout holds the picture before _isShowed is set, and Update stays blocked
		// until then, so ShowBrief's 3 keeps it up about 3.4 seconds before an unhovered icon
		// hides it.
		if (timeout != 0)
			yield return new WaitForSeconds (timeout);

		_isShowed = true;

		_inProgress = false;
		ActiveComponent._viewModel.MetaEventPreviewShowed.Invoke ();
	}
}

public class RacingEmotionWidget : BasicView
{
	[SceneBind ("Fx")]
	private Image _fx;
	[SceneBind ("Emotion")]
	private Image _emotion;

	[SceneBind ("EventPreviewPicture")]
	private RawImage _previewPic;
	[SceneBind ("Emotion", true)]
	public MetaPreviewEmotionIcon EmotionPreviewIcon;

	[SceneBind ("EmotionText")]
	private Text _emotionText;

	[SceneBind ("DestinyText")]
	private Text _destinyText;

	public void Init (bool right)
	{
		SceneBindContainer.BindObjects (this, transform);
		EmotionPreviewIcon.Init (_previewPic);
	}

	public void ShowBrief ()
	{
		StartCoroutine (EmotionPreviewIcon.ShowPic (3));
	}

	public void Redraw (Emotion emotion, bool ready, Sprite sprite, bool isHardEmotion)
	{
		_emotion.sprite = sprite;
		// The effect image marks whether the emotion can be confirmed.
		_fx.enabled = ready;
		_emotionText.text = emotion.ToString ();

		var me = ActiveComponent._model.Stage.Event.Data;
		var dest = Logic.GetEmotionTargetDestiny (me, emotion);

		EmotionPreviewIcon.UpdateData (View.GetMetaEventResultImage (me, dest.Id, isHardEmotion));
		// The destiny title is shown only for the hard emotion and only when a stage with an event
		// exists; otherwise the unknown text is shown.
		if (isHardEmotion && ActiveComponent._model.Stages.Count > 0 && ActiveComponent._model.Stage.Event != null) {
			_destinyText.text = dest.TitleText;
		} else {
			_destinyText.text = View.GetUnknownText ();
		}
	}
}
