/*
 * Runs a small neuron network. Every Freq seconds, Update sums the Power of the Result neuron's
 * inputs by transmitter type and shows the totals in the Result text object. It then resets the
 * start neurons and pushes each one as a coroutine. Links are edited through the static
 * NNeuron.Current1 and Current2 selection: once both are set, any link between them is removed on
 * both sides, the links are redrawn and the selection is cleared. An on-screen Reset button
 * reloads the scene.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class NNetwork : MonoBehaviour {
    public List<NNeuron> Start = new List<NNeuron>();
    public NNeuron Result;
    public float Freq = 2f;
    
    float _timer = 0;

    public void SetStartValues () {
        foreach (NNeuron s in Start) {
            s.ResetPower();
        }
    }

    void OnGUI () {
        if (GUILayout.Button ("Reset")) {
            Application.LoadLevel(Application.loadedLevel);
        }
    }

    void Update () {
        _timer += Time.deltaTime;

        if( _timer > Freq ){
            float serotonin = 0;
            float dopamine = 0;
            float noradrenaline = 0;

            // Inputs of other types add nothing, and the sums are read before the start neurons
            // are reset for the next push.
            foreach (NNeuron e in Result.Input) {
                if (e.Type == global::App.Data.Transmitter.Serotonin) {
                    serotonin += e.Power;
                }

                if (e.Type == global::App.Data.Transmitter.Dopamine) {
                    dopamine += e.Power;
                }

                if (e.Type == global::App.Data.Transmitter.Noradrenaline) {
                    noradrenaline += e.Power;
                }
            }

            GameObject.Find ("Result").GetComponent<Text>().text = string.Format ("result S={0} D={1} N={2}", serotonin, dopamine, noradrenaline);
            _timer = 0;
            
            SetStartValues();
            
            foreach (NNeuron e in Start) {
                StartCoroutine(e.Push());
            }
        }

        if (Input.GetKeyDown (KeyCode.Escape)) {
            Reset ();
        }

        // This only removes a link; when the two neurons are not linked, nothing is added and the
        // selection is still cleared.
        if (NNeuron.Current1 != null && NNeuron.Current2 != null) {
            if (NNeuron.Current1.Output.Contains (NNeuron.Current2)) {
                NNeuron.Current1.Output.TryRemove (NNeuron.Current2);
                NNeuron.Current2.Input.TryRemove (NNeuron.Current1);
            
            } else if (NNeuron.Current2.Input.Contains (NNeuron.Current1)) {
                NNeuron.Current2.Input.TryRemove (NNeuron.Current1);
                NNeuron.Current1.Output.TryRemove (NNeuron.Current2);
            }

            NNeuron.Current2.UpdateLinks ();
            NNeuron.Current1.UpdateLinks ();
        
            Reset ();
        }
    
        if (NNeuron.Current1 != null) {
            Vector3 mpos = Input.mousePosition;
            
            // ScreenToWorldPoint reads z as the distance from the camera, so this puts the point
            // on the world z = 0 plane for a camera looking along z.
            mpos.z = -Camera.main.transform.position.z;
            
            Vector3 worldPoint = Camera.main.ScreenToWorldPoint (mpos);
            
            Debug.DrawLine ( NNeuron.Current1.transform.position, worldPoint, Color.green );
        }
    }

    void Reset () {
        NNeuron.Current1 = null;
        NNeuron.Current2 = null;
    }   
}
