using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ImageProcessing.ColorFilter
{
	/// <summary>
	/// Bitmap converter utility class
	/// </summary>
	public class BitmapConverter
	{

		/// <summary>
		/// Converts to 24bpp RGB format, to convert for example 8bpp images.
		/// </summary>
		/// <param name="srcImage">source image</param>
		/// <returns>converted image</returns>
		public static Bitmap ConvertToFormat24bppRgb( Bitmap srcImage )
		{
			// first thing to do is check the source image. If it's a Format32bppPArgb image, it'll need to be copied to a new image and then processed. Otherwise, nothing will appear to happen.
			// http://forums.devshed.com/images-graphics-design-11/drawing-onto-image-362371.html
			if ( srcImage.PixelFormat == PixelFormat.Format24bppRgb )
			{
				return srcImage;
			}
			else
			{
				Bitmap tempSrcImage;
				tempSrcImage = new Bitmap( srcImage.Width, srcImage.Height, PixelFormat.Format24bppRgb );
				Graphics g = Graphics.FromImage( tempSrcImage );
				g.DrawImage( srcImage, new Rectangle( 0, 0, srcImage.Width, srcImage.Height ) );
				g.Dispose();
				return tempSrcImage;
			}
		}

		/// <summary>
		/// Converts 32bpp image to 8bpp indexed grayscale image (through 24bpp RGB, as
		/// ImageHelper.ConvertTo8bppIndexed; an 8bpp image is copied as it is)
		/// </summary>
		/// <param name="oldbmp">source image</param>
		/// <returns></returns>
		public static Bitmap Convert32bppTo8b( Bitmap oldbmp )
		{
			return ImageHelper.ConvertTo8bppIndexed( oldbmp );
		}

		/// <summary>
		/// Converts to grayscale
		/// </summary>
		/// <param name="original">source image</param>
		/// <returns></returns>
		public static unsafe Bitmap ConvertToGrayScale( Bitmap original )
		{
			if ( original == null )
			{
				return null;
			}

			int width = original.Width;
			int height = original.Height;

			//Can only convert from 24-bit color depth to 8-bit color depth.
			if ( original.PixelFormat != PixelFormat.Format24bppRgb )
			{
				throw new ArgumentException( "ConvertToGrayScale: not valid for PixelFormat: " + original.PixelFormat );
			}

			Bitmap grayImage = ImageHelper.CreateGrayscaleImage( width, height );

			BitmapData dataGray = grayImage.LockBits( new Rectangle( 0, 0, width, height ), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed );

			BitmapData dataOriginal = original.LockBits( new Rectangle( 0, 0, width, height ), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb );

			int strideOffset = dataOriginal.Stride - width * 3;
			int strideGray = dataGray.Stride;
			int strideOffsetGray = strideGray - width;

			byte* srcPixel = (byte*) dataOriginal.Scan0.ToPointer();
			byte* dstPixel = (byte*) dataGray.Scan0.ToPointer();
			for ( int y = 0; y < height; y++ )
			{
				for ( int x = 0; x < width; x++ )
				{
					*dstPixel = (byte) (*(srcPixel + 2) * 0.3 + *(srcPixel + 1) * 0.59 + *srcPixel * 0.11);
					srcPixel += 3;
					dstPixel += 1;
				}
				// Skips row padding. At width 101 a row uses 303 bytes; with a stride of 304, that
				// skips 1.
				srcPixel += strideOffset;
				dstPixel += strideOffsetGray;
			}

			grayImage.UnlockBits( dataGray );
			original.UnlockBits( dataOriginal );

			return grayImage;
		}

		private static Bitmap ConvertToGrayScale2( Bitmap original )
		{
			//Note: requires references to: System.Drawing, System.Drawing.Drawing2D
			//http://techrepublic.com.com/5208-6230-0.html?forumID=99&threadID=131710
			Bitmap src = new Bitmap( original.Width, original.Height );
			Graphics g = Graphics.FromImage( src );

			//Create a color matrix object.
			ColorMatrix matrix = new ColorMatrix( new float[][]
   {
      new float[] {0.3F, 0.3F, 0.3F, 0, 0},
      new float[] {0.59F, 0.59F, 0.59F, 0, 0},
      new float[] {0.11F, 0.11F, 0.11F, 0, 0},
      new float[] {0,    0,    0,    1,  0},
      new float[] {0,    0,    0,    0,  1},
   } );

			ImageAttributes attributes = new ImageAttributes();

			attributes.SetColorMatrix( matrix );

			g.DrawImage( original,
				new Rectangle( 0, 0, original.Width, original.Height ),
				0, 0, original.Width, original.Height,
				GraphicsUnit.Pixel, attributes );

			g.Dispose();

			return src;
		}
	}
}
