/*
 * Holds a reference to a destination Node and nothing else.
 */
using UnityEngine;

namespace GraphTest
{
	public class Mediator : MonoBehaviour
	{
		public Node dest;
	}
}
