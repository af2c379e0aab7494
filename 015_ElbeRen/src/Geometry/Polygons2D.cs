/*
 * Holds a list of Polygon2D built from vertex arrays and offers the combined area, a joint
 * bounding box, an in-place union of its members, and mask-pixel overlap counts.
 * ConvertToUnionPolygons sends the vertex arrays through Geometry2D.UnionPolygons and rebuilds the
 * list from the result. GetOverlappAreas counts a set mask pixel as inside when it falls in at
 * least one member polygon.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System;

namespace ElbeRen.Geometry
{
  public class Polygons2D
  {
    private List<Polygon2D> polygons;

    /// <summary>
    /// Each array is wrapped as it is, with no copy of the vertices.
    /// </summary>
    public Polygons2D(List<Vector2D[]> tempPolygons)
		{
			var result = new List<Polygon2D>(tempPolygons.Count);

			foreach (var polygonPoints in tempPolygons)
			{
				result.Add(new Polygon2D(polygonPoints));
			}

			polygons = result;
		}

		/// <summary>
		/// Member areas are summed, so overlapping members count their shared region more than once
		/// until ConvertToUnionPolygons merges them.
		/// </summary>
		public double GetArea()
		{
			var area = 0.0;

			foreach (var polygon in polygons)
			{
				area += polygon.GetArea();
			}

			return area;
		}

		/// <summary>
		/// Bounds of all vertices of all members; with no polygons, GetMinSupport indexes an empty
		/// array and throws.
		/// </summary>
		public RectangleF GetBoudingBox()
		{
			var tempPoints = new List<Vector2D>();

			foreach (var polygon in polygons)
			{
				tempPoints.AddRange(polygon.PolyPoints);

			}
			return Geometry2D.GetMinSupport(tempPoints);
		}

		/// <summary>
		/// Replaces the member list with the union outlines; their coordinates pass through
		/// Clipper's integer scaling, so they are kept only to 0.01.
		/// </summary>
		public void ConvertToUnionPolygons()
		{
			var vectorArrays = ToListOfVectorArrays();
			var result = Geometry2D.UnionPolygons(vectorArrays);
			polygons = FromListOfVectorArrays(result);
		}

		/// <summary>
		/// Returns the members' own vertex arrays, not copies.
		/// </summary>
		private List<Vector2D[]> ToListOfVectorArrays()
		{
			var result = new List<Vector2D[]>(polygons.Count);

			foreach (var polygon in polygons)
			{
				result.Add(polygon.PolyPoints);
			}
		  return result;
		}

    private static List<Polygon2D> FromListOfVectorArrays(List<Vector2D[]> aPolys)
    {
      var result = new List<Polygon2D>(aPolys.Count);

      foreach (var poly in aPolys)
      {
        result.Add(new Polygon2D(poly));
      }
      return result;
    }

    /// <summary>
    /// Counts set pixels of an 8-bit or 1-bit mask, shifted by blobLocation, as inside if any
    /// member polygon contains them and outside otherwise. BlobArea is the sum of the two counts.
    /// </summary>
    public static unsafe BlobAreas GetOverlappAreas(Polygons2D aPolygon2D, Bitmap aMaskImage, Vector2D blobLocation)
    {
			#region get overlapping rectangle
      var rect = System.Drawing.Rectangle.Round(aPolygon2D.GetBoudingBox());
      rect.Inflate(1, 1);
			#endregion get overlapping rectangle


			var width = aMaskImage.Width;
	    var height = aMaskImage.Height;


			var imageRect = new Rectangle(0, 0, width, height);
			imageRect.Intersect(rect);

	    var format = aMaskImage.PixelFormat;
      if (format != System.Drawing.Imaging.PixelFormat.Format8bppIndexed && format != System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
      {
        throw new System.ArgumentException("only for Format8bppIndexed and Format1bppIndexed bitmaps");
      }

      var bitmapData = aMaskImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, format);
      var stride = bitmapData.Stride;
      // Both accepted formats give stride minus width: the per-row padding skipped by the 8-bit
      // loop.
      var offset = stride - (format == PixelFormat.Format8bppIndexed || format == PixelFormat.Format1bppIndexed ? width : width * 3);

      Int32 surface = 0;
	    Int32 surfaceOutside = 0;

      if (format == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
      {
        var ptr = (byte*)bitmapData.Scan0.ToPointer();

        for (var y = 0; y < height; y++)
        {
          for (var x = 0; x < width; x++)
          {
            //apply polygon test only if the mask pixel is set
            if (*ptr > 0)
            {
              bool isInside = false;
              // The search stops at the first containing polygon, so a pixel in several
              // overlapping members is counted once.
              foreach (Polygon2D poly in aPolygon2D.polygons)
              {
                var p = new Vector2D(x, y);
                p = p + blobLocation;
                if (Geometry2D.PointInPolygon(p, poly.PolyPoints))
                {
                  isInside = true;
                  break;
                }
              }
              if (isInside)
                surface++;
              else
                surfaceOutside++;
            }
						ptr++;
          }
          ptr += offset;
        }
      }
      else if (format == System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
      {
        byte* scan1 = (byte*)bitmapData.Scan0.ToPointer();

        for (int y = 0; y < height; y++)
        {
          int scanline = y * stride;
          for (int x = 0; x < width; x++)
          {
            // Pixel x is in byte x>>3 of the row, and 128>>(x&7) selects its bit with the most
            // significant bit first; x=10 reads bit 32 of byte 1.
            int indexArray = scanline + (x >> 3);
            byte bitMask = (byte)(128 >> (x & 0x7));
            int tmpByte = scan1[indexArray] & bitMask;

            if (tmpByte != 0)
            {
              //apply polygon test only if the mask pixel is set
              bool isInside = false;
              foreach (Polygon2D poly in aPolygon2D.polygons)
              {
                var p = new Vector2D(x, y);
                p = p + blobLocation;
                if (Geometry2D.PointInPolygon(p, poly.PolyPoints))
                {
                  isInside = true;
                  break;
                }
              }
              if (isInside)
                surface++;
              else
                surfaceOutside++;
            }
          }
        }
      }
      aMaskImage.UnlockBits(bitmapData);

      var result = new BlobAreas
      {
        InsidePoly = surface,
        OutsidePoly = surfaceOutside,
        BlobArea = surface + surfaceOutside
      };
      return result;
    }

  }
}
