/*
 * Pulses _PulseColor on this object's material along a sine wave and moves to the next entry in
 * Transmitters at each pulse. When the list is empty it uses random colours instead. Hold freezes
 * the pulse at full brightness.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using R4;
using App;
using App.Data;

public class FunkyController : MonoBehaviour
{
	public float FlashingSpeed = 5;
	public float Timer = 0;
	public bool Holding = false;
	
	protected int _curTrasmitter;

	public List<ColorsViewConfig.TransmitterColorPair> Transmitters = new List<ColorsViewConfig.TransmitterColorPair>();

	protected float PimpBrightness(float f)
	{
		// Maps the sine range -1..1 to 0..1, scales that to 1.5 and cubes it, so the peak
		// brightness is 3.375.
		f = f*0.5f+0.5f;

		f *= 1.5f;
		
		return f*f*f;
	}

	public void Update()
	{
		if(Holding)
		{
			return;
		}
		
		Timer += Time.deltaTime;

		MeshRenderer mr = GetComponent<MeshRenderer>();
		if(mr)
		{
			float varping = Mathf.Sin(Timer*FlashingSpeed);
			// The sine turns negative after pi/FlashingSpeed seconds. At that point the timer
			// restarts and the next transmitter is chosen, so only the positive half of the wave
			// is ever shown.
			if(varping < 0)
			{
				Timer = 0;
				if(Transmitters.Count > 0)
				{
					_curTrasmitter = (_curTrasmitter+1)%Transmitters.Count;
				}
			}
			
			varping = PimpBrightness(varping);
			
			if(Transmitters.Count == 0)
			{
				Color cl = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
				mr.material.SetColor("_PulseColor", cl * varping);
			}
			else
			{
				Color cl = Transmitters[_curTrasmitter].Color * varping; 
				mr.material.SetColor("_PulseColor", cl);
			}
		}
	}

	public void Hold(bool state)
	{
		Holding = state;
		Timer = 1;
		if(Holding)
		{
			MeshRenderer mr = GetComponent<MeshRenderer>();
			Color cl = Transmitters[_curTrasmitter].Color * PimpBrightness(1); 
			mr.material.SetColor("_PulseColor", cl);
		}
	}
	
	public Transmitter GetCurrentTransmitter()
	{
		return Transmitters[_curTrasmitter].Transmitter;
	}
}
