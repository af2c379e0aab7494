/*
 * Wraps one polygon's vertex array, adding bounds, area and overlap-area queries built on
 * Geometry2D. GetOverlapArea intersects two polygons through Clipper and sums the areas of the
 * pieces. GetOverlappAreas counts the set pixels of a 1- or 8-bit mask, shifting each by
 * blobLocation into the polygon's coordinates, and splits them into pixels inside and outside the
 * polygon.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System;

namespace ElbeRen.Geometry
{
  public class Polygon2D
  {
    /// <summary>
    /// Stores the caller's array reference, so later changes to that array change this polygon.
    /// </summary>
    public Polygon2D(Vector2D[] polyPoints)
		{
			this.polyPoints = polyPoints;
		}
    private Vector2D[] polyPoints;
    public Vector2D[] PolyPoints
    {
      get { return polyPoints; }
    }

		public RectangleF GetBoudingBox()
		{
      var boundingBox = Geometry2D.GetMinSupport(polyPoints);

			return boundingBox;
		}

    public double GetArea()
    {
      return Geometry2D.PolygonArea(polyPoints);
    }

    public double GetOverlayArea(Polygon2D angledRectangleB)
    {
      var intersectResult = Geometry2D.IntersectPolygons(this, angledRectangleB);

      return intersectResult.GetArea();
    }

  	public static unsafe BlobAreas GetOverlappAreas(Polygon2D aPolygon2D, Bitmap aMaskImage, Vector2D blobLocation)
	  {
			#region get overlapping rectangle
		  var rect = System.Drawing.Rectangle.Round(aPolygon2D.GetBoudingBox());
		  rect.Inflate(1, 1);
			#endregion get overlapping rectangle


			var width = aMaskImage.Width;
	    var height = aMaskImage.Height;


			var imageRect = new Rectangle(0, 0, width, height);
			imageRect.Intersect(rect);

  	  var poly = aPolygon2D.polyPoints;

	    var format = aMaskImage.PixelFormat;
      // Only 8-bit and 1-bit indexed masks are read; any other format is rejected before the
      // bitmap is locked.
      if (format != System.Drawing.Imaging.PixelFormat.Format8bppIndexed && format != System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
      {
        throw new System.ArgumentException("only for Format8bppIndexed and Format1bppIndexed bitmaps");
      }

      var bitmapData = aMaskImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, format);
      var stride = bitmapData.Stride;
      // Both accepted formats take the first branch, giving stride minus width; in the 8-bit loop
      // that is the row padding, so width 10 and stride 12 skip 2 bytes.
      var offset = stride - (format == PixelFormat.Format8bppIndexed || format == PixelFormat.Format1bppIndexed ? width : width*3);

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
							var p = new Vector2D(x, y);
							// Mask coordinates are local to the blob; adding blobLocation moves
							// them into the polygon's coordinate space.
							p = p + blobLocation;
							if (Geometry2D.PointInPolygon(p, poly))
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
            // In 1-bit data, pixel x lives in byte x>>3, with the most significant bit first. For
            // x=10 this is byte 1 with mask 128>>2=32. Rows are addressed through y*stride, so no
            // offset is needed.
            int indexArray = scanline + (x >> 3);
            byte bitMask = (byte)(128 >> (x & 0x7));
            int tmpByte = scan1[indexArray] & bitMask;

            if (tmpByte != 0)
            {
              var p = new Vector2D(x, y);
              p = p + blobLocation;
              //apply polygon test only if the mask pixel is set
              if (Geometry2D.PointInPolygon(p, poly))
                surface++;
              else
                surfaceOutside ++;
            }
          }
        }
      }
      aMaskImage.UnlockBits(bitmapData);

		  // BlobArea counts every set mask pixel, whether inside or outside the polygon.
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
