using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils.Splines
{
    /// <summary>
    /// Catmull-Rom spline through Points. t runs from 0 at the first point to 1 at the last, each
    /// span between neighbouring points taking an equal share; the end points are repeated to shape
    /// the first and last spans.
    /// </summary>
    [Serializable]
    public class Spline
    {
        public List<Vector3> Points = new List<Vector3>();

        public Vector3 GetPositionAt(float t)
        {
            int i;
            float u = Locate(t, out i);
            Vector3 p0 = Point(i - 1), p1 = Point(i), p2 = Point(i + 1), p3 = Point(i + 2);
            return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u)
                + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
        }

        /// <summary>
        /// Derivative of the position by t (not normalized).
        /// </summary>
        public Vector3 GetTangentAt(float t)
        {
            int i;
            float u = Locate(t, out i);
            Vector3 p0 = Point(i - 1), p1 = Point(i), p2 = Point(i + 1), p3 = Point(i + 2);
            Vector3 d = 0.5f * ((p2 - p0) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (2f * u)
                + (3f * p1 - p0 - 3f * p2 + p3) * (3f * u * u));
            return d * (Points.Count - 1);
        }

        /// <summary>
        /// Unit vector square to the tangent, on the side of up.
        /// </summary>
        public Vector3 GetNormalAt(float t, Vector3 up)
        {
            Vector3 tangent = GetTangentAt(t);
            return Vector3.Cross(Vector3.Cross(tangent, up), tangent).normalized;
        }

        private Vector3 Point(int i)
        {
            return Points[Mathf.Clamp(i, 0, Points.Count - 1)];
        }

        /// <summary>
        /// Span index of t and the position 0..1 inside that span.
        /// </summary>
        private float Locate(float t, out int span)
        {
            int spans = Mathf.Max(Points.Count - 1, 1);
            float s = Mathf.Clamp01(t) * spans;
            span = Mathf.Min((int)s, spans - 1);
            return s - span;
        }
    }

    public class SplinePointData
    {
    }
}
