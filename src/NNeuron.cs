/*
 * Models a clickable node that passes a colored signal strength along its links. A node that
 * receives input takes the strongest output among its Input nodes, along with that node's Type,
 * redraws its color and label, then sends animated trail objects to each Output node and, 0.6
 * seconds later, triggers those nodes in turn. Output links are built in Awake from each node's
 * Input list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Unity.Components;
using Unity.Components.Scene;
using App.Data;
using Unity.Components.UI;

public class NNeuron : MonoBehaviour
{
    public bool IsActive = true;
    public float Modifier = -1f;

    public static ColorsViewConfig ColorsConfig;

	public float PersistentPower;
	public Transmitter Type;
	public float Power;

    public List<NNeuron> Input = new List<NNeuron>();
    public List<NNeuron> Output = new List<NNeuron>();

    public static NNeuron Current1;
    public static NNeuron Current2;

    public void UpdateLinks()
    {
        foreach (var n1 in Input)
        {
            n1.Output.TryAdd(this);
        }
    }

    UnityEngine.UI.Text _text;
    public static WorldInScreenDrawer WSD;

    void Awake()
    {
        // Clones the TextProt UI element as this node's label and places it at the node's screen
        // position.
        _text = GameObject.Find("TextProt").CloneUIElement().GetComponent<UnityEngine.UI.Text>();
        _text.transform.localPosition = Camera.main.WorldToScreenPoint(transform.position);
        _text.name = name + "_text";

        UpdateLinks();
        Redraw();
    }

    void Redraw()
    {
        GetComponentInChildren<MeshRenderer>().material.color = GetColor();

        _text.text = string.Format("{0}", Power);

        // A Modifier of -1, the default, is left out of the label.
        if (Modifier!=-1)
            _text.text += "(" + Modifier.ToString() + ")";
    }

    Color GetColor()
    {
        if (ColorsConfig == null)
        {
            // Loaded once from Resources and shared by all nodes through the static field.
            ColorsConfig = UnityEngine.Resources.Load<ColorsViewConfig>("ColorsConfig");
        }

        return ColorsConfig.GetTransmitterColor(Type);
    }

    void OnMouseDown()
    {
        // The first click fills Current1 and the second fills Current2; later clicks change
        // nothing while both are set.
        if (Current1 == null)
        {
            Current1 = this;
        }
        else if (Current2 == null)
        {
            Current2 = this;
        }
    }

    public float GetOutput()
    {
        // Power plus Modifier, floored at 0: Power 3 with the default Modifier -1 gives 2, and
        // Power 0.5 gives 0.
        return Mathf.Max(0,Power+Modifier);
    }

    public void ResetPower()
    {
        Power = PersistentPower;
    }

    public void CalculateValueFromInputs()
    {
        // Outputs are never below 0, so any input beats float.MinValue and maxInput is set
        // whenever Input is non-empty; ties keep the earliest input.
        float max = float.MinValue;
        NNeuron maxInput=null;
        foreach (var input in Input)
        {
            var v = input.GetOutput();
            if (v > max)
            {
                max = v;
                maxInput = input;
            }
        }

        Power = maxInput.GetOutput();
        Type = maxInput.Type;
        Redraw();
    }

    public void OnReceiveInput(NNeuron n)
    {
        if (!IsActive)
            return;

        CalculateValueFromInputs();
        StartCoroutine(Push());
    }

    public IEnumerator Push()
    {
        Redraw();

        foreach (var outN in Output)
        {
            var go = Instantiate(GameObject.Find("mediator"));
            var m = Scene.Create<Mediator>(go);
            m.dest = outN;
            var tr = go.GetComponentInChildren<TrailRenderer>();
            var clr = GetColor();
            tr.material.color = clr;
            go.transform.localScale = Vector3.one*0.3f;
            go.transform.position = transform.position;
            StartCoroutine(go.transform.MoveTransform(outN.transform.position, 0.5f, 0, true, null));
        }

        // Delivery waits 0.6 seconds rather than for arrival, since the moves pass no callback;
        // each receiving node then recomputes from all its inputs, not only this sender.
        yield return new WaitForSeconds(0.6f);

        foreach (var outN in Output)
        {
            outN.OnReceiveInput(this);
        }
    }

    void OnDrawGizmos()
    {
        foreach (var n in Output)
        {
            if (n != null)
            {
                Debug.DrawLine(transform.position, n.transform.position, Color.white);
            }
        }
    }
}
