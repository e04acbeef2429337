/*
 * Spawns waves of creeps along one spline. Each wave creates CreepsPerWave copies of one prefab,
 * chosen in turn from Creeps. Each copy gets a CreepController, and all copies go under a shared
 * "__Creeps__" parent. The parent object is destroyed with this component.
 */
using System;
using Utils.Splines;
using Math = System.Math;
using UnityEngine;
using Random = UnityEngine.Random;

public class CreepWavesController : MonoBehaviour {
	public GameObject[] Creeps;
	public float Timeout = 15f;
	public int CreepsPerWave = 10;
	[Range(0f, 100f)] public float Speed = 10f;
	[Range(0f, 100f)] public float Deviations = 3f;
	
	[SerializeField] private Spline _spline;
	private float _lastWaveTime;
	private int _counter;
	private GameObject _base;

	/// <summary>
	/// Finds or creates the shared parent on first use and caches it.
	/// </summary>
	public GameObject Base {
		get {
			if (_base == null) {
				var name = "__Creeps__";
				_base = GameObject.Find(name);
				if (_base == null) {
					_base = new GameObject(name);
				}
			}
			return _base;
		}
	}

	/// <summary>
	/// Without a spline the component removes itself, so no waves spawn.
	/// </summary>
	private void Start() {
		if (_spline == null) {
			Log.DataAssert("Unable to init creeps without sprite");
			Destroy(this);
			return;
		}
	}

	private void FixedUpdate () {
		// Uses real time since startup, so the pause between waves ignores time scale. The first
		// wave comes once Timeout seconds have passed since startup.
		if (Time.realtimeSinceStartup > _lastWaveTime + Timeout) {
			for(var i = 0; i < CreepsPerWave; i++) {
				// The wave counter picks the prefab in turn; with 3 prefabs, waves use 0, 1, 2, 0
				// and so on.
				var go = Instantiate<GameObject>(Creeps[_counter % Creeps.Length]);
				var creep = go.AddComponent<CreepController>();
				go.transform.parent = Base.transform;
				creep.Init(_spline, Deviations, Speed);
			}
			_counter++;
			_lastWaveTime = Time.realtimeSinceStartup;
		}
	}

	void OnDestroy() {
		Destroy(_base);
	}
}
