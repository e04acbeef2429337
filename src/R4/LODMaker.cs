/*
 * Editor context-menu action that makes sure each direct child has a LODGroup, adding one where
 * missing. It then copies the parent's cross-fade, fade mode, reference point and size onto it.
 */
using System.Collections.Generic;
using UnityEngine;
using R4;

namespace R4
{
	public class LODMaker : MonoBehaviour
	{
		[ContextMenu("Make")]
		public void Make()
		{
			LODGroup group = GetComponent<LODGroup>();
			// Without a LODGroup on this object, nothing is changed.
			if(group == null)
			{
				Debug.LogError("No LODGroup on parent !");
				return;
			}
			
			for(int i=0; i<transform.childCount; i++)
			{
				Transform t = transform.GetChild(i);
				LODGroup curGroup = t.gameObject.GetComponent<LODGroup>();
				if(curGroup == null)
				{
					curGroup = t.gameObject.AddComponent<LODGroup>();
				}
				
				curGroup.animateCrossFading = group.animateCrossFading;
				curGroup.fadeMode = group.fadeMode;
				curGroup.localReferencePoint = group.localReferencePoint;
				curGroup.size = group.size;
			}
		}
		
		public List<GameObject> LODObjects;
		
	}
}
