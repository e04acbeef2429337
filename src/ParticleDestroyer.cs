using UnityEngine;

public class ParticleDestroyer : MonoBehaviour {
	
	ParticleSystem _ps;
	// Use this for initialization
	void Start () {
		_ps = GetComponent<ParticleSystem>();
	}
	
	// Update is called once per frame
	void Update () {
	
		if (_ps != null)
		{
			// Destroys the object once no particle is left alive; without a ParticleSystem, it
			// stays.
			if (!_ps.IsAlive())
			{
				Destroy(gameObject);
			}
		}
	}
}
