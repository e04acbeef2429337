/*
 * Plays a pulse on this object's material, then passes it on to every outgoing node. A graph with
 * cycles keeps pulsing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GraphTest
{
	public class Node : MonoBehaviour
	{
		public List<Node> Out = new List<Node>();
		public float OneNeuronTime = 1f;

		bool _isPushing = false;
		private Material mat;

		private void Start()
		{
			gameObject.layer = LayerMask.NameToLayer("Targets");

			MeshRenderer mr = GetComponent<MeshRenderer>();
			// Reading renderer.material gives this object its own material instance, so pulses
			// don't change other objects.
			mat = mr.material;
			var pulsar = GetComponent<Pulsar>();
			Destroy(pulsar);
			mat.SetFloat("_PulseProgress", 0);
		}

		public void Launch()
		{
			// Ignores launches while this node's pulse is running.
			if (!_isPushing)
			{
				StartCoroutine(Push());
			}
		}

		/// <summary>
		/// The progress goes from 0.35 to 0.75 at 0.3/OneNeuronTime per second. With OneNeuronTime
		/// 1, that takes about 1.33 s. Outgoing pulses are started from this node with Push, not
		/// Launch, so the target's busy check is not applied.
		/// </summary>
		public IEnumerator Push()
		{
			_isPushing = true;
			float PulseProgress = 0.35f;
			mat.SetFloat("_PulseProgress", PulseProgress);
			while (PulseProgress < 0.75f)
			{
				yield return new WaitForEndOfFrame();
				PulseProgress += Time.deltaTime * 0.3f / OneNeuronTime;
				mat.SetFloat("_PulseProgress", PulseProgress);
			}
			PulseProgress = 0f;
			mat.SetFloat("_PulseProgress", PulseProgress);
			foreach (var outN in Out)
			{
				StartCoroutine(outN.Push());
			}
			_isPushing = false;
		}
	}
}
