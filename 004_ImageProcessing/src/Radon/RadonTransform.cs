using System;
using System.Linq;

using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing.Radon
{
	/// <summary>
	/// Radon transform builds a map of angles and positions vs pixel intenisty on a line
	/// 
	/// rho = x cos(a) + y sin(a)
	/// this is the description of a line in x,y space where rho is the offset and a the angle
	/// if we build a map of a and rho versus the intensity of x ad y a line will yield a point in this map
	/// for all angles and offsets with a high intensity onto this line.
	/// if we have a line stetch source image instaed of a line many points properly oriented and offsetted will onto this line.
	/// this will lead to many points in the radon transform with a high intesity.
	/// </summary>
	public class RadonTransform
	{
		double[] cos;
		double[] sin;
		double startAngle;
		// Number of angles that should be used
		int numAngle = 180;
		/// <summary>
		/// By default the start is 0, the step 1 and the count 180, which covers 0° to 179°.
		/// </summary>
		double deltaAngle = 1;


		/// <summary>
		/// ctor
		/// </summary>
		public RadonTransform()
		{
			// The tables are built here with the defaults, so Apply works without calling
			// SetAngles.
			Init();
		}

		/// <summary>
		/// initalizing the cos and sin tabes in advane to increase speed
		/// </summary>
		private void Init()
		{
			InitAngles();
		}

		/// <summary>
		/// sets up the cos and sin array to hold fixed values for the radon transform to be apllyed
		/// </summary>
		private void InitAngles()
		{
			cos = new double[numAngle];
			sin = new double[numAngle];
			for (int i = 0; i < numAngle; i++)
			{
				// Degrees are converted to radians.
				double theta = ((double)(startAngle + i * deltaAngle) * Math.PI / 180);
				cos[i] = Math.Cos(theta);
				sin[i] = Math.Sin(theta);
			}
		}

		/// <summary>
		/// set angle to prepare for offset and angle of radon transform
		/// </summary>
		/// <param name="aStartAngle">starting angle usually sth. between 0 and 180</param>
		/// <param name="aDeltaAngle">angle steps inside interval</param>
		/// <param name="aNumAngles">number of angles to finaly calculate the radon transform from</param>
		public void SetAngles(double aStartAngle, double aDeltaAngle, int aNumAngles)
		{
			startAngle = aStartAngle;
			numAngle = aNumAngles;
			deltaAngle = aDeltaAngle;
			// The tables are rebuilt here, so the next Apply uses the new range.
			InitAngles();
		}

		/// <summary>
		/// applies radon transform to an image and yields a map of anlges and offsets vs intensity values on line in angle and offset
		/// coordinates how the radon map is interpreted can be changed by setting the start, step and number of anlgles.
		/// </summary>
		/// <param name="srcBitmap">only 8bppIndexed and 1bppIndexed bitmaps are supported</param>
		/// <returns>the radon map</returns>
		public RadonMap Apply(System.Drawing.Bitmap srcBitmap)
		{
			// get source image size & format
			System.Drawing.Imaging.PixelFormat pixelFormat = srcBitmap.PixelFormat;

			if (pixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed &&
				pixelFormat != System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
			{
				throw new ArgumentException("only for Format8bppIndexed and Format1bppIndexed bitmaps");
			}

			int width = srcBitmap.Width;
			int height = srcBitmap.Height;

			double center_x = width / 2d;
			double center_y = height / 2d;

			// use to determine the position in the radon transfom Map
			int r;

			// Maximum value of the offset r when the line is rotated by pihi
			int offsetSqRt = ((int)Math.Sqrt(width * width + height * height));

			// Maximul rohmap which must alwas be valid independent from phi(angle) and rho(offset)
			int offsetMax = ((int)(Math.Sqrt(width * width + height * height) / 2 + 0.5));


			// The map has one column per angle.
			RadonMap radonMap = new RadonMap(numAngle, offsetSqRt + 1, startAngle, deltaAngle, numAngle);

			// lock source bitmap data
			System.Drawing.Imaging.BitmapData srcData = srcBitmap.LockBits(
				new System.Drawing.Rectangle(0, 0, width, height),
				System.Drawing.Imaging.ImageLockMode.ReadOnly, pixelFormat);

			int stride = srcData.Stride;
			int offset = stride - (pixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed ||
				pixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed ? width : width * 3);

			if (pixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
			{
				unsafe
				{
					byte* src = (byte*)srcData.Scan0.ToPointer();

					// do for each line
                    for (int y = 0; y < height; y++)
					{
						// do for each pixel
						for (int x = 0; x < width; x++, src++)
						{
							if (*src != 0)
							{
								for (int i = 0; i < numAngle; i++)
								{
									// The int cast truncates toward zero to pick the offset row.
									r = (int)(((x - center_x) * cos[i] + (y - center_y) * sin[i] + offsetMax));
									// The pixel's palette index is added, so a brighter grayscale
									// pixel weighs more.
									radonMap.DataMap[i, r] += src[0];
								}
							}
						}
						// Skips the row padding so src lands at the start of the next row.
						src += offset;
					}
				}
			}
			else if (pixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
			{
				unsafe
				{
					byte* src = (byte*)srcData.Scan0.ToPointer();

					// do for each line
                    for (int y = 0; y < height; y++)
					{
						// The row start comes from stride, so padding needs no separate skip.
						int offs = y * stride;
						// do for each pixel
						for (int x = 0; x < width; x++)

						{
							int index = offs + (x >> 3);

							byte mask = (byte)(0x80 >> (x & 0x7));
							int res = src[index] & mask;
							if (res != 0)
							{
								for (int i = 0; i < numAngle; i++)
								{
									r = (int)(((x - center_x) * cos[i] + (y - center_y) * sin[i] + offsetMax));
									// Each set 1bpp pixel adds exactly 1.
									radonMap.DataMap[i, r] += 1;
								}
							}
						}
					}
				}
			}
			srcBitmap.UnlockBits(srcData);
			return radonMap;
		}
	}
}
