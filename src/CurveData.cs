/*
 * Holds one curve entry's position, normal, tangent, type, length, W and speed, with a zeroed
 * placeholder and a check for flight-style types.
 */
using UnityEngine;

public struct CurveData {
    public Vector3   Pos;
    public Vector3   Normal;
    public Vector3   Tan;
    public bool      Curved;
    public CurveType Type;
    public float     Length;
    public float     W;
    public float     Speed;

    public CurveData( Vector3 p, Vector3 n, Vector3 t, CurveType type, float len, float speed=1, float w=1 )
    {
        Pos    = p;
        Normal = n;
        Tan    = t;
        // Curved is derived from the type, so it only matches Type when the entry is built through
        // this constructor.
        Curved = type != CurveType.Straight;
        Type   = type;
        Length = len;
        W      = w;
        Speed  = speed;
    }

    /// <summary>
    /// Returns a zeroed entry of type Straight with W of 0 but Speed of 1, whereas
    /// default(CurveData) would have Speed 0.
    /// </summary>
    public static CurveData Dummy()
    {
        CurveData c = new CurveData();
        c.Pos    = Vector3.zero;
        c.Normal = Vector3.zero;
        c.Tan    = Vector3.zero;
        c.Curved = false;
        c.Type   = CurveType.Straight;
        c.Length = 0;
        c.W      = 0;
        c.Speed  = 1;
        return c;
    }

    public bool IsFlight()
    {
        return Type == CurveType.Cutscene || Type == CurveType.Flight || Type == CurveType.Flight2;
    }
}
