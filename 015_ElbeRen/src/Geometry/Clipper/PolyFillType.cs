/*
 * Two enums choosing a polygon fill rule and whether a polygon is subject or clip.
 */
namespace ElbeRen.Geometry.Clipper
{
    public enum PolyFillType { pftEvenOdd, pftNonZero }
    public enum PolyType { ptSubject, ptClip };
}
