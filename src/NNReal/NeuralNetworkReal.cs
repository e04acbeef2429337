/*
 * Builds a fully connected feed-forward network of sigmoid nodes as scene objects, trains it on
 * TrainSamples by backpropagation and logs its predictions. Start creates the nodes layer by
 * layer, giving every layer but the last a constant-1 bias node at index 0, and links each node to
 * all non-bias nodes of the next layer with a random Weight. Predict loads a sample into layer 0
 * and pushes activations forward one layer pair at a time, optionally animated. Learn must follow
 * Predict on the same sample, because it reads the activations the forward pass left in each
 * Neuron.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Unity.Components.Scene;

namespace NNReal
{
    public class NeuralNetworkReal : MonoBehaviour
    {
        public List<int> Layers = new List<int>();
        public Vector2 Offsets = new Vector2(20f, 10f);

        List<List<Neuron>> _neurons = new List<List<Neuron>>();

        void Start()
        {
            _neurons.Clear();
            for (int i = 0; i < Layers.Count; i++)
            {
                var list = new List<Neuron>();
                _neurons.Add(list);
                int size = Layers[i];
				// Every layer except the output gets one extra slot for the bias node, so Layers
				// [2,3,1] gives 3, 4 and 1 nodes.
				if (i!=Layers.Count-1)
				{
					size++;
				}
                for (int j = 0; j < size; j++)
                {
                    var n = CreateNeuron(i, j, size);
					if (i!=Layers.Count-1 && j==0)
					{
						// With no inputs, this node reads its PersistentValue, so always 1.
						n.PersistentValue = 1;
					}
                    list.Add(n);
                }
            }

            // Runs only after all nodes exist, so the bias test below can rely on PersistentValue:
            // bias nodes hold 1 and all others still hold the default 0. With Layers [2,3,1] this
            // makes 3×3 + 4×1 = 13 weights, and bias nodes never receive one.
            for (int i = 0; i < _neurons.Count - 1; i++)
            {
                var layer = _neurons[i];
                var nextLayer = _neurons[i+1];
                foreach (var n1 in layer)
                {
                    foreach (var n2 in nextLayer)
                    {
						if (n2.PersistentValue != 1)
						{
							n1.Output.Add(n2);
							n2.InputWeights.Add(n1, new Weight(GetRandom(Weights)));
						}
                    }
                }

                // True only for the last layer pair; the loop leaves Decision on the final output
                // node, so with several output nodes only that last one is read by Predict and
                // trained by Learn.
                if (i+1 == _neurons.Count-1)
                {
                    foreach (var n in nextLayer)
                    {
                        Decision = n;
                    }
                }
            }
        }

        Neuron Decision;

        public Vector2 Weights;
        public float Alpha;
        public float EnoughError;
        public int Epochs;
        public bool Visual;

        /// <summary>
        /// Uniform value between v.x and v.y, used for every initial and re-randomized weight.
        /// </summary>
        float GetRandom(Vector2 v)
        {
            return Random.Range(v.x, v.y);
        }

        Neuron CreateNeuron(int i, int j, int size)
        {
            // Clones the scene object named neuron. x steps by Offsets.x per layer plus up to ±15%
            // jitter; y starts at size*Offsets.y/2 and steps down by Offsets.y, so size 3 with
            // Offsets.y 10 gives 15, 5 and -5.
            var go = Instantiate(GameObject.Find("neuron"));
            var n = Scene.Create<Neuron>(go);
            go.transform.position = new Vector3(Offsets.x * i + (Random.value-0.5f)*0.3f*Offsets.x, size*Offsets.y/2 - Offsets.y * j);
            go.name = string.Format("n_{0}_{1}", i, j);
			return n;
        }

        [System.Serializable]
        public class Sample
        {
            public float[] Values;
            public float[] Results;
        }

        public List<Sample> TrainSamples;
        public List<Sample> TestSamples;

        void SetStartValues(Sample data)
        {
            // Writes into every layer-0 node, including the bias slot at index 0, so Values needs
            // at least Layers[0]+1 entries.
            for (int i = 0; i < _neurons[0].Count; i++)
            {
                var n = _neurons[0][i];
                n.PersistentValue = data.Values[i];
                // Clears SumValue; layer-0 nodes have no inputs, so their activation is
                // PersistentValue alone.
                n.UpdateValue(0);
            }
        }

        void SetRandomW()
        {
            // Starts at layer 1 because layer 0 has no InputWeights; the existing Weight objects
            // are reused, so links and dictionary keys stay intact.
            for (int i = 1; i < _neurons.Count; i++)
            {
                var layer = _neurons[i];
                foreach (var n in layer)
                {
                    foreach (var kvp in n.InputWeights)
                    {
                        kvp.Value.W = GetRandom(Weights);
                    }
                }
            }
        }

        /// <summary>
        /// Each next layer's sums are zeroed before the current layer pushes into them, so they
        /// hold only this sample. Without Visual, each Push delivers everything inside
        /// StartCoroutine before returning, so every sum is complete when EndReceive runs; with
        /// Visual, only the last node's Push is awaited and the others run alongside it.
        /// </summary>
        IEnumerator Predict(Sample data, bool verbose = false)
        {
            SetStartValues(data);

            for (int i = 0; i < _neurons.Count - 1; i++)
            {
                var l = _neurons[i];
                var lNext = _neurons[i + 1];
				foreach (var nNext in lNext)
				{
					nNext.StartReceive();
				}
                for (int j = 0; j < l.Count; j++)
                {
					
                    var n = l[j];
                    if (Visual && j == l.Count - 1)
					{
						yield return StartCoroutine(n.Push(Visual));
					}
					else
					{
						StartCoroutine(n.Push(Visual));
					}
                }
				foreach (var nNext in lNext)
				{
					nNext.EndReceive();
				}
            }

            //read result
            float y = Decision.GetAValue();
			// The error is target minus the last output node's activation. The verbose log reads
			// Values[1] and Values[2], so it needs at least three values.
			float t = data.Results[0];
            float absEr = t - y;

            if (verbose)
                Log.Warning("result Input={0}/{1} a={2} target={3} error={4}", data.Values[1], data.Values[2], Decision.GetAValue(), t, absEr);
        }

        /// <summary>
        /// Output delta is (target - y) times the sigmoid slope at the output sum: with sum 0, y is
        /// 0.5, so target 1 gives 0.5 × 0.25 = 0.125.
        /// </summary>
        bool Learn(Sample data)
        {
            float yd = Decision.GetAValue();

            float yt = data.Results[0];
            float absEr = yt - yd;

            float d = absEr * Neuron.SigmD1(Decision.GetSumValue());
            Decision.Error = d;

            // Error is stored before this check, so a sample within EnoughError leaves every
            // weight untouched yet still sets Decision.Error and returns true.
            if (Mathf.Abs(absEr) <= EnoughError)
                return true;

            foreach (var kvp in Decision.InputWeights)
            {
                var input = kvp.Key;
                var w = kvp.Value;

                // Delta rule: with Alpha 0.5, delta 0.125 and a bias input of 1, the weight rises
                // by 0.0625.
                w.W = w.W + Alpha * Decision.Error * input.GetAValue();
            }

            //prev layers, back to the first hidden one
            for (int li = _neurons.Count - 2; li > 0; li--)
            {
                var l = _neurons[li];
                // The output weights read below were already changed above.
                foreach (var n in l)
                {
                    // A hidden node's error is the sum of each downstream Error times the
                    // connecting weight, scaled by the slope at its own sum. Bias nodes get an
                    // Error too but have no InputWeights, so nothing of theirs changes.
                    float er = 0;
                    foreach (var nOut in n.Output)
                    {
                        er += nOut.Error * nOut.InputWeights[n].W;
                    }

                    n.Error = er * Neuron.SigmD1(n.GetSumValue());

                    foreach (var kvp in n.InputWeights)
                    {
                        var input = kvp.Key;
                        var w = kvp.Value;

                        w.W = w.W + Alpha * n.Error * input.GetAValue();
                    }
                }
            }

            return false;
        }

        IEnumerator FullCycle()
        {
            // Weights are re-randomized on every Start press, so training never continues from an
            // earlier run.
            SetRandomW();

            Log.Debug("training");
            int ep = 0;
            int trained = 0;
            while (ep < Epochs)
            {
                trained = 0;
                for (int i = 0; i < TrainSamples.Count; i++)
                {
                    var d = TrainSamples[i];

                    yield return StartCoroutine(Predict(d));

                    // good reflects the prediction made before this sample's update.
                    bool good = Learn(d);
                    if (good)
                        trained++;
                }
                Log.Debug("epoch {0} {1}/{2}", ep, trained, TrainSamples.Count);

                ep++;
                // An epoch in which every sample was already within EnoughError ends training
                // early; otherwise it stops after Epochs rounds. Test runs afterwards either way.
                if (trained == TrainSamples.Count)
                    break;
            }
            yield return StartCoroutine(Test());
        }

        /// <summary>
        /// Runs verbose predictions with whatever weights the network holds now, without learning;
        /// the Test button starts it directly, whether or not training has run.
        /// </summary>
        IEnumerator Test()
        {
            Log.Debug("testing");

            Log.Debug("test samples");
            foreach (var d in TestSamples)
            {
                yield return StartCoroutine(Predict(d, true));
            }
            Log.Debug("trained samples");
            foreach (var d in TrainSamples)
            {
                yield return StartCoroutine(Predict(d, true));
            }
            Log.Debug("done");
        }

        string text = "s";
        void OnGUI()
        {
            if (GUILayout.Button("Start"))
            {
                StartCoroutine(FullCycle());
            }

            if (GUILayout.Button("Test"))
            {
                StartCoroutine(Test());
            }
        }
    }

    /// <summary>
    /// Carries the Neuron an animated signal object is moving to; OnTargetReached reads it on
    /// arrival.
    /// </summary>
    public class Mediator : MonoBehaviour
    {
        public Neuron dest;
    }

    public class Neuron : MonoBehaviour
    {
        /// <summary>
        /// Keyed by the sending neuron, so a link's weight is looked up by its source; Output lists
        /// the same links from the sending side.
        /// </summary>
        public Dictionary<Neuron, Weight> InputWeights = new Dictionary<Neuron, Weight>();
        public List<Neuron> Output = new List<Neuron>();

        public float Error;
        public float SumValue;

        public float PersistentValue;

        /// <summary>
        /// Logistic function with slope b = 1: Sigm(0) = 0.5, Sigm(2) ≈ 0.881, tending to 0 and 1
        /// at the extremes.
        /// </summary>
        public static float Sigm(float x)
        {
            float b = 1;
            return 1 / (1 + Mathf.Exp(-1 * b * x));
        }
        
        /// <summary>
        /// Sigmoid derivative s(1 - s); it peaks at 0.25 when x is 0 and shrinks toward 0 for large
        /// |x|, which shrinks the updates in Learn for saturated nodes.
        /// </summary>
        public static float SigmD1(float x)
        {
            float b = 1;
            return b * Sigm(x) * (1 - Sigm(x));
        }

        public static Neuron Current;

        /// <summary>
        /// Adds the sender's activation times the link weight to the running sum; n must be a key
        /// in InputWeights, or the dictionary lookup throws.
        /// </summary>
        public void OnReceiveInput(Neuron n)
        {
            float w = InputWeights[n].W;
            UpdateValue(GetSumValue() + n.GetAValue() * w);
        }

        public void UpdateValue(float v)
        {
            SumValue = v;
        }

		public void StartReceive()
		{
			SumValue = 0;
		}

		public void EndReceive()
		{

		}

        public float GetSumValue()
        {
            // A node with no inputs (a bias or an input node) reads its PersistentValue, 0 included.
            if (InputWeights.Count == 0)
            {
                return PersistentValue;
            }

            return SumValue;
        }

        /// <summary>
        /// Nodes with inputs return the sigmoid of their sum, so hidden and output activations lie
        /// between 0 and 1, and targets outside that range cannot be reached.
        /// </summary>
        public float GetAValue()
        {
            if (InputWeights.Count == 0)
            {
                return PersistentValue;
            }

            return Sigm(GetSumValue());
        }

        float _currentError;
        void OnDrawGizmos()
        {
            // Eases the drawn error toward Error at 10 units per second; the sphere radius is that
            // value times 1000.
            _currentError = Mathf.MoveTowards(_currentError, Error, Time.deltaTime * 10);
            Gizmos.DrawWireSphere(transform.position, _currentError * 1000);

            foreach (var n1 in Output)
            {
                var w = n1.InputWeights[this].W;

                var clr = Color.green;
                if (w < 0)
                    clr = Color.red;

                // Multiplying a Color scales alpha too, so a weight of 0.5 draws at half
                // brightness and half opacity.
                clr *= Mathf.Abs(w);


                Debug.DrawLine(transform.position, n1.transform.position, clr);
            }
        }

		/// <summary>
		/// Sends this node's activation along every Output link. Without visual, each target
		/// receives it at once. With visual, a clone of the mediator object flies to each target
		/// over 0.5 seconds and delivery happens in OnTargetReached; Push itself waits 0.5 seconds
		/// after launching them.
		/// </summary>
		public IEnumerator Push(bool visual)
		{
            foreach (var outN in Output)
            {
				if (!visual)
				{
					outN.OnReceiveInput(this);
				}
				else
				{
					var prefab = GameObject.Find("mediator");
					var go = Instantiate(prefab);
					go.name = string.Format("{0} -> {1}", name, outN.name);
					float w = outN.InputWeights[this].W;
					// Trail width grows with the weight: w 0.5 gives (0.5+1.5)×5 = 10 times the
					// prefab width, and w -1.5 gives zero.
					w += 1.5f;
	                w *= 5;
					var tr = go.GetComponentInChildren<TrailRenderer>();
					tr.startWidth = tr.startWidth * w;
					tr.endWidth = tr.startWidth;
					var m = Scene.Create<Mediator>(go);
					m.dest = outN;
					go.transform.position = transform.position;
					StartCoroutine(go.transform.MoveTransform(outN.transform.position, 0.5f, 0, true, OnTargetReached));
				}
            }
			if (visual)
			{
				yield return new WaitForSeconds(0.5f);
			}
		}


		/// <summary>
		/// Runs on the sending node, so this is the source handed to the destination stored on the
		/// arriving object's Mediator.
		/// </summary>
		void OnTargetReached(Transform t)
		{
			var dest = t.gameObject.GetComponent<Mediator>().dest;
			dest.OnReceiveInput(this);
		}


        void OnGUI()
        {
            foreach (var kvp in InputWeights)
            {
                var inputNeuron = kvp.Key;
                var weight = kvp.Value;

                var worldPos = (inputNeuron.transform.position + transform.position)/2;
                var screenPos = Camera.main.WorldToScreenPoint(worldPos);
                // Screen points count y from the bottom while GUI rectangles count from the top,
                // so y is flipped.
                screenPos.y = Screen.height - screenPos.y;
                GUI.Label(new Rect(screenPos, Vector2.one*30), weight.W.ToString("0.00"));
            }
        }
    }

    /// <summary>
    /// A class rather than a struct, so updating W through a dictionary entry changes the shared
    /// link weight in place.
    /// </summary>
    public class Weight
    {
        public Weight(float v)
        {
            W = v;
        }

        public float W;
    }
}
