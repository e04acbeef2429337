/*
 * Each frame turns this object so its forward axis points from LookAtThis toward itself, with
 * world up.
 */
using UnityEngine;


public class LookAt : MonoBehaviour {
	public GameObject LookAtThis;
	
	// Update is called once per frame
	void Update () {
		Transform lookat = LookAtThis.transform;
		Vector3 dist = this.transform.position - lookat.transform.position;
		Quaternion targetRotation = Quaternion.LookRotation (dist, Vector3.up);
		
		transform.rotation = targetRotation;
	}
}
