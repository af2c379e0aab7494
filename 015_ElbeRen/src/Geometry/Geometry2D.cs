/*
 * Static helpers for 2D geometry on Vector2D and PointF values: distances, axis-aligned bounds, an
 * even-odd point-in-polygon test, shoelace area, the average colour under a set of polygons in a
 * bitmap, and polygon boolean operations delegated to the Clipper library. The boolean operations
 * scale float coordinates by ClipperScale into integer points, run one Clipper execution, and
 * scale the resulting polygons back with ClipperScaleInv. Coordinates therefore survive a round
 * trip only to 0.01 units. ComputeAverageHsv uses GetMinSupport to limit its pixel scan and
 * PointInPolygon to choose which pixels to average.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ElbeRen.ColorSpace;

namespace ElbeRen.Geometry
{
  public static class Geometry2D
  {
    /// <summary>
    /// Multiplier from float coordinates to Clipper integer coordinates; the later long cast
    /// truncates toward zero, so 12.345 becomes 1234 and returns as 12.34.
    /// </summary>
    private const int ClipperScale = 100;
    /// <summary>
    /// Must stay the reciprocal of ClipperScale, or polygons come back from Clipper at a different
    /// scale than they went in.
    /// </summary>
    private const float ClipperScaleInv = 0.01f;

    public static bool IsCloserThan(PointF aPointF, PointF bPointF, float distance)
    {
      return (ElbeRen.Geometry.Geometry2D.Distance(aPointF, bPointF) < distance);
    }

    public static float Distance(PointF aPointF, PointF bPointF)
    {
      var distsqr = (aPointF.X - bPointF.X) * (aPointF.X - bPointF.X) + (aPointF.Y - bPointF.Y) * (aPointF.Y - bPointF.Y);
      // Coincident points give a zero sum of squares, which is returned directly without calling
      // Sqrt.
      if (distsqr <= 0.0f)
        return 0.0f;
      return (float) System.Math.Sqrt(distsqr);
    }

    /// <summary>
    /// Returns a signed perpendicular distance: the implicit line equation through p1 and p2 is
    /// evaluated at p and divided by the segment length. For example, p1=(0,0), p2=(1,0), p=(0,2)
    /// gives 2/1 = 2, and mirroring p across the line flips the sign.
    /// </summary>
    public static float DistanceToLine(Vector2D p1, Vector2D p2, Vector2D p)
    {
      var lineLength = Distance((PointF) p1, (PointF) p2);
      // A degenerate line (p1 equal to p2) has no direction, so 0 is returned instead of dividing
      // by a zero length.
      if (lineLength <= 1e-19f)
        return 0.0f;
      var signedDistance = (p1.Y - p2.Y) * p.X + (p2.X - p1.X) * p.Y + (p1.X*p2.Y - p2.X*p1.Y);
      signedDistance /= lineLength;
      return signedDistance;
    }

    public static RectangleF GetMinSupport(List<Vector2D> vecs)
    {
      return GetMinSupport(vecs.ToArray());
    }

    /// <summary>
    /// Returns the axis-aligned bounding rectangle of the points and needs at least one point,
    /// because vecs[0] seeds all four extremes. For (1,5),(3,2),(-1,4) this gives minX -1, maxX 3,
    /// minY 2, maxY 5, so the rectangle is (-1,2,4,3).
    /// </summary>
    public static RectangleF GetMinSupport(Vector2D[] vecs)
    {
      var minX = vecs[0].X;
      var minY = vecs[0].Y;
      var maxX = vecs[0].X;
      var maxY = vecs[0].Y;

      for (var i = 1; i < vecs.Length; i++)
      {
        var v = vecs[i];

        // else-if is enough here: min and max start equal, so a value cannot be both below the
        // current min and above the current max.
        if (v.X < minX) minX = v.X;
        else if (v.X > maxX) maxX = v.X;
        if (v.Y < minY) minY = v.Y;
        else if (v.Y > maxY) maxY = v.Y;
      }
      return new RectangleF(minX, minY, maxX - minX, maxY - minY);
    }

    /// <summary>
    /// Unions the bounds of every polygon; an empty list returns RectangleF.Empty.
    /// </summary>
    public static RectangleF GetMinSupport(List<Vector2D[]> polys)
    {
      var haveRectangle = true;
      var resultCRectangle = RectangleF.Empty;
      foreach (var poly in polys)
      {
        var polyBounds = GetMinSupport(poly);
        // The first polygon's bounds seed the result directly; a union with RectangleF.Empty would
        // stretch the rectangle to include the origin.
        if (haveRectangle)
        {
          resultCRectangle = polyBounds;
          haveRectangle = false;
        }
        else
          resultCRectangle = RectangleF.Union(resultCRectangle, polyBounds);
      }
      return resultCRectangle;
    }
    /// <summary>
    /// Even-odd crossing test that toggles result for each edge lying above p at p.X. Polygons with
    /// fewer than three vertices are never hit. Example: for the square (0,0),(2,0),(2,2),(0,2) and
    /// p=(1,1), only the top edge toggles, so the result is true.
    /// </summary>
    public static bool PointInPolygon(Vector2D p, Vector2D[] poly)
    {
      var result = false;

      var cntVertex = poly.Length;
      if (cntVertex < 3) return result;

      // j starts at the last vertex so the closing edge from last to first is tested as well.
      var j = new Vector2D(poly[cntVertex - 1].X, poly[cntVertex - 1].Y);
      for (var i = 0; i < cntVertex; i++)
      {
        var k = new Vector2D(poly[i].X, poly[i].Y);
        Vector2D leftEnd;
        Vector2D rightEnd;
        if (k.X > j.X)
        {
          leftEnd = j;
          rightEnd = k;
        }
        else
        {
          leftEnd = k;
          rightEnd = j;
        }

        // The first clause holds only when p.X lies in the half-open x-range of the edge, so a
        // shared vertex is counted once and vertical edges are always skipped. Because of this,
        // rightEnd.X - leftEnd.X is positive, and the cross-multiplied second clause means p.Y is
        // below the edge's y at p.X, without any division.
        if (((k.X < p.X) == (p.X <= j.X))
           && ((p.Y - leftEnd.Y) * (rightEnd.X - leftEnd.X) < (rightEnd.Y - leftEnd.Y) * (p.X - leftEnd.X)))
        {
          result = !result;
        }
        j = k;
      }
      return result;
    }

    /// <summary>
    /// Shoelace formula. cnt is the index of the last vertex; the closing term from last to first
    /// is added before the consecutive pairs. Abs makes the winding direction irrelevant, and fewer
    /// than three vertices give 0. For the 2x2 square the sum is 0+0+4+4=8, so the area is 4.
    /// </summary>
    public static float PolygonArea(Vector2D[] poly)
    {
      var area = 0.0f;
      var cnt = poly.Length - 1;
      if (cnt < 2) return area;
      area = poly[cnt].X * poly[0].Y - poly[0].X * poly[cnt].Y;
      for (var i = 0; i < cnt; i++)
      {
        area += poly[i].X * poly[i + 1].Y - poly[i + 1].X * poly[i].Y;
      }
      return System.Math.Abs(area / 2.0f);
    }

    /// <summary>
    /// Areas are summed per polygon without a union, so overlapping regions count once for each
    /// polygon that covers them.
    /// </summary>
    public static float PolygonAreaCombined(List<Vector2D[]> polygons)
    {
      float combinedarea = 0.0f;
      foreach (var polygon in polygons)
      {
        combinedarea += PolygonArea(polygon);
      }
      return combinedarea;
    }

    /// <summary>
    /// Averages the RGB of pixels whose integer coordinates fall inside at least one polygon and
    /// converts that average to HSV. Only the polygons' bounding box, clipped to the image, is
    /// scanned, but the whole bitmap is locked as 24-bit RGB.
    /// </summary>
    public unsafe static Hsv ComputeAverageHsv(Bitmap rgbImage, List<Vector2D[]> polygons)
    {
      var width = rgbImage.Width;
      var height = rgbImage.Height;
      var intersectRectangle = ElbeRen.Geometry.Geometry2D.GetMinSupport(polygons);
      // Growing the bounds by one on each side keeps the rounding below from cutting off edge
      // pixels.
      intersectRectangle.Inflate(1.0f, 1.0f);
      var rect = Rectangle.Round(intersectRectangle);
      // Clipping to the image keeps the pointer walk inside the locked bitmap.
      rect.Intersect(new Rectangle(0, 0, width, height));
      var RectangleLeft = rect.Location.X;
      var RectangleTop = rect.Location.Y;
      var RectangleRight = rect.Right;
      var RectangleBottom = rect.Bottom;
      float surfaceRed = 0.0f;
      float surfaceGreen = 0.0f;
      float surfaceBlue = 0.0f;
      int numRgbPixel = 0;
      var bitmapData = rgbImage.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
      var stride = bitmapData.Stride;
      // Bytes to skip after each scanned row to reach RectangleLeft on the next row: the stride
      // minus the row's width of 3-byte pixels. With stride 300, Left 10 and Right 40, offset is
      // 300-90=210, and 90+210 is one full stride.
      var offset = stride - RectangleRight * 3 + RectangleLeft * 3;
      // Points at the first pixel of the clipped rectangle: RectangleTop rows down, RectangleLeft
      // pixels across.
      var ptr = (byte*)bitmapData.Scan0.ToPointer() + RectangleTop * stride + RectangleLeft * 3;
      for (var y = RectangleTop; y < RectangleBottom; y++)
      {
        for (var x = RectangleLeft; x < RectangleRight; x++)
        {
          foreach (var polygon in polygons)
          {
            var p = new Vector2D(x, y);
            if (PointInPolygon(p, polygon))
            {
              // Format24bppRgb stores each pixel in memory as blue, green, red, so ptr[2] is red
              // and ptr[0] is blue.
              surfaceRed += ptr[2];
              surfaceGreen += ptr[1];
              surfaceBlue += ptr[0];
              numRgbPixel += 1;
              // Stops after the first matching polygon so a pixel covered by several polygons is
              // summed once.
              break;
            }
          }
          ptr += 3;
        }

        ptr += offset;
      }

      // The lock must be released before returning so the bitmap can be used again.
      rgbImage.UnlockBits(bitmapData);

      // Each channel average is truncated to a byte by the cast.
      var rgb = new RGB((Byte)(surfaceRed / numRgbPixel), (Byte)(surfaceGreen / numRgbPixel), (Byte)(surfaceBlue / numRgbPixel));
      var local_hsv = new ElbeRen.ColorSpace.Hsv();
      ElbeRen.ColorSpace.ColorConverter.RGB2HSV(rgb, local_hsv);
      return local_hsv;
    }

    #region libraryInterface

    private static List<Clipper.IntPoint> Vector2DArray2Polygon(Vector2D[] poly)
    {
      var result = new List<Clipper.IntPoint>(poly.Length);

      for (var i = 0; i < poly.Length; i++)
      {
        var v = poly[i];
        // Scaling happens before the long cast, so precision below 1/ClipperScale is dropped.
        result.Add(new Clipper.IntPoint((long) (v.X*ClipperScale), (long) (v.Y*ClipperScale)));
      }
      return result;
    }

    private static Vector2D[] Polygon2Vector2DArray(List<Clipper.IntPoint> poly)
    {
      var result = new Vector2D[poly.Count];

      for (var i = 0; i < poly.Count; i++)
      {
        var p = poly[i];
        result[i] = new Vector2D(p.X*ClipperScaleInv, p.Y*ClipperScaleInv);
      }
      return result;
    }

    private static List<Vector2D[]> Polygons2Vector2DArrayList(List<List<Clipper.IntPoint>> polys)
    {
      var result = new List<Vector2D[]>(polys.Count);

      for (var i = 0; i < polys.Count; i++)
      {
        var p = polys[i];
        result.Add(Polygon2Vector2DArray(p));
      }
      return result;
    }

    private static List<List<Clipper.IntPoint>> Vector2DArrayList2Polygons(List<Vector2D[]> polys)
    {
      var result = new List<List<Clipper.IntPoint>>(polys.Count);

      for (var i = 0; i < polys.Count; i++)
      {
        var p = polys[i];
        result.Add(Vector2DArray2Polygon(p));
      }
      return result;
    }

    #region Callculate Polygons
    /// <summary>
    /// Gets output polygons that result from intersecting the input polygons.
    /// </summary>
    public static List<Vector2D[]> IntersectPolygons(Vector2D[] polyA, Vector2D[] polyB)
    {
      // Both polygons use the even-odd fill rule; the intersection can produce several separate
      // polygons or an empty list.
      var plA = Vector2DArray2Polygon(polyA);
      var plB = Vector2DArray2Polygon(polyB);
      var result = new List<List<Clipper.IntPoint>>();
      var clp = new Clipper.Clipper();
      clp.AddPolygon(plA, Clipper.PolyType.ptSubject);
      clp.AddPolygon(plB, Clipper.PolyType.ptClip);
      clp.Execute(Clipper.ClipType.ctIntersection, result, Clipper.PolyFillType.pftEvenOdd, Clipper.PolyFillType.pftEvenOdd);

      return Polygons2Vector2DArrayList(result);
    }

    /// <summary>
    /// Gets output polygons that result from excluding areas that are included by both input polygons.
    /// </summary>
    public static List<Vector2D[]> XorPolygons(Vector2D[] polyA, Vector2D[] polyB)
    {
      // Unlike IntersectPolygons, XOR uses the non-zero fill rule for subject and clip.
      var plA = Vector2DArray2Polygon(polyA);
      var plB = Vector2DArray2Polygon(polyB);
      var result = new List<List<Clipper.IntPoint>>();
      var clp = new Clipper.Clipper();
      clp.AddPolygon(plA, Clipper.PolyType.ptSubject);
      clp.AddPolygon(plB, Clipper.PolyType.ptClip);
      clp.Execute(Clipper.ClipType.ctXor, result, Clipper.PolyFillType.pftNonZero, Clipper.PolyFillType.pftNonZero);

      return Polygons2Vector2DArrayList(result);
    }

    public static List<Vector2D[]> XorPolygons(List<Vector2D[]> polysA, Vector2D[] polyB)
    {
      // Here polyB is the subject and the list is the clip; XOR is symmetric, so the roles do not
      // change the covered region.
      var plB = Vector2DArray2Polygon(polyB);
      var plA = Vector2DArrayList2Polygons(polysA);
      var result = new List<List<Clipper.IntPoint>>();
      var clp = new Clipper.Clipper();
      clp.AddPolygon(plB, Clipper.PolyType.ptSubject);
      clp.AddPolygons(plA, Clipper.PolyType.ptClip);
      clp.Execute(Clipper.ClipType.ctXor, result, Clipper.PolyFillType.pftNonZero, Clipper.PolyFillType.pftNonZero);

      return Polygons2Vector2DArrayList(result);
    }

    /// <summary>
    /// Gets output polygons that result from removing areas in B from the areas in A.
    /// </summary>
    public static List<Vector2D[]> DifferencePolygons(List<Vector2D[]> polysA, Vector2D[] polyB)
    {
      var plA = Vector2DArrayList2Polygons(polysA);
      var plB = Vector2DArray2Polygon(polyB);
      var result = new List<List<Clipper.IntPoint>>();
      var clp = new Clipper.Clipper();
      clp.AddPolygons(plA, Clipper.PolyType.ptSubject);
      clp.AddPolygon(plB, Clipper.PolyType.ptClip);
      clp.Execute(Clipper.ClipType.ctDifference, result, Clipper.PolyFillType.pftNonZero, Clipper.PolyFillType.pftNonZero);

      // After the difference, every outline is offset by -1 in Clipper's integer units, which
      // shrinks it by 0.01 in caller coordinates.
      result = Clipper.Clipper.OffsetPolygons(result, -1.0);

      return Polygons2Vector2DArrayList(result);
    }

    public static List<Vector2D[]> DifferencePolygons(List<Vector2D[]> polysA, List<Vector2D[]> polysB)
    {
      var plA = Vector2DArrayList2Polygons(polysA);
      var plB = Vector2DArrayList2Polygons(polysB);
      var result = new List<List<Clipper.IntPoint>>();
      var clp = new Clipper.Clipper();
      clp.AddPolygons(plA, Clipper.PolyType.ptSubject);
      clp.AddPolygons(plB, Clipper.PolyType.ptClip);
      clp.Execute(Clipper.ClipType.ctDifference, result, Clipper.PolyFillType.pftNonZero, Clipper.PolyFillType.pftNonZero);

      // Same -1 offset in scaled units as the other DifferencePolygons overloads.
      result = Clipper.Clipper.OffsetPolygons(result, -1.0f);

      return Polygons2Vector2DArrayList(result);
    }

    public static List<Vector2D[]> DifferencePolygons(Vector2D[] polysA, List<Vector2D[]> polyB)
    {
      var plA = Vector2DArray2Polygon(polysA);
      var plB = Vector2DArrayList2Polygons(polyB);
      var result = new List<List<Clipper.IntPoint>>();
      var clp = new Clipper.Clipper();
      clp.AddPolygon(plA, Clipper.PolyType.ptSubject);
      clp.AddPolygons(plB, Clipper.PolyType.ptClip);
      clp.Execute(Clipper.ClipType.ctDifference, result, Clipper.PolyFillType.pftNonZero, Clipper.PolyFillType.pftNonZero);

      result = Clipper.Clipper.OffsetPolygons(result, -1.0f);

      return Polygons2Vector2DArrayList(result);
    }

    /// <summary>
    /// A polygon outline is drawn around all overlapping and adjacent polygons, and the inner areas are removed.
    /// </summary>
    public static List<Vector2D[]> UnionPolygons(List<Vector2D[]> polys)
    {
      var plA = Vector2DArrayList2Polygons(polys);
      var result = new List<List<Clipper.IntPoint>>();
      var clp = new Clipper.Clipper();
      // All polygons are added as clip with no subject; the non-zero union merges overlapping and
      // touching areas into outer outlines.
      clp.AddPolygons(plA, Clipper.PolyType.ptClip);
      clp.Execute(Clipper.ClipType.ctUnion, result, Clipper.PolyFillType.pftNonZero, Clipper.PolyFillType.pftNonZero);

      return Polygons2Vector2DArrayList(result);
    }

    #endregion Callculate Polygons

    /// <summary>
    /// Intersects the infinite line x0 + t*lineDirection with the sides of aRectangle. It solves
    /// for t on each of the four side lines and keeps points that land within the other axis's
    /// range.
    /// </summary>
    public static List<Vector2D> LineRectangleIntersect(Vector2D x0, Vector2D lineDirection, Rectangle aRectangle)
    {
      var intersection = new List<Vector2D>();

      double leftmul = (aRectangle.Left - x0.X) / lineDirection.X;
      double rightmul = (aRectangle.Right - x0.X) / lineDirection.X;
      double topmul = (aRectangle.Top - x0.Y) / lineDirection.Y;
      double bottommul = (aRectangle.Bottom - x0.Y) / lineDirection.Y;

      var p1 = x0 + lineDirection * leftmul;
      var p2 = x0 + lineDirection * rightmul;
      var p3 = x0 + lineDirection * topmul;
      var p4 = x0 + lineDirection * bottommul;

      // Points from the left and right side lines are kept only if their y is within the
      // rectangle; those from top and bottom are kept only if their x is within it.
      if (p1.Y >= aRectangle.Top && p1.Y <= aRectangle.Bottom)
        intersection.Add(p1);
      if (p2.Y >= aRectangle.Top && p2.Y <= aRectangle.Bottom)
        intersection.Add(p2);
      if (p3.X >= aRectangle.Left && p3.X <= aRectangle.Right)
        intersection.Add(p3);
      if (p4.X >= aRectangle.Left && p4.X <= aRectangle.Right)
        intersection.Add(p4);

      // A line through a corner yields the same point from a vertical and a horizontal side. The
      // third entry is dropped if it repeats either of the first two, and then the second is
      // dropped if it repeats the first.
      if (intersection.Count > 2)
      {
        if (intersection[0] == intersection[2] || intersection[1] == intersection[2])
          intersection.RemoveAt(2);

        if (intersection[0] == intersection[1])
          intersection.RemoveAt(1);
      }
      return intersection;
    }

    /// <summary>
    /// Wraps the array-based IntersectPolygons so callers get a Polygons2D that can report its
    /// total area.
    /// </summary>
    public static Polygons2D IntersectPolygons(Polygon2D polyA, Polygon2D polyB)
    {
      var polygons2D = new Polygons2D(Geometry2D.IntersectPolygons(polyA.PolyPoints, polyB.PolyPoints));

      return polygons2D;
    }
    #endregion libraryInterface
  }
}
