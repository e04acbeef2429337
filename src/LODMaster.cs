/*
 * Swaps each LOD child between high and low detail meshes by its distance from RelativeObject.
 * Under each active entry of LODObjects, children on the "LOD" layer hold the high mesh first and
 * the low mesh second. A child shows the high mesh within SwitchDistance and the low mesh beyond
 * it. OnSwitch then copies pulse and progress state to the object being shown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LODMaster : MonoBehaviour
{
	public List<GameObject> LODObjects = new List<GameObject>();
	public GameObject RelativeObject;
	public float SwitchDistance = 90;

	public int LODLayer;
	
	private void Start()
	{
		LODLayer = LayerMask.NameToLayer("LOD");
	}
	
	private void Update()
	{
		if(!RelativeObject)
		{
			return;
		}
		
		Vector3 rpos = RelativeObject.transform.position;
		// Comparing squared distances avoids a square root; for example, SwitchDistance 90 gives
		// 8100.
		float switchSqr = SwitchDistance*SwitchDistance;
		foreach(GameObject go in LODObjects)
		{
			if(!go)
			{
				continue;
			}

			if(!go.activeInHierarchy)
			{
				continue;
			}

			for(int i=0; i<go.transform.childCount; i++)
			{
				Transform lod = go.transform.GetChild(i);
				if(lod.gameObject.layer != LODLayer)
				{
					continue;
				}
				
				var hi = lod.GetChild(0);
				var lo = lod.GetChild(1);

				// Distance is measured to the centre of the shown mesh's renderer bounds; an inactive
				// renderer's bounds are empty, at the origin.
				Bounds bounds = (hi.gameObject.activeSelf ? hi : lo).GetComponent<MeshRenderer>().bounds; 
				var offset = (rpos - bounds.center);
				var ho = hi.gameObject;
				var low = lo.gameObject;
				bool near = Vector3.Dot(offset, offset) <= switchSqr;
				// Each branch runs only when the wrong version is shown, so frames with no change
				// make no calls.
				if(low.activeSelf && near)
				{
					low.SetActive(false);
					ho.SetActive(true);
					OnSwitch(low, ho);
				}
				else if(ho.activeSelf && !near)
				{
					low.SetActive(true);
					ho.SetActive(false);
					OnSwitch(ho, low);
				}
			}
		}
	}
	
	protected void OnSwitch(GameObject from, GameObject to)
	{
		FunkyController toFunkyController = to.GetComponent<FunkyController>();
		FunkyController fromFunkyController = from.GetComponent<FunkyController>();
		
		if(toFunkyController && fromFunkyController)
		{
			// Copying Timer and Holding keeps the flashing phase continuous across the swap.
			toFunkyController.Timer 	= fromFunkyController.Timer;
			toFunkyController.Holding 	= fromFunkyController.Holding;
		}
		
		GrelkaController toGrelkaController = to.GetComponent<GrelkaController>();
		GrelkaController fromGrelkaController = from.GetComponent<GrelkaController>();
		
		if(toGrelkaController && fromGrelkaController)
		{
			toGrelkaController.Progress 	= fromGrelkaController.Progress;
		}
	}
}
