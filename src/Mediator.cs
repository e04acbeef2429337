/*
 * Holds the NNeuron that a signal object spawned by NNeuron.Push travels to.
 */
using UnityEngine;
using Unity.Components.UI;
using Unity.Components;
using App.Controllers;

public class Mediator : MonoBehaviour
{
	public NNeuron dest;
}
