/*
 * Stores a segment's two endpoints and gives its length, plus a comparison for ordering segments
 * by length.
 */
using System;
using ElbeRen.Geometry;

namespace ImageProcessing.Radon
{
    public struct LineSegement
    {
        public Vector2D start;
        public Vector2D end;

        public double Length()
        {
            return (end - start).Magnitude;
        }

        public static int CompareLineSegmentsLength(LineSegement x, LineSegement y)
        {
            // The arguments are swapped, so sorting with this comparison puts longer segments
            // first.
            return y.Length().CompareTo(x.Length());
        }
    }
}
