/*
 * Shows images on a mesh named MovieScreen whose material mixes its main texture with _MainTex2 by
 * a _Blend value. DrawSwitch sets both textures and runs Switch, which raises _Blend from 0 to 1
 * over one second; Draw sets one texture with blend 0. Both store the shown texture so
 * DrawSwitchFromLast can continue from it.
 */
using System.Collections;
using Unity.Components.Scene;
using UnityEngine;

namespace App.Views.Meta
{
	public class MovieScreenView : BasicView
	{
		private MeshRenderer _movieScreen;
		/// <summary>
		/// Looked up by name on first use and cached afterwards.
		/// </summary>
		private MeshRenderer MovieScreen {
			get {
				if (_movieScreen == null) {
					_movieScreen = Unity.Components.Scene.Scene.Find<MeshRenderer> ("MovieScreen");
				}
				return _movieScreen;
			}
		}

		public static void SwitchMovieScreen (bool active)
		{
			var holder = Unity.Components.Scene.Scene.FindByName ("MovieScreenHolder");
			// Does nothing when no holder object is found.
			if (holder) {
				SetActive (holder, active);
			}
		}

		public void Draw (Texture tex)
		{
			SetFromTexture (tex);
			SetBlend (0);

			_lastTexture = tex;
		}

		public void DrawSwitchFromLast (Texture to)
		{
			DrawSwitch (_lastTexture, to);
		}

		public void DrawSwitch (Texture from, Texture to)
		{
			SetFromTexture (from);
			SetToTexture (to);
			_lastTexture = to;
			StopAllCoroutines ();
			StartCoroutine (Switch (1));
		}

		private float _blend;
		private Texture _lastTexture;

		private IEnumerator Switch (float time)
		{
			const float target = 1f;
			_blend = 0f;
			SetBlend (_blend);
			// A DrawSwitch started during a running switch stops it first, so one coroutine
			// advances _blend.
			while (_blend != target) {
				// MoveTowards clamps at the target, so with time 1 the blend grows by
				// Time.deltaTime per frame and ends at exactly 1, ending the loop.
				_blend = Mathf.MoveTowards (_blend, target, target / time * Time.deltaTime);
				SetBlend (_blend);
				yield return new WaitForEndOfFrame ();
			}
		}

		private void SetFromTexture (Texture t)
		{
			MovieScreen.material.mainTexture = t;
		}

		private void SetToTexture (Texture t)
		{
			MovieScreen.material.SetTexture ("_MainTex2", t);
		}

		private void SetBlend (float blend)
		{
			MovieScreen.material.SetFloat ("_Blend", blend);
		}
	}
}
