using Unity.Components.Events;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the frame rate, measured over real-time intervals, in the FPS text while _enabled, and
/// raises DropEvent with the rate when it falls below DropThreshold.
/// </summary>
public class ShowFPS : MonoBehaviour
{
	public bool _enabled = true;
	public Text FPS;
	public float DropThreshold = 30f;
	public float Interval = 0.5f;
	public WeakEvent<float> DropEvent = new WeakEvent<float>();

	private int _frames;
	private float _time;

	void Update()
	{
		_frames++;
		_time += Time.unscaledDeltaTime;
		if (_time < Interval)
			return;
		float fps = _frames / _time;
		_frames = 0;
		_time = 0;
		if (!_enabled)
			return;
		if (FPS != null)
			FPS.text = fps.ToString("0.0");
		if (fps < DropThreshold)
			DropEvent.Invoke(fps);
	}
}
