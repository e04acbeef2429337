/*
 * Fades the alpha of a mesh's shared material from 0 up to 1 and back down, pausing at full
 * opacity. Init must run first, because Update does nothing until a material is cached.
 * HoldReached fires at full opacity and HoldLeft fires when the pause ends.
 */
using UnityEngine;


public class FadeSphereController : MonoBehaviour
{
	public float FadeSpeed = 1;
	public float FadeHold = 0.5f;
	public bool DestroyAfterFadeOut = true;
	
	private float _fadeSpeed;
	private float _timer;
	private float _timerHold;
	
	private Material _fadeMat;
	private Color _fadeColor;
	
	public Unity.Components.Events.WeakEvent HoldReached = new Unity.Components.Events.WeakEvent();
	public Unity.Components.Events.WeakEvent HoldLeft = new Unity.Components.Events.WeakEvent();
	
	public void Init()
	{
		MeshRenderer mr = GetComponent<MeshRenderer>();
		if(mr)
		{
			// FadeSpeed is the number of seconds per half fade. For example, 2 gives 0.5 alpha per
			// second.
			_fadeSpeed = 1.0f/FadeSpeed;
			_fadeMat = mr.sharedMaterial;
			_fadeColor = mr.sharedMaterial.GetColor("_Color");
			_fadeColor.a = _timer;
			_fadeMat.SetColor("_Color", _fadeColor);	
		}
	}
	
	private void Update()
	{
		if(_fadeMat)
		{
			if(_timerHold > 0)
			{
				_timerHold -= Time.deltaTime;
				if(_timerHold <= 0) 
				{
					_timerHold = 0;
					HoldLeft.Invoke();
				}
				return;
			}

			_timer += Time.deltaTime*_fadeSpeed;

			if(_timer > 1)
			{
				_timer = 1;
				_timerHold = FadeHold;
				_fadeSpeed = -_fadeSpeed;
				
				HoldReached.Invoke();
			}
			else if(_timer < 0)
			{
				_timer = 0;
				// The rate is reset to positive, so a kept object fades in again on the following
				// frames.
				_fadeSpeed = 1.0f/FadeSpeed;

				if(DestroyAfterFadeOut)
				{
					Destroy(gameObject);
				}
			}

			_fadeColor.a = _timer;
			_fadeMat.SetColor("_Color", _fadeColor);
		}
	}
}
