/*
 * Trains the same kind of sigmoid network to predict the next character of InputString from the
 * characters before it, then generates text. FullCycle slides a window of Layers[0] characters
 * along InputString, encoding each letter as a number from 1/26 for 'a' to 1 for 'z', and
 * backpropagates toward the character that follows. Test seeds a string with the start of
 * TestString and keeps appending the network's own predicted character, logging each guess against
 * the real next letter. Predict runs only the forward pass, so PrintResult and Learn read what
 * Decision holds afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Unity.Components.Scene;

namespace NNRealText
{
    public class NeuralNetworkRealText : MonoBehaviour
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
				// Same layout as the numeric network: a bias slot at index 0 in every layer but
				// the last.
				if (i!=Layers.Count-1)
				{
					size++;
				}
                for (int j = 0; j < size; j++)
                {
                    var n = CreateNeuron(i, j, size);
					if (i!=Layers.Count-1 && j==0)
					{
						n.PersistentValue = 1;
					}
                    list.Add(n);
                }
            }

            for (int i = 0; i < _neurons.Count - 1; i++)
            {
                var layer = _neurons[i];
                var nextLayer = _neurons[i+1];
                foreach (var n1 in layer)
                {
                    foreach (var n2 in nextLayer)
                    {
						// Checked before any input is loaded, so only the bias nodes hold 1 here.
						if (n2.PersistentValue != 1)
						{
							n1.Output.Add(n2);
							n2.InputWeights.Add(n1, new Weight(GetRandom(Weights)));
						}
                    }
                }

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

        public string InputString = "test";
		public string TestString = "test";

        string text = "s";

        float GetRandom(Vector2 v)
        {
            return Random.Range(v.x, v.y);
        }

        Neuron CreateNeuron(int i, int j, int size)
        {
            // Uses a plain sphere primitive instead of cloning a scene object; placement follows
            // the same layout.
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            var n = Scene.Create<Neuron>(go);
            go.transform.position = new Vector3(Offsets.x * i + (Random.value-0.5f)*0.3f*Offsets.x, size*Offsets.y/2 - Offsets.y * j);
            go.name = string.Format("n_{0}_{1}", i, j);
			return n;
        }

        void SetStartValues(float[] data)
        {
            // Skips the bias node at index 0, so data[0] goes to node 1 and data needs at least
            // Layers[0] entries.
            for (int i = 1; i < _neurons[0].Count; i++)
            {
                var n = _neurons[0][i];
				n.PersistentValue = data[i-1];
                n.UpdateValue(0);
            }
        }

        void SetRandomW()
        {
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
        /// Forward pass only, with the same layer-by-layer push; the result stays in Decision for
        /// the caller.
        /// </summary>
        IEnumerator Predict(float[] data)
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
        }

		/// <summary>
		/// Logs the prediction twice, once decoded to characters and once as raw numbers, reading
		/// data[0] and data[1]. The target goes after the underscore and the prediction in
		/// parentheses; with knownTarget false, the target shows as '?'.
		/// </summary>
		void PrintResult(float[] data, float t, bool knownTarget=true)
		{
			float y = Decision.GetAValue();
			float absEr = t - y;
			
			Log.Warning("result CHAR Input='{0}{1}'_'{3}'('{2}') error={4}", 
			            GetCharFromNumber(data[0]), 
			            GetCharFromNumber(data[1]), 
			            GetCharFromNumber(Decision.GetAValue()),
			            knownTarget?GetCharFromNumber(t):'?',
			            absEr);

			Log.Warning("result FLOAT Input='{0}{1}'_'{3}'('{2}') error={4}", 
			            data[0], 
			            data[1], 
			            Decision.GetAValue(),
			            knownTarget?t.ToString():"?",
			            absEr);
		}

        bool Learn(float t)
        {
            float yd = Decision.GetAValue();

            float yt = t;
            float absEr = yt - yd;

            // Same delta rule with a single float target; Decision.Error is set even when the
            // sample is already within EnoughError.
            float d = absEr * Neuron.SigmD1(Decision.GetSumValue());
            Decision.Error = d;

            if (Mathf.Abs(absEr) <= EnoughError)
                return true;

            foreach (var kvp in Decision.InputWeights)
            {
                var input = kvp.Key;
                var w = kvp.Value;

                w.W = w.W + Alpha * Decision.Error * input.GetAValue();
            }

            //prev layers, back to the first hidden one
            for (int li = _neurons.Count - 2; li > 0; li--)
            {
                var l = _neurons[li];
                // Uses output weights already changed above.
                foreach (var n in l)
                {
                    float er = 0;
                    foreach (var nOut in n.Output)
                    {
                        // Downstream Error times the link weight, summed, then scaled by the slope
                        // at this node's own sum.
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

		/// <summary>
		/// Encodes count characters starting at startIndex, so s must reach index startIndex +
		/// count - 1.
		/// </summary>
		float[] GetInput(string s, int startIndex, int count)
		{
			var arr = new float[count];
			for (int i = 0; i < count; i++)
			{
				arr[i] = GetCharNumber(s[startIndex + i]);
			}
			return arr;
		}

		/// <summary>
		/// The target is the character just after the window, so s must reach index startIndex +
		/// count.
		/// </summary>
		float GetResult(string s, int startIndex, int count)
		{
			return GetCharNumber(s[startIndex + count]);
		}

		int GetInputSize()
		{
			// Layer 0 minus its bias node, which equals Layers[0].
			return _neurons[0].Count - 1;
		}

        IEnumerator FullCycle()
        {
            SetRandomW();

			int inputSize = GetInputSize();
			// One step per window that has a following character: InputString "test" with input
			// size 2 gives 2 steps, "te"→'s' and "es"→'t'.
			float steps = InputString.Length - inputSize;
			
            Log.Debug("training");
            int ep = 0;
            int trained = 0;
            while (ep < Epochs)
            {
                float sumEr = 0;
                trained = 0;

				for (int i = 0; i < steps; i++)
				{
					float[] input = GetInput(InputString, i, inputSize);
					float target = GetResult(InputString, i, inputSize);

                    yield return StartCoroutine(Predict(input));
                    bool good = Learn(target);
                    // Sums the absolute output delta for the epoch log, including windows already
                    // within EnoughError.
                    sumEr += Mathf.Abs(Decision.Error);

                    if (good)
                        trained++;
				}

                Log.Debug("epoch {0} {1}/{2} er={3}", ep, trained, steps, sumEr);

                ep++;
                // Stops early once every window is within EnoughError in one epoch; steps is a
                // float holding a small whole count, so the comparison is exact.
                if (trained == steps)
                    break;
            }
            yield return StartCoroutine(Test());
        }

		IEnumerator Test()
        {
            Log.Debug("testing");

            Log.Debug("test samples");
			int inputSize = GetInputSize();
			
			// Seeds the generated string with the first inputSize characters of TestString. Each
			// step predicts from the window at i, which is always the last inputSize characters of
			// ns, because ns grows by one per step.
			string ns = TestString.Substring(0, inputSize);
			int tl = TestString.Length - inputSize;
			for (int i = 0; i < tl; i++)
			{
				float[] input = GetInput(ns, i, inputSize);
				
				yield return StartCoroutine(Predict(input));
				
				// The target comes from TestString, so each guess is compared with the real next
				// letter even when the window holds earlier guesses.
				PrintResult(input, GetResult(TestString, i, inputSize));

				// Decodes the output back to a character and appends it for the next window.
				var c = GetCharFromNumber(Decision.GetAValue());
				ns += c;
				Log.Debug(ns);
			
			}
            Log.Debug("done");
        }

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


        float GetCharNumber(char c)
        {
            // 'a' maps to 1/26 ≈ 0.038 and 'z' to 1; characters outside a–z fall outside that
            // range, a space giving -64/26 ≈ -2.46.
            int ci = c - 'a' + 1;
            return ci / 26f;
        }

        char GetCharFromNumber(float v)
        {
            // Inverse of GetCharNumber with rounding: 0.5 gives 0.5×26 + 96 = 109, which is 'm'.
            int ci = Mathf.RoundToInt(v * 26 + ('a' - 1));
            return (char)ci;
        }

		void Update()
		{
		}
    }

    /// <summary>
    /// Destination Neuron for an animated signal object, read on arrival.
    /// </summary>
    public class Mediator : MonoBehaviour
    {
        public Neuron dest;
    }

    public class Neuron : MonoBehaviour
    {
        public Dictionary<Neuron, Weight> InputWeights = new Dictionary<Neuron, Weight>();
        public List<Neuron> Output = new List<Neuron>();

        public float Error;
        public float SumValue;

        public float PersistentValue;

        public static float Sigm(float x)
        {
            float b = 1;
            return 1 / (1 + Mathf.Exp(-1 * b * x));
        }
        
        public static float SigmD1(float x)
        {
            float b = 1;
            return b * Sigm(x) * (1 - Sigm(x));
        }

        public static Neuron Current;

        /// <summary>
        /// Accumulates the sender's activation times the link weight into the sum; a sender missing
        /// from InputWeights makes the lookup throw.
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
            // A node reports its PersistentValue whenever that value is nonzero, whether or not it
            // has inputs. An input whose value is 0 therefore falls through to SumValue, which
            // SetStartValues set to 0, so its activation is Sigm(0) = 0.5.
            if (PersistentValue != 0)
            {
                return PersistentValue;
            }

            return SumValue;
        }

        public float GetAValue()
        {
            if (PersistentValue != 0)
            {
                return PersistentValue;
            }

            return Sigm(GetSumValue());
        }

        void OnDrawGizmos()
        {
            foreach (var n1 in Output)
            {
                var w = n1.InputWeights[this].W;

                var clr = Color.green;
                if (w < 0)
                    clr = Color.red;

                clr *= Mathf.Abs(w);


                Debug.DrawLine(transform.position, n1.transform.position, clr);
            }
        }

		/// <summary>
		/// Same delivery as the numeric network but faster: signal objects travel for 0.05 seconds
		/// and Push waits 0.051 seconds. Trail width uses (w+1.5)×10, so w 0.5 gives 20 times the
		/// prefab width.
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
					w += 1.5f;
	                w *= 10;
					var tr = go.GetComponentInChildren<TrailRenderer>();
					tr.startWidth = tr.startWidth * w;
					tr.endWidth = tr.startWidth;
					var m = Scene.Create<Mediator>(go);
					m.dest = outN;
					go.transform.position = transform.position;
					StartCoroutine(go.transform.MoveTransform(outN.transform.position, 0.05f, 0, false, OnTargetReached));
				}
            }
			if (visual)
			{
				yield return new WaitForSeconds(0.051f);
			}
		}

		/// <summary>
		/// Delivers from this sending node to the destination recorded on the arrived signal
		/// object.
		/// </summary>
		void OnTargetReached(Transform t)
		{
			var dest = t.gameObject.GetComponent<Mediator>().dest;
			dest.OnReceiveInput(this);
		}
    }

    /// <summary>
    /// Shared by reference, so Learn's updates through InputWeights entries change the link itself.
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
