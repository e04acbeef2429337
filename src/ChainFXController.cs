/*
 * Moves ChainFX along the straight line between two nodes at Speed units per second. On arrival it
 * raises ReachedEvent with the target and the source node's transmitter. SetFromTo must run first
 * to set the direction and length.
 */
using App.Data;
using App.Models;
using R4;
using UnityEngine;
using UnityEngine.Events;

public class ChainFXController : MonoBehaviour 
{
	public Unity.Components.Events.WeakEvent<GameObject, Transmitter> ReachedEvent = new Unity.Components.Events.WeakEvent<GameObject, Transmitter>();
	public float Speed = 1f;
	public GameObject From;
	public GameObject To;
	public GameObject ChainFX;

	private float _progress = 0f;
	private Vector3 _trajectory;
	private float _trajectoryLength;

	public void SetFromTo(GameObject a, GameObject b)
	{
		From = a;
		To = b;
		_trajectory = b.transform.position - a.transform.position;
		_trajectoryLength = _trajectory.magnitude;		
		
		_trajectory.Normalize();
	}

	void Update()
	{
		_progress += Time.deltaTime * Speed;

		if (_progress >= _trajectoryLength)
		{
			ReachedEvent.Invoke(To, From.GetComponent<RacingNode>().Transmitter);
			// Only ChainFX is destroyed; this component stops updating, so it fires once.
			Destroy(ChainFX);
			enabled = false;
			return;
		}

		var pos = From.transform.position;

		// The position is recomputed from From's current position each frame, but the direction
		// stays fixed.
		ChainFX.transform.position = pos + _trajectory * _progress;
	}
}
