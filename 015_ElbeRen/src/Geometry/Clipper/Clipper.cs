// Stand-in for the Clipper polygon clipping class this folder once held (outside code that is no
// longer served in this form). It keeps only the members Geometry2D calls and hands the work on
// to the served Clipper2 package.
using System.Collections.Generic;
using Clipper2Lib;

namespace ElbeRen.Geometry.Clipper
{
    public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor }

    /// <summary>
    /// An integer polygon vertex.
    /// </summary>
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return "(" + X + "," + Y + ")";
        }
    }

    /// <summary>
    /// Collects subject and clip polygons and runs a boolean operation on them.
    /// </summary>
    public class Clipper
    {
        private readonly Paths64 subjects = new Paths64();
        private readonly Paths64 clips = new Paths64();

        public bool AddPolygon(List<IntPoint> aPolygon, PolyType aPolyType)
        {
            if (aPolygon.Count < 3)
                return false;
            (aPolyType == PolyType.ptSubject ? subjects : clips).Add(ToPath(aPolygon));
            return true;
        }

        public bool AddPolygons(List<List<IntPoint>> aPolygons, PolyType aPolyType)
        {
            var result = false;
            foreach (var polygon in aPolygons)
                result |= AddPolygon(polygon, aPolyType);
            return result;
        }

        /// <summary>
        /// Clears the solution and fills it with the result polygons. Clipper2 uses one fill rule
        /// for both operands; the subject's is taken.
        /// </summary>
        public bool Execute(ClipType aClipType, List<List<IntPoint>> aSolution, PolyFillType aSubjFillType, PolyFillType aClipFillType)
        {
            var engine = new Clipper64();
            engine.AddSubject(subjects);
            engine.AddClip(clips);
            var solution = new Paths64();
            var succeeded = engine.Execute(ToClipType(aClipType), ToFillRule(aSubjFillType), solution);
            aSolution.Clear();
            aSolution.AddRange(FromPaths(solution));
            return succeeded;
        }

        /// <summary>
        /// Grows (positive delta) or shrinks (negative delta) the polygons, with square corners.
        /// </summary>
        public static List<List<IntPoint>> OffsetPolygons(List<List<IntPoint>> aPolygons, double aDelta)
        {
            var paths = new Paths64();
            foreach (var polygon in aPolygons)
                paths.Add(ToPath(polygon));
            return FromPaths(Clipper2Lib.Clipper.InflatePaths(paths, aDelta, JoinType.Square, EndType.Polygon));
        }

        private static Path64 ToPath(List<IntPoint> aPolygon)
        {
            var path = new Path64(aPolygon.Count);
            foreach (var p in aPolygon)
                path.Add(new Point64(p.X, p.Y));
            return path;
        }

        private static List<List<IntPoint>> FromPaths(Paths64 aPaths)
        {
            var result = new List<List<IntPoint>>(aPaths.Count);
            foreach (var path in aPaths)
            {
                var polygon = new List<IntPoint>(path.Count);
                foreach (var p in path)
                    polygon.Add(new IntPoint(p.X, p.Y));
                result.Add(polygon);
            }
            return result;
        }

        private static Clipper2Lib.ClipType ToClipType(ClipType aClipType)
        {
            switch (aClipType)
            {
                case ClipType.ctIntersection: return Clipper2Lib.ClipType.Intersection;
                case ClipType.ctUnion: return Clipper2Lib.ClipType.Union;
                case ClipType.ctDifference: return Clipper2Lib.ClipType.Difference;
                default: return Clipper2Lib.ClipType.Xor;
            }
        }

        private static FillRule ToFillRule(PolyFillType aFillType)
        {
            return aFillType == PolyFillType.pftEvenOdd ? FillRule.EvenOdd : FillRule.NonZero;
        }
    }
}
