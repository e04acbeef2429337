using System.Collections;
using Unity.Components.Scene;
using UnityEngine;

namespace App.Views.Meta
{
	public class MovieScreenView : BasicView
	{
		private MeshRenderer _movieScreen;
		/// <summary>
		/// Looked up in the scene on first use and then cached.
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
			if (holder) {
				SetActive (holder, active);
			}
		}

		public void Draw (Texture tex)
		{
			SetTexture1 (tex);
			SetBlend (0);

			// Remembered so that a later DrawSwitchFromLast can blend from it.
			_lastText = tex;
		}

		public void DrawSwitchFromLast (Texture to)
		{
			DrawSwitch (_lastText, to);
		}

		public void DrawSwitch (Texture from, Texture to)
		{
			SetTexture1 (from);
			SetTexture2 (to);
			_lastText = to;
			StopAllCoroutines ();
			StartCoroutine (Switch (1));
		}

		private float _blend;
		private Texture _lastText;

		/// <summary>
		/// Moves _Blend from 0 to 1 over the given time. MoveTowards lands exactly on the target,
		/// so the exact != test ends the loop.
		/// </summary>
		private IEnumerator Switch (float time)
		{
			const float target = 1f;
			_blend = 0f;
			SetBlend (_blend);
			// A DrawSwitch started during a running switch stops it first, so one coroutine
			// advances _blend.
			while (_blend != target) {
				_blend = Mathf.MoveTowards (_blend, target, target / time * Time.deltaTime);
				SetBlend (_blend);
				yield return new WaitForEndOfFrame ();
			}
		}

		private void SetTexture1 (Texture t)
		{
			MovieScreen.material.mainTexture = t;
		}

		private void SetTexture2 (Texture t)
		{
			MovieScreen.material.SetTexture ("_MainTex2", t);
		}

		private void SetBlend (float blend)
		{
			MovieScreen.material.SetFloat ("_Blend", blend);
		}
	}
}
