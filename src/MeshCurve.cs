/*
 * Pairs a curve type with its mesh, transform and speed as one value.
 */
using UnityEngine;

public struct MeshCurve {
    public CurveType Type;
    public Mesh      Mesh;
    public Transform Xform;
    public float     Speed;

    public MeshCurve( CurveType type, Mesh m, Transform t, float s )
    {
        Type = type;
        Mesh = m;
        Xform = t;
        Speed = s;
    }
}
