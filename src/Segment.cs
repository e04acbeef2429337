/*
 * Stores one segment's length, direction and whether it is curved.
 */
using UnityEngine;

public struct Segment {
    public float    Length;
    public Vector3  Dir;
    public bool     Curved;

    public Segment( float len, Vector3 dir, bool curved )
    {
        Length = len;
        Dir = dir;
        Curved = curved;
    }
}
