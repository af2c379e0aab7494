using System;
using System.Drawing;

namespace ImageProcessing.Displacement
{
	public class LensModel
	{
		private double a;                   // radial distortion coefficient
		private double b;                   // radial distortion coefficient
		private double c;                   // radial distortion coefficient
		private double d = 1.0;             // radial distortion coefficient
		private PointF lensMidPoint = new PointF(0,0);
		private PointF lensMidPointCrop;
	    private double lensMidPointCropX;
	    private double lensMidPointCropY;
		private Rectangle imageCropArea = new Rectangle(0, 0, 0, 0);
		private int destWidth;
		private int destHeight;
		private double destMidPointOffsetX;
		private double destMidPointOffsetY;
		private SizeF imageSize;
		private double maxDimension;
	    private double maxDimensionInv;
        private double radius;
        private double scale;
        #region Properties

		/// <summary>
		/// The Source Image Size
		/// </summary>
		public SizeF ImageSize
		{
			get { return imageSize; }
			set
			{
				imageSize = value;
				// Half the shorter side is the unit radius, so a normalised radius of 1.0 reaches
				// the nearest image edge from the centre. For a 640x480 image it is 240.
				maxDimension = (Math.Min(imageSize.Height, imageSize.Width) / 2.0f);
                maxDimensionInv = 1.0 / maxDimension;
				// Setting the size resets the lens centre to the image centre and the crop to the
				// full image, so any custom centre or crop must be set after ImageSize.
				lensMidPoint = new PointF(imageSize.Width / 2.0f, imageSize.Height / 2.0f);
				// Assigning through the property reruns updateLensMidPointCrop, but destWidth and
				// destHeight are only set below, so the call at the end is what brings the
				// destination offsets up to date.
				ImageCropArea = new Rectangle(0, 0, (int)imageSize.Width, (int)imageSize.Height);
				destWidth = (int) imageSize.Width;
				destHeight = (int) imageSize.Height;
                		updateLensMidPointCrop();
            
			}
		}

		/// <summary>
		/// The Lens MidPoint With Respect To The Cropped Image
		/// </summary>
		public PointF LensMidPointCrop
		{
			get { return lensMidPointCrop; }
		}
		
		public Rectangle ImageCropArea
		{
			get { return imageCropArea; }
			set 
			{ 
				imageCropArea = value;
				updateLensMidPointCrop();
			}
		}
		
		/// <summary>
		/// The Actual Lens MidPoint
		/// </summary>
		public PointF LensMidPoint
		{
			get { return lensMidPoint; }
			set 
			{
				lensMidPoint = value;
				updateLensMidPointCrop();
			}
		}
		
		/// <summary>
		/// Radial Distortion Coefficent
		/// </summary>
		public double A
		{
			get { return a; }
			set 
			{
				a = value;
				// d is kept so that a + b + c + d = 1, making the scale exactly 1 at normalised
				// radius 1. With a = 0.01, b = 0, c = -0.05, d is 1.04.
				d = 1.0 - (a + b + c);
			}
		}
		
		/// <summary>
		/// Radial Distortion Coefficent
		/// </summary>
		public double B
		{
			get { return b; }
			set 
			{
				b = value;
				d = 1.0 - (a + b + c);    // if this isn't set then the total magnification is lessened
			}
		}
		
		/// <summary>
		/// Radial Distortion Coefficent
		/// </summary>
		public double C
		{
			get { return c; }
			set 
			{
				c = value;
				d = 1.0 - (a + b + c);
			}
		}

		public int DestWidth
		{
			get { return destWidth; }
			set 
			{ 
				destWidth = value;
				updateLensMidPointCrop();
            }
		}
		
		public int DestHeight
		{
			get { return destHeight; }
			set 
			{ 
				destHeight = value;
				updateLensMidPointCrop();
            }
		}

		#endregion
	
		#region Private Methods

	    private void updateLensMidPointCrop()
	    {
	        lensMidPointCrop = new PointF(lensMidPoint.X - imageCropArea.X, lensMidPoint.Y - imageCropArea.Y);
	        lensMidPointCropX = lensMidPointCrop.X;
	        lensMidPointCropY = lensMidPointCrop.Y;
	        // Integer division: an odd destination width of 641 gives 320, not 320.5. The offset
	        // shifts the lens centre to the middle of a destination of a different size.
	        destMidPointOffsetX = destWidth / 2 - LensMidPointCrop.X;
	        destMidPointOffsetY = destHeight / 2 - LensMidPointCrop.Y;
	    }

        /// <summary>
        /// Converts the distorted image coords to lens corrected coordinates
        /// </summary>
        /// <param name="destination"></param>
        /// <returns></returns>
		public PointF Radial(PointF destination)
		{
			PointF retPoint;

			// Moves from destination pixels into cropped-source pixels, so the centre offset can
			// be removed next.
			PointF newPoint = new PointF(destination.X - (float)destMidPointOffsetX, destination.Y - (float)destMidPointOffsetY);
		 
			newPoint = centerCoord(newPoint);
			radius   = radiusNormalised(newPoint);
            // Horner form of a*r^3 + b*r^2 + c*r + d. The scale multiplies the centred vector, so
            // the source radius is r times this polynomial.
            scale = (((a * radius + b) * radius + c) * radius + d);

			retPoint = new PointF((float)(newPoint.X * scale), (float)(newPoint.Y * scale));

			return invCenterCoord(retPoint);
		}

	    /// <summary>
	    /// Converts the distorted image coords to lens corrected coordinates
	    /// optimised version of the above method for speed
	    /// </summary>
	    /// <param name="destinationX"></param>
	    /// <param name="destinationY"></param>
	    /// <param name="sourceX"></param>
	    /// <param name="sourceY"></param>
	    public void Radial(double destinationX, double destinationY, ref double sourceX, ref double sourceY)
	    {
            // This is the PointF overload with the offset and the centring folded together. It
            // writes into the radius and scale fields, so one LensModel must not be shared between
            // threads.
            double newX = destinationX - lensMidPointCropX - destMidPointOffsetX;
            double newY = destinationY - lensMidPointCropY - destMidPointOffsetY;

            radius = Math.Sqrt(newX * newX + newY * newY) * maxDimensionInv;
            scale = (((a * radius + b) * radius + c) * radius + d);

	        sourceX = newX*scale + lensMidPointCropX;
	        sourceY = newY*scale + lensMidPointCropY;

	    }



		private PointF centerCoord(PointF aPoint)
		{
			return new PointF(aPoint.X - (float)lensMidPointCropX, aPoint.Y - (float)lensMidPointCropY);
		}

        private void centerCoord(ref double x, ref double y)
        {
            x = x - lensMidPointCropX;
            y = y - lensMidPointCropY;
        }

	    private void invCenterCoord(ref double x, ref double y)
        {
            x = x + lensMidPointCropX;
            y = y + lensMidPointCropY;
        }

		private PointF invCenterCoord(PointF aPoint)
		{
			return new PointF(aPoint.X + LensMidPointCrop.X, aPoint.Y + LensMidPointCrop.Y);
		}

		private double radiusNormalised(PointF aPoint)
		{
			return (Math.Sqrt(aPoint.X * aPoint.X + aPoint.Y * aPoint.Y) * maxDimensionInv);
		}
        private double radiusNormalised(double x, double y)
        {
            return (Math.Sqrt(x * x + y * y) * maxDimensionInv);
        }

		#endregion
		
		#region Public Methods

		/// <summary>
		/// Converts the lens corrected coordinates to the distorted coordinates
		/// </summary>
		/// <param name="destination"></param>
		/// <returns></returns>
		public PointF InvRadial(PointF destination)
		{
			PointF retPoint;
			double theta;
			double thetaInv;
			double theta2;
			int errcount = 0;

			PointF newPoint = centerCoord(destination);

			theta2   = radiusNormalised(newPoint);
			theta    = theta2;
			thetaInv = (((a * theta + b) * theta + c) * theta + d) * theta;

			// Newton iteration solving r*(a r^3 + b r^2 + c r + d) = target. It stops at a 1e-6
			// residual or after 100 steps and keeps the last estimate even if it has not
			// converged.
			while ((Math.Abs(thetaInv - theta2) > 0.000001) && (errcount++ < 100))
			{
				// The denominator is the derivative 4a r^3 + 3b r^2 + 2c r + d. If it reaches zero
				// the step becomes infinite or NaN.
				theta -= (thetaInv - theta2) / (((4 * a * theta + 3 * b) * theta + 2 * c) * theta + d);
				thetaInv = (((a * theta + b) * theta + c) * theta + d) * theta;
			}

			// At the exact lens centre theta2 is 0, so the scale is taken as 1 and the returned
			// point stays at the centre.
			scale = (theta2 == 0.0) ? 1.0 : theta / theta2;

			retPoint = new PointF((float) (newPoint.X * scale), (float) (newPoint.Y * scale)); 

			newPoint = invCenterCoord(retPoint);

			// Adds back the destination offset that Radial subtracted, so InvRadial undoes Radial.
			newPoint = new PointF(newPoint.X + (float)destMidPointOffsetX, newPoint.Y + (float)destMidPointOffsetY);

			return newPoint;
		}

		#endregion
	}
}
