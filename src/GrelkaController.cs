/*
 * Sets the material's _PulseColor to the RacingNode's transmitter colour once AimTarget activation
 * completes, and keeps the starting colour in StartColor.
 */
using System;
using UnityEngine;
using R4;


public class GrelkaController : MonoBehaviour
{
	public float Progress;
	public Material Mat;
	
	public Color RevealedColor = Color.white;
	public Color StartColor = Color.white;
	
	private void Start()
	{
		Init();
	}
	
	public void Init()
	{
		AimTarget aimTarget = GetComponent<AimTarget>();
		aimTarget.ActivationCompleted.AddListener(OnActivationCompleted);
		
		RacingNode node	= GetComponent<RacingNode>();
		RevealedColor = node.TransmitterColor;

		MeshRenderer mr = GetComponent<MeshRenderer>();
		StartColor = mr.sharedMaterial.GetColor("_PulseColor");
		// This is the shared material, so the change shows on every renderer that uses it.
		Mat = mr.sharedMaterial;
	}
	
	private void OnActivationCompleted(AimTarget sender)
	{
		Mat.SetColor("_PulseColor", RevealedColor);
	}
}
