/*
 * Context-menu action that adds a centered sphere collider to each child whose name splits on '_'
 * into more than two parts. The radius is the second part times RadiusMul, so "a_2_b" with a
 * RadiusMul of 1.5 gives 3.
 */
using Unity.Components.Scene;
using UnityEngine;

public class ColliderProvider : MonoBehaviour 
{
	public float RadiusMul = 1;
	public bool IsTrigger = true;

	[ContextMenu("Make")]
	public void Make()
	{
		for(int i = 0;i < transform.childCount; i++)
		{
			var t = transform.GetChild(i);
			var arr = t.name.Split('_');

			if (arr.Length > 2)
			{			
				var collider = Scene.GetOrCreate<SphereCollider>(t.gameObject);
				collider.isTrigger = IsTrigger;
				collider.radius = float.Parse(arr[1]) * RadiusMul;
				collider.center = Vector3.zero;
			}
		}
	}
}
