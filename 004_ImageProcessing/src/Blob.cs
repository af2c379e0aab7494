/*
 * Holds a binary pixel mask for one region of a larger image and measures it: centroid, a
 * moment-fitted ellipse, a rotated bounding box, an average colour and a brightest point. Each
 * mask is an 8-bit bitmap the size of the region's bounding box, so mask pixel (0,0) lies at the
 * box's top-left corner in image coordinates, and every scan walks image coordinates while
 * stepping through the mask. Results go into a per-blob dictionary keyed by an enum, where NaN
 * marks a value not yet computed. Masks can also be rasterised from polygons, and the public Xml
 * members carry the box, area and dictionary through XML serialisation.
 */
namespace ImageProcessing
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Xml.Serialization;
	
	using ElbeRen.Geometry;
	using ElbeRen.ColorSpace;
	using ImageProcessing.Logical;
	
	/// <summary>
	/// Owns the bitmaps passed to its constructors: Dispose(true) disposes both the mask and the
	/// blobs image.
	/// </summary>
	public class Blob : IDisposable
	{
		/// <summary>
		/// Keys for the computed measurements; each is stored as a double, with angles in degrees
		/// and coordinates in image pixels.
		/// </summary>
		public enum BlobProperties
		{
			// Ellipse fitting
		  EllipseMajorAxisLength,	
		  EllipseMinorAxisLength,
		  EllipseEccentricity,
		  EllipseOrientation,
		  CentroidX,
		  CentroidY,	
		  AngleBoundBoxAngle,
		  AngleBoundBoxWidth,
		  AngleBoundBoxHeight,
		  AngleBoundBoxUpperLeftX,
		  AngleBoundBoxUpperLeftY,
		  AngleBoundBoxUpperRightX,
		  AngleBoundBoxUpperRightY,
		  AngleBoundBoxLowerRightX,
		  AngleBoundBoxLowerRightY,
		  AngleBoundBoxLowerLeftX,
		  AngleBoundBoxLowerLeftY,
		}
		
		/// <summary>
		/// Nonzero bytes mark pixels that belong to the blob; its width and height match
		/// boundingBox.
		/// </summary>
		private Bitmap blobMask;
		/// <summary>
		/// Position of the mask in the source image; the scans use it to turn mask indices into
		/// image coordinates.
		/// </summary>
		private Rectangle boundingBox;
		private int pixelCount;
		private Bitmap blobsImage;
		private bool disposed;
		
		[XmlIgnore]
		public Bitmap BlobMask
		{
			get { return blobMask; }
		}

		[XmlIgnore]		
		public Rectangle BoundingBox
		{
			get { return boundingBox; }
		}

		[XmlIgnore]
		public int PixelCount
		{
			get { return pixelCount; }
		}
		
		[XmlIgnore]
		public Bitmap BlobsImage
		{
			get { return blobsImage; }
		}

		/// <summary>
		/// Missing keys read back as NaN through GetBlobProperty, which callers treat as not yet
		/// computed.
		/// </summary>
		private Dictionary<BlobProperties, double> properties = 
			new Dictionary<BlobProperties, double>();
		
		/// <summary>
		/// Staging list shared by XmlProperties and XmlTempListToProperties; the getter refills it
		/// from the dictionary on every read.
		/// </summary>
		private List<XmlBlobProperty> tempList = 
			new List<XmlBlobProperty>();
		
		/// <summary>
		/// Parameterless constructor, as XmlSerializer requires to create instances.
		/// </summary>
		public Blob()
		{
			
		}
		
		/// <summary>
		/// Leaves pixelCount at 0 and blobsImage null; GetMask builds blobs this way.
		/// </summary>
		public Blob(Bitmap image, Rectangle aBoundingBox)
		{
			blobMask = image;
			boundingBox = aBoundingBox;
		}
		
		public Blob(Bitmap image, Rectangle aBoundingBox, int aPixelCount, 
					Bitmap aBlobsImage)
		{
			blobMask = image;
			boundingBox = aBoundingBox;
			pixelCount = aPixelCount;
			blobsImage = aBlobsImage;
		}
		
		/// <summary>
		/// Returns NaN rather than throwing for an unset key, so a NaN result can trigger lazy
		/// computation.
		/// </summary>
		public double GetBlobProperty(BlobProperties aBlobProperty)
		{
			if ((properties == null) || (!properties.ContainsKey(aBlobProperty)))
				return Double.NaN;
			return properties[aBlobProperty];
		}
		
		/// <summary>
		/// Overwrites an existing value, so running a Compute method again replaces the earlier
		/// results.
		/// </summary>
		public void SetBlobProperty(BlobProperties aBlobProperty, double aValue)
		{
			if (properties == null)
				properties = 
					new Dictionary<BlobProperties, double>();
			if (properties.ContainsKey(aBlobProperty)) {
				properties[aBlobProperty] = aValue;
			} else {
				properties.Add(aBlobProperty, aValue);
			}
		}
		
		// http://en.wikipedia.org/wiki/Image_moment
		public static unsafe void ComputeEllipseParams(Blob aBlob)
		{
			// ellipse fitting
			double xc = aBlob.GetBlobProperty(BlobProperties.CentroidX);
			// A NaN centroid means ComputeCentroids has not run for this blob, so it is run first
			// and the value read again.
			if (Double.IsNaN(xc)) {
				ComputeCentroids(aBlob);
				xc = aBlob.GetBlobProperty(BlobProperties.CentroidX);
			}
							
			double yc = aBlob.GetBlobProperty(BlobProperties.CentroidY);
			if (Double.IsNaN(xc)) {
				ComputeCentroids(aBlob);
				yc = aBlob.GetBlobProperty(BlobProperties.CentroidY);
			}
			
			int blobWidth = aBlob.BoundingBox.Width;
			int blobHeight = aBlob.BoundingBox.Height;
			int left = aBlob.BoundingBox.Location.X;
			int top = aBlob.BoundingBox.Location.Y;
			int right = aBlob.BoundingBox.Right;
			int bottom = aBlob.BoundingBox.Bottom;
			
			double m20 = 0;
			double m02 = 0;
			double m11 = 0;
			
			int count = 0;
			int x, y;
			// Locks the whole mask read-only; it must be unlocked again before any other method
			// can lock it.
			BitmapData blobData = aBlob.BlobMask.LockBits(
				new Rectangle(0, 0, blobWidth, blobHeight), 
				ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
			// Padding bytes at the end of each mask row, skipped after each row so blobPtr starts
			// the next row at its first pixel.
			int blobOffset = blobData.Stride - blobWidth;
			byte* blobPtr = (byte*)blobData.Scan0.ToPointer();
 
			// x and y run over image coordinates while blobPtr walks the mask, so mask byte
			// (x-left, y-top) is the one tested.
			for (y = top; y < bottom; y++)
			{
				for (x = left; x < right; x++)
				{
					if (*blobPtr > 0)
					{
						count++;
						double dx = x - xc;
						// The y offset is negated so that the moments, and the orientation derived
						// from them, use a y-up frame.
						double dy = -(y - yc);
						m20 += dx * dx; 
						m02 += dy * dy;
						m11 += dx * dy;
					}
					++blobPtr;
				}
				blobPtr += blobOffset;
			}
			aBlob.BlobMask.UnlockBits(blobData);
			
			double w = 2.0 * Math.Sqrt(2.0);
			// Turns the sums into central second moments per pixel and adds 1/12, the variance of
			// a uniform unit-width pixel, so a one-pixel-wide blob still gets nonzero spread.
			m20 = m20 / count + 0.0833333333333333333333333333;
			m02 = m02 / count + 0.0833333333333333333333333333;
			m11 = m11 / count;
				
			// a2 and b2 are twice the largest and smallest eigenvalues of the covariance matrix
			// [[m20, m11], [m11, m02]].
			double a2 = m20 + m02 + Math.Sqrt((m20 - m02) * (m20 - m02) + 4.0 * m11 * m11);
			double b2 = m20 + m02 - Math.Sqrt((m20 - m02) * (m20 - m02) + 4.0 * m11 * m11);
			// 2√2·√(2λ) = 4√λ, the full axis length of an ellipse with the same second moments.
			// Two pixels at (0,0) and (1,0): m20 = 1/3, m02 = 1/12, m11 = 0, so a = 4·√(1/3) ≈
			// 2.31 and b = 4·√(1/12) ≈ 1.15.
			double a = w * Math.Sqrt(a2); 
			double b = w * Math.Sqrt(b2); 
			
			// Simplifies to √(a² − b²)/a, giving 0 for a circle and approaching 1 for a line.
			double eccent = 2.0 * Math.Sqrt(( (a / 2.0) * (a / 2.0)) - ((b/2.0) * (b/2.0)))/ a;
			
			double orientation;
			
			double theta;
      // Both branches give the tangent of the major-axis angle as a ratio; the branch keeps the
      // summed terms of the same sign, so the denominator cannot shrink toward zero while the
      // other form would. For the two-pixel example the else branch gives 0/0.5, so 0 degrees.
      if (m02 > m20)
      {
          orientation =  (m02 - m20) + Math.Sqrt((m02 - m20) * (m02 - m20) + 4.0 * m11 * m11);
          theta = 2.0 * m11;
      }
      else
      {
          orientation =  2.0 * m11 ;
          theta = (m20 - m02) + Math.Sqrt((m20 - m02) * (m20 - m02) + 4.0 * m11 * m11);
      }

			// Both terms are zero only when m11 = 0 and m20 = m02, a round blob with no main axis,
			// so the angle is set to 0 instead of evaluating atan(0/0). Otherwise atan gives a
			// value between −90 and 90 degrees.
			if ((orientation == 0) && (theta == 0))
				orientation = 0;
			else
				orientation =  180.0 / Math.PI * Math.Atan(orientation / theta);

			
			
			aBlob.SetBlobProperty(BlobProperties.EllipseMajorAxisLength, a);
			aBlob.SetBlobProperty(BlobProperties.EllipseMinorAxisLength, b);
			aBlob.SetBlobProperty(BlobProperties.EllipseOrientation, orientation);
			aBlob.SetBlobProperty(BlobProperties.EllipseEccentricity, eccent);
		}
		
		/// <summary>
		/// Mean x and mean y of the nonzero mask pixels, in image coordinates. With no nonzero
		/// pixels, count is 0 and both stored values are NaN.
		/// </summary>
		public static unsafe void ComputeCentroids(Blob aBlob)
		{
			int blobWidth = aBlob.BoundingBox.Width;
			int blobHeight = aBlob.BoundingBox.Height;
			int left = aBlob.BoundingBox.Location.X;
			int top = aBlob.BoundingBox.Location.Y;
			int right = aBlob.BoundingBox.Right;
			int bottom = aBlob.BoundingBox.Bottom;
			
			double m10 = 0;
			double m01 = 0;
			int count = 0;
			
			int x, y;
			BitmapData blobData = aBlob.BlobMask.LockBits(
				new Rectangle(0, 0, blobWidth, blobHeight), 
				ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
			int blobOffset = blobData.Stride - blobWidth;
			byte* blobPtr = (byte*)blobData.Scan0.ToPointer();
 
			// Uses the same mapping from mask to image coordinates as ComputeEllipseParams, so
			// both methods centre the moments on the same point.
			for (y = top; y < bottom; y++)
			{
				for (x = left; x < right; x++)
				{
					if (*blobPtr > 0)
					{
						m10 += x;
						m01 += y;
						count++;
					}
					++blobPtr;
				}
				blobPtr += blobOffset;
			}
			
			aBlob.BlobMask.UnlockBits(blobData);
			
			aBlob.SetBlobProperty(BlobProperties.CentroidX, m10 / count);
			aBlob.SetBlobProperty(BlobProperties.CentroidY, m01 / count);
		}
		
		/// <summary>
		/// Rotates every set pixel by the given angle, takes the min and max in the rotated frame
		/// and maps the four box corners back to image coordinates. With no set pixel, the min and
		/// max keep their starting extremes.
		/// </summary>
		public static unsafe void ComputeBoundingBoxAtAngle(Blob aBlob, double anAngle)
		{
			int blobWidth = aBlob.BoundingBox.Width;
			int blobHeight = aBlob.BoundingBox.Height;
			int left = aBlob.BoundingBox.Location.X;
			int top = aBlob.BoundingBox.Location.Y;
			int right = aBlob.BoundingBox.Right;
			int bottom = aBlob.BoundingBox.Bottom;
			
			// Shifts the angle by 90 degrees before rotating; an input of 90 gives a zero rotation
			// and therefore an axis-aligned box.
			double angRad = anAngle / 180.0 * Math.PI - Math.PI / 2;
			
			AffineTransform2D T =
				AffineTransform2D.GetRotationTransformationRad((float)-angRad);
			float minX = Single.MaxValue;
			float maxX = Single.MinValue;
			float minY = Single.MaxValue;
			float maxY = Single.MinValue;
			
			int x, y;
			BitmapData blobData = aBlob.BlobMask.LockBits(
				new Rectangle(0, 0, blobWidth, blobHeight), 
				ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
			int blobOffset = blobData.Stride - blobWidth;
			byte* blobPtr = (byte*)blobData.Scan0.ToPointer();
 
			for (y = top; y < bottom; y++)
			{
				for (x = left; x < right; x++)
				{
					if (*blobPtr > 0)
					{
						// Uses pixel index coordinates, so a blob covering x = 3..7 gives a width
						// of 4, not 5.
						Vector2D p = T.ForwardTransformation(new Vector2D(x, y));
						if (p.X > maxX)
							maxX = (float)p.X;
						if (p.X < minX)
							minX = (float)p.X;
						if (p.Y > maxY)
							maxY = (float)p.Y;
						if (p.Y < minY)
							minY = (float)p.Y;
					}
					++blobPtr;
				}
				blobPtr += blobOffset;
			}
			
			aBlob.BlobMask.UnlockBits(blobData);
			
			// Corners are listed in order around the rectangle; their index in imageCorners
			// decides which UpperLeft, UpperRight, LowerRight and LowerLeft keys they fill.
			Vector2D A = new Vector2D(minX, minY);
			Vector2D B = new Vector2D(maxX, minY);
			Vector2D C = new Vector2D(maxX, maxY);
			Vector2D D = new Vector2D(minX, maxY);
			
			Vector2D[] rotatedCorners = new Vector2D[] {A, B, C, D};
			Vector2D[] imageCorners = T.InverseTransformation(rotatedCorners);
			
			aBlob.SetBlobProperty(BlobProperties.AngleBoundBoxAngle, anAngle);
			// Width and height are measured in the rotated frame, where the box sides are
			// axis-aligned.
			aBlob.SetBlobProperty(BlobProperties.AngleBoundBoxWidth, Math.Abs(A.X-B.X));
			aBlob.SetBlobProperty(BlobProperties.AngleBoundBoxHeight, Math.Abs(A.Y-D.Y));
			
			aBlob.SetBlobProperty(BlobProperties.AngleBoundBoxUpperLeftX, imageCorners[0].X);
			aBlob.SetBlobProperty(BlobProperties.AngleBoundBoxUpperLeftY, imageCorners[0].Y);
			
			aBlob.SetBlobProperty(BlobProperties.AngleBoundBoxUpperRightX, imageCorners[1].X);
			aBlob.SetBlobProperty(BlobProperties.AngleBoundBoxUpperRightY, imageCorners[1].Y);
			
			aBlob.SetBlobProperty(BlobProperties.AngleBoundBoxLowerRightX, imageCorners[2].X);
			aBlob.SetBlobProperty(BlobProperties.AngleBoundBoxLowerRightY, imageCorners[2].Y);
			
			aBlob.SetBlobProperty(BlobProperties.AngleBoundBoxLowerLeftX, imageCorners[3].X);
			aBlob.SetBlobProperty(BlobProperties.AngleBoundBoxLowerLeftY, imageCorners[3].Y);
		}
		
		/// <summary>
		/// Builds a mask with 255 on every pixel whose image coordinates fall inside the polygon
		/// and 0 elsewhere. The result's bounding box is the polygon's support, so its pixels map
		/// to image coordinates like any other blob.
		/// </summary>
		public static unsafe Blob GetMask(Vector2D[] poly)
		{
			RectangleF f = Geometry2D.GetMinSupport(poly);
			// Adds a one-pixel margin on each side before rounding to whole pixels, so the polygon
			// is not cut off at the edges of the mask.
			f.Inflate(1, 1);
			Rectangle supportRect = Rectangle.Round(f);
			
			int supportWidth = supportRect.Width;
			int supportHeight = supportRect.Height;
			
			Bitmap mask = new Bitmap(supportWidth, supportHeight, 
			                         PixelFormat.Format8bppIndexed);
			Blob b = new Blob(mask, supportRect);
			int x, y;
			BitmapData blobData = b.BlobMask.LockBits(
				new Rectangle(0, 0, supportWidth, supportHeight), 
				ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
			int blobOffset = blobData.Stride - supportWidth;
			byte* blobPtr = (byte*)blobData.Scan0.ToPointer();
 
			for (y = 0; y < supportHeight; y++)
			{
				for (x = 0; x < supportWidth; x++)
				{
					// Each mask index is offset by the support rectangle to test the polygon in
					// image coordinates.
					if (Geometry2D.PointInPolygon(new Vector2D(x + supportRect.X, y + supportRect.Y), poly))
					{
						*blobPtr = 255;
					}
					++blobPtr;
				}
				blobPtr += blobOffset;
			}
			b.BlobMask.UnlockBits(blobData);
			return b;
		}
		
		/// <summary>
		/// Same rasterisation as the single-polygon overload, but a pixel is set if it lies inside
		/// any of the polygons, giving their union.
		/// </summary>
		public static unsafe Blob GetMask(List<Vector2D[]> polys)
		{
			RectangleF f = Geometry2D.GetMinSupport(polys);
			f.Inflate(1, 1);
			Rectangle supportRect = Rectangle.Round(f);
			
			int supportWidth = supportRect.Width;
			int supportHeight = supportRect.Height;
			
			Bitmap mask = new Bitmap(supportWidth, supportHeight, 
			                         PixelFormat.Format8bppIndexed);
			Blob b = new Blob(mask, supportRect);
			int x, y;
			BitmapData blobData = b.BlobMask.LockBits(
				new Rectangle(0, 0, supportWidth, supportHeight), 
				ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
			int blobOffset = blobData.Stride - supportWidth;
			byte* blobPtr = (byte*)blobData.Scan0.ToPointer();
 
			for (y = 0; y < supportHeight; y++)
			{
				for (x = 0; x < supportWidth; x++)
				{
					foreach (Vector2D[] poly in polys)
					{
						if (Geometry2D.PointInPolygon(new Vector2D(x + supportRect.X, y + supportRect.Y), poly))
						{
							*blobPtr = 255;
							// One hit is enough to set the pixel, so the remaining polygons are
							// not tested.
							break;
						}
					}
					++blobPtr;
				}
				blobPtr += blobOffset;
			}
			b.BlobMask.UnlockBits(blobData);
			return b;
		}
		
		/// <summary>
		/// Averages R, G and B separately over the masked pixels, then converts that single mean
		/// colour to HSV, which avoids averaging hue angles directly.
		/// </summary>
		public static unsafe Hsv ComputeAverageHsv(Bitmap rgbImage, Blob aBlob)
		{
			
			int blobWidth = aBlob.BoundingBox.Width;
			int blobHeight = aBlob.BoundingBox.Height;
			int left = aBlob.BoundingBox.Location.X;
			int top = aBlob.BoundingBox.Location.Y;
			int right = aBlob.BoundingBox.Right;
			int bottom = aBlob.BoundingBox.Bottom;
			
			int width = rgbImage.Width;
			int height = rgbImage.Height;

			
			float sumR = 0.0f;
			float sumG = 0.0f;
			float sumB = 0.0f;
			int count = 0;
			
			BitmapData imageData = rgbImage.LockBits(
					new Rectangle(0, 0, width, height), 
					ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
			int imageStride = imageData.Stride;
			
			BitmapData blobData = aBlob.BlobMask.LockBits(
				new Rectangle(0, 0, blobWidth, blobHeight), 
				ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
			
			// Bytes to skip after a row's last blob pixel to reach the next row's first: the
			// stride minus the 3 bytes per pixel across the box width.
			int imageOffset = left * 3 + imageStride - right * 3;
			int blobOffset = blobData.Stride - blobWidth;

			// Starts at the image byte under the mask's first pixel; the image must be at least as
			// large as the blob's box.
			byte* imagePtr = (byte*) imageData.Scan0.ToPointer() + top * imageStride +
					left * 3;
			byte* blobPtr = (byte*)blobData.Scan0.ToPointer();
 
			for (int y = top; y < bottom; ++y)
			{
				for (int x = left; x < right; ++x)
				{
					if (*blobPtr > 0)
					{
						// Format24bppRgb stores each pixel as blue, green, red, so offset 2 is
						// red.
						sumR += *(imagePtr + 2);
						sumG += *(imagePtr + 1);
						sumB += *(imagePtr + 0);
						++count;
					}
					imagePtr += 3;
					++blobPtr;
				}
				imagePtr += imageOffset;
				blobPtr += blobOffset;
			}
			aBlob.BlobMask.UnlockBits(blobData);
			
			rgbImage.UnlockBits(imageData);
			
			// Casting to byte truncates each mean, so 127.9 becomes 127.
			RGB avrgColor = new RGB((byte)(sumR / count), (byte)(sumG / count), 
			                     (byte)(sumB / count));
			Hsv avrgColorHsv = new Hsv();
			ElbeRen.ColorSpace.ColorConverter.RGB2HSV(avrgColor, avrgColorHsv);
			return avrgColorHsv;
		}
		
		/// <summary>
		/// Finds the masked image pixel with the largest value from RGB2V and returns its image
		/// coordinates.
		/// </summary>
		public static unsafe Point FindMaximuValue(Bitmap rgbImage, Blob aBlob)
		{
			
			int blobWidth = aBlob.BoundingBox.Width;
			int blobHeight = aBlob.BoundingBox.Height;
			int left = aBlob.BoundingBox.Location.X;
			int top = aBlob.BoundingBox.Location.Y;
			int right = aBlob.BoundingBox.Right;
			int bottom = aBlob.BoundingBox.Bottom;
			
			int width = rgbImage.Width;
			int height = rgbImage.Height;

			
			// max starts at 0 and the test is strict, so the first pixel scanned keeps a tie, and
			// if no value exceeds 0 the box's top-left corner is returned.
			double max = 0;
			int arg_x = left;
			int arg_y = top;
			
			BitmapData imageData = rgbImage.LockBits(
					new Rectangle(0, 0, width, height), 
					ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
			int imageStride = imageData.Stride;
			
			BitmapData blobData = aBlob.BlobMask.LockBits(
				new Rectangle(0, 0, blobWidth, blobHeight), 
				ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
			
			int imageOffset = left * 3 + imageStride - right * 3;
			int blobOffset = blobData.Stride - blobWidth;

			byte* imagePtr = (byte*) imageData.Scan0.ToPointer() + top * imageStride +
					left * 3;
			byte* blobPtr = (byte*)blobData.Scan0.ToPointer();
 
			for (int y = top; y < bottom; ++y)
			{
				for (int x = left; x < right; ++x)
				{
					if (*blobPtr > 0)
					{
						double tempMax = ElbeRen.ColorSpace.ColorConverter.RGB2V(*(imagePtr + 2), 
						                                      *(imagePtr + 1), 
						                                      *(imagePtr + 0));
						if (tempMax > max)
						{
							max = tempMax;
							arg_x = x;
							arg_y = y;
						}
					}
					imagePtr += 3;
					++blobPtr;
				}
				imagePtr += imageOffset;
				blobPtr += blobOffset;
			}
			aBlob.BlobMask.UnlockBits(blobData);
			
			rgbImage.UnlockBits(imageData);
			return new Point(arg_x, arg_y);
		}
		/// <summary>
		/// Replaces the mask with the result of a Remove filter built from the kernel and location;
		/// the bounding box and pixel count are left as they were.
		/// </summary>
		public void RemoveKernel(Bitmap kernel, Point location)
		{
			Remove rem = new Remove(kernel, location);
			blobMask = rem.Apply(blobMask);
		}
		
		/// <summary>
		/// Gives the bounding box in brackets followed by the stored pixel count, for example
		/// "[{X=2,Y=3,Width=4,Height=5}] area: 12".
		/// </summary>
		public override string ToString()
		{
			string s = "";
			s += "[" + boundingBox + 
			     "] area: " + pixelCount;
			return s;
		}
		
		~Blob()
     {
			 Dispose(false);
     }
     
     public void Dispose()
     {
			 Dispose(true); 
       GC.SuppressFinalize(this);
     }
			     
     /// <summary>
     /// Only the disposing path releases the bitmaps; a finalizer call passes false and touches no
     /// managed objects.
     /// </summary>
     protected virtual void Dispose(bool disposing)
     {
			 if (!disposed) {
				 if (disposing) {
                
					 if (blobMask != null) {
						 blobMask.Dispose();
					 }
					 if (blobsImage != null) {
						 blobsImage.Dispose();
					 }
				 }
			 }
		 }

    #region Serialization specific
								
		/// <summary>
		/// Read/write copy of BoundingBox so XmlSerializer can store and restore it while the
		/// read-only property stays ignored.
		/// </summary>
		public Rectangle XmlBoundingBox
		{
			get { return boundingBox; }
			set { boundingBox = value; }
		}

		public int XmlPixelCount
		{
			get { return pixelCount; }
			set { pixelCount = value; }
		}
		
		/// <summary>
		/// Copies whatever tempList holds into the dictionary with Add, so a key already present
		/// throws an ArgumentException. Entries added directly to the list returned by
		/// XmlProperties reach the dictionary only through this call.
		/// </summary>
		public void XmlTempListToProperties()
		{
			if (tempList != null) {
				foreach (XmlBlobProperty xmlBlobProperty in tempList) {
					properties.Add(xmlBlobProperty.BlobProperty, xmlBlobProperty.Value);
				}
			}
		}
		
		/// <summary>
		/// The getter rebuilds tempList from the dictionary each time it is read; the setter
		/// discards the dictionary and rebuilds it from the given list, leaving it empty for a null
		/// list.
		/// </summary>
		public List<XmlBlobProperty> XmlProperties
		{
			get
			{
				if (properties != null) {
					tempList.Clear();
					foreach (KeyValuePair<BlobProperties, double> kvp in properties) {
						tempList.Add(new XmlBlobProperty() {BlobProperty = kvp.Key,
						             Value = kvp.Value});
					}
				}
				return tempList;
			}
			set
			{
				List<XmlBlobProperty>  aList = value;
				properties = new Dictionary<BlobProperties, double>();
				if (aList != null) {
					foreach (XmlBlobProperty xmlBlobProperty in aList) {
						properties.Add(xmlBlobProperty.BlobProperty, xmlBlobProperty.Value);
					}
				}
				
			}
		}		 
		
		#endregion	
	}
}
