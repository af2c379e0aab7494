/*
 * Adjusts brightness, contrast and gamma by drawing the source through a GDI+ ColorMatrix and
 * gamma setting into a new bitmap of the same pixel format. The instance stores the three values
 * and Apply passes them to ApplyStatic. With all three at 1, the matrix is the identity and gamma
 * is 1.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Interfaces;

namespace ImageProcessing.ColorFilter
{
	/// <summary>
	/// Filter for adjustment of image brightness, contrast, gamma
	/// </summary>
	public class BrightnessContrastGammaFilter : IFilter
	{
		private float brightness = 1f;
		private float contrast = 1f;
		private float gamma = 1f;

		public float Brightness
		{
			get
			{
				return brightness;
			}
			set
			{
				brightness = value;
			}
		}

		public float Contrast
		{
			get
			{
				return contrast;
			}
			set
			{
				contrast = value;
			}
		}

		public float Gamma
		{
			get
			{
				return gamma;
			}
			set
			{
				gamma = value;
			}
		}

		public Bitmap Apply( Bitmap srcImg )
		{
			return ApplyStatic( srcImg, brightness, contrast, gamma );
		}

		public static Bitmap ApplyStatic( Bitmap srcImg, float aBrightness, float aContrast, float aGamma )
		{
			// Colour matrix values are on a 0 to 1 scale, so brightness 0.6 adds 0.2 (about 51 of
			// 255) to each channel. Values above 1 give a negative offset; for example, 1.4
			// subtracts 0.2.
			float offsetOnBothSides = 0.5f * ( 1 - aBrightness );
			float[][] cmxPicture =
				{
					new float[] { aContrast, 0f, 0f, 0, 0 }, 
					new float[] { 0f, aContrast, 0f, 0, 0 }, 
					new float[] { 0f, 0f, aContrast, 0, 0 }, 
					new float[] { 0, 0, 0, 1, 0 }, 
					new float[] { offsetOnBothSides, offsetOnBothSides, offsetOnBothSides, 0, 1 } 
				};

			int width = srcImg.Width;
			int height = srcImg.Height;
			// Graphics.FromImage fails on indexed pixel formats, so the source must be in a
			// non-indexed format.
			Bitmap newBitmap = new Bitmap( width, height, srcImg.PixelFormat );

			using ( ImageAttributes ia = new ImageAttributes() )
			{
				ia.ClearColorMatrix();
				ia.SetColorMatrix( new ColorMatrix( cmxPicture ), ColorMatrixFlag.Default, ColorAdjustType.Bitmap );
				ia.SetGamma( aGamma, ColorAdjustType.Bitmap );

				using ( Graphics g = Graphics.FromImage( newBitmap ) )
				{
					g.DrawImage( srcImg, new Rectangle( 0, 0, width, height ), 0, 0, width, height, GraphicsUnit.Pixel, ia );
				}
			}
			return newBitmap;
		}
	}
}
