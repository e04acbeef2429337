/*
 * Moves one object along a spline from T to 1. The position is pushed off the spline by a random
 * fixed offset and by a rotated normal. The object spins slightly each frame and destroys itself
 * at the end of the spline.
 */
using System;
using Utils.Splines;
using Math = System.Math;
using UnityEngine;
using Random = UnityEngine.Random;

public class CreepController : MonoBehaviour {
	public Spline Spline;
	[Range(0f, 1f)] public float T;
	private Vector3 _offset;
	private float _angle;
	private float _angleOffset;
	private float _dOffset;
	[Range(0f, 100f)] public float Deviations = 3f;
	[Range(0f, 100f)] public float Speed = 10f;

	public void Init(Spline spline, float dev, float speed) {
		Spline = spline;
		Deviations = dev;
		// Example: speed 10, Deviations 3 and a random value of 0.5 give 10 + 10·0.5·3/10 = 11.5.
		// Higher deviations only add speed.
		Speed = speed + speed * Random.value * Deviations / 10f;
		_offset = GetRandomVector3(10f);
		_angleOffset = 360f * Random.value;
		// Each creep gets a point in a 10-unit cube around the spline, an angle around the
		// tangent, and a distance of 10 to 15 from the curve.
		_dOffset = 10f + Random.value * 5f;
	}

	private Vector3 GetRandomVector3(float range) {
		return new Vector3((Random.value - .5f) * range, (Random.value - .5f) * range, (Random.value - .5f) * range);
	}
	
	private void Update () {
		// Advances T by Speed/10000 per frame, not per second. At 11.5, that is 0.00115 per frame,
		// about 870 frames from 0 to 1.
		T = Mathf.Clamp01(Mathf.MoveTowards(T, 1.0f, Speed / 10000f));
		Vector3 normal = Spline.GetNormalAt(T, Vector3.up).normalized;
		Quaternion mat = Quaternion.AngleAxis(_angleOffset, Spline.GetTangentAt(T).normalized);
		transform.position = Spline.GetPositionAt(T) + _offset + _dOffset * (mat * normal);
		
		// _angle stays 0 here, so each frame turns the object by up to 30·deltaTime degrees.
		transform.Rotate(transform.forward, Mathf.MoveTowards(_angle, 360f, Time.deltaTime * 30 * Random.value));
		if (_angle >= 360f) {
			_angle = 0f;
		}
		// MoveTowards and Clamp01 land exactly on 1, so this check is reached.
		if (T == 1.0f) {
			Destroy(gameObject);
		}
	}
}
