/*
 * A floating label with text and an optional image that follows a target while facing the viewer's
 * head. Init records the starting scale and the distance to the head as a reference, and each
 * Update places the label on the line from head to target, scaled so it keeps its apparent size.
 * Disable(float) starts a countdown that hides it.
 */
using Unity.Components.Events;
using UnityEngine;
using UnityEngine.UI;

namespace App.Views
{
	public class OvertipView : BasicView
	{
		[SceneBind ("Text")]
		private Text _text;
		[SceneBind ("Image")]
		private Image _image;

		private Transform _target;
		private float _distance;
		private Vector3 _originalScale;
		/// <summary>
		/// Seconds left before auto-hide; -1 means no timer.
		/// </summary>
		private float _lifetime;
		[SceneBind]
		private Animator _animator;

		public Image Image { get { return _image; } }

		public void Init ()
		{
			base.Init ();
			SceneBindContainer.BindObjects (this, transform);
			_originalScale = transform.localScale;

			_distance = Vector3.Distance (View.Head.position, transform.position);
		}

		public void UpdateText (string text)
		{
			if (_text != null) {
				_text.text = text;
			}
		}

		public void UpdateImage (Sprite sprite)
		{
			if (_image != null) {
				if (sprite != null) {
					_image.sprite = sprite;
				}
				// A null sprite keeps the old sprite but hides the image.
				_image.enabled = sprite != null;
			}
		}

		public void Enable (GameObject target, string text = "", Sprite sprite = null)
		{
			Enable ();
			_lifetime = -1f;
			_target = target.transform;

			UpdateImage (sprite);
			UpdateText (text);

			if (_animator != null) {
				_animator.Play ("Show");
			}

			// Places the overtip before turning it; LookAt points its forward axis at the head and
			// the 180° turn reverses that.
			Update ();
			transform.LookAt (View.Head);
			transform.Rotate (0, 180, 0);
		}

		public void Disable (float time)
		{
			// Only a positive time counts down in Update; zero or less leaves the overtip shown.
			_lifetime = time;
		}

		public override void Disable ()
		{
			_lifetime = -1f;
			base.Disable ();
		}

		private void Update ()
		{
			if (IsEnabled) {
				if (_lifetime > 0f) {
					_lifetime -= Time.deltaTime;
					if (_lifetime <= 0f) {
						Disable ();
					}
				}

				if (_target != null) {
					var direction = (_target.transform.position - View.Head.position).normalized;
					var targetDistance = Vector3.Distance (View.Head.position, _target.transform.position);
					// Stops 1 unit short of the target, but never nearer than the head's x scale;
					// e.g. with a reference distance of 2, a target 5 away puts it 4 away at twice
					// the original scale.
					targetDistance = Mathf.Max (targetDistance - 1, 1 * View.Head.lossyScale.x);

					var position = View.Head.position + (direction * targetDistance);
					transform.localScale = _originalScale * (targetDistance / _distance);
					transform.position = position;
				}
			}
		}
	}
}
