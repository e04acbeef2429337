/*
 * Spline contract exposing cached point data and curve rebuilding, plus segment position kinds.
 */
using System.Collections.Generic;

namespace Utils.Splines
{
    public interface ISpline
    {
        List<SplinePointData> Cache { get; }
        void RebuildCurve();
    }

    public enum SplineSegmentType
    {
        First,
        Last,
        Middle
    }
}
