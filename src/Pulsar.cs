/*
 * Animates a "_PulseProgress" shader float on a list of materials, ramping it from 0 toward 1
 * after a randomized delay and at a randomized speed. Init picks the delay and speed, optionally
 * copying the ranges from another Pulsar, and registers this object's renderer material. Update
 * counts time, starts a pulse once the delay passes and materials exist, and writes the value
 * every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pulsar : MonoBehaviour
{
    public Pulsar Parent;
    public float MaxDelay = 1f;
    public float MinDelay;
    public float MaxSpeed = 1f;
    public float MinSpeed;
    public float Speed = 1f;
    public float Delay;
    public float PulseProgress;
    public bool StandAlone;

    float _timer;
    bool _pulsate;

    public List<Material> Materials = new List<Material>();

    void Start()
    {
        Init(null);
    }

    void Awake()
    {
        PulseProgress = 0f;
        foreach (var mat in Materials)
        {
            mat.SetFloat("_PulseProgress", PulseProgress);
        }
    }

    public bool IsInited()
    {
        return Materials.Count > 0;
    }

    public void StoreParent(Pulsar parent)
    {
        Parent = parent;
        // Disabling stops Update, so this object does not pulse until it is enabled again.
        enabled = false;
    }

    public void Init(Pulsar parent)
    {
        if (parent)
        {
            MinDelay = parent.MinDelay;
            MaxDelay = parent.MaxDelay;
            MinSpeed = parent.MinSpeed;
            MaxSpeed = parent.MaxSpeed;
        }

        Delay = Random.Range(MinDelay, MaxDelay);
        Speed = Random.Range(MinSpeed, MaxSpeed);

        var mr = GetComponent<MeshRenderer>();
        if (mr)
        {
            // sharedMaterial changes every renderer that uses it, while material gives this
            // renderer its own copy.
            if(!StandAlone)
            {
                AddMaterial(mr.sharedMaterial);
            }
            else
            {
                AddMaterial(mr.material);
            }
        }
    }

    public void AddMaterial(Material mat)
    {
        mat.SetFloat("_PulseProgress", PulseProgress);
        Materials.Add(mat);
    }

    void Update()
    {
        _timer += Time.deltaTime;
        if (_timer >= Delay)
        {
            _timer = 0f;

            _pulsate = IsInited();
        }

        if (_pulsate)
        {
            foreach (var mat in Materials)
            {
                // The value is written before the increment, so a value of 1 or more is never
                // sent; for example, with Speed 2 the pulse ends after about half a second.
                mat.SetFloat("_PulseProgress", PulseProgress);
            }

            PulseProgress += Time.deltaTime * Speed;
            if (PulseProgress >= 1f)
            {
                PulseProgress = 0f;
                _pulsate = false;
            }
        }
    }
}
