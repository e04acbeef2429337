/*
 * Relaunches the Node on its own object every StartTimeout seconds.
 */
using UnityEngine;

namespace GraphTest
{
	public class NodeActivator : MonoBehaviour
	{
		public float StartTimeout = 1f;
		float _toNextLaunch;


		private void Update()
		{
			// The countdown starts at 0, so the first frame already launches.
			_toNextLaunch -= Time.deltaTime;
			if(_toNextLaunch < 0f) {
				_toNextLaunch = StartTimeout;
				var node = GetComponent<Node>();
				node.Launch();
			}
		}
	}
}
