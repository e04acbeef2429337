/*
 * Holds layer sizes and a pair of layout offsets as public fields, with no behavior.
 */
using UnityEngine;
using System.Collections.Generic;

public class NeuralNetworkBase : MonoBehaviour
{
    public List<int> Layers = new List<int>();
    public Vector2 Offsets = new Vector2(20f, 10f);
}
