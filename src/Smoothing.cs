using UnityEngine;

public static class Smoothing
{
	/// <summary>
	/// Critically damped spring towards target, reaching it in about smoothTime seconds: Mathf.SmoothDamp
	/// without a speed limit, over the given time step. velocity carries over between calls.
	/// </summary>
	public static float SpringSmooth(float current, float target, ref float velocity, float smoothTime, float deltaTime)
	{
		return Mathf.SmoothDamp(current, target, ref velocity, smoothTime, Mathf.Infinity, deltaTime);
	}
}
