using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace ImageProcessing
{
	/// <summary>
	/// Binary grow operator.
	/// Performs the binary grow operator by conserving the 1-or-255 elements of a binary image and adding to it the background elements which are 8-neighbours of the foreground elements.
	/// </summary>
	public class BinaryGrow
	{
		private Bitmap mask = null;

		/// <summary>
		/// Default structuring element.
		/// </summary>
		private short[,] kernel =  {{1,1,1}, {1,1,1}, {1,1,1}};

		/// <summary>
		/// Kernel (structuring element) height.
		/// </summary>
		private int sizeRow = 3;

		/// <summary>
		/// Kernel (structuring element) width.
		/// </summary>
		private int sizeCol = 3;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageProcessing.BinaryGrow"/> class.
		/// </summary>
		public BinaryGrow()
		{
		}

		/// <summary>
		/// Gets or sets the mask.
		/// </summary>
		/// <value>The mask.</value>
		public Bitmap Mask
		{
			get { return mask; }
			set { mask = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageProcessing.BinaryGrow"/> class.
		/// </summary>
		/// <param name="se">Kernel.</param>
		public BinaryGrow(short[,] se)
		{
			this.sizeRow = se.GetLength(0);
			this.sizeCol = se.GetLength(1);

			// Both sides must be odd and between 3 and 25 so the kernel has a centre cell at size
			// >> 1; 7 gives origin 3.
			if ( sizeRow < 3 || sizeRow > 25 || sizeRow % 2 == 0 || sizeCol < 3 || sizeCol > 25 || sizeCol % 2 == 0)
				throw new ArgumentException();

			this.kernel = se;
		}


		/// <summary>
		/// Applies the filter to the image.
		/// </summary>
		/// <returns>The resulting image.</returns>
		/// <param name="srcImg">Source image.</param>
		public unsafe Bitmap Apply(Bitmap srcImg)
		{
			// get image dimension
			int width = srcImg.Width;
			int height = srcImg.Height;
			// lock source bitmap data
			BitmapData srcData = srcImg.LockBits(
				new Rectangle(0, 0, width, height),
				ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
			// allocate dst image
			Bitmap dstImg = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
			// lock destination bitmap data
			BitmapData dstData = dstImg.LockBits(
				new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);

			int stride = dstData.Stride;
			// Padding after each row, taken from the destination's stride and shared with the
			// source and mask of the same width and format.
			int offset = stride - width;

			int i, j, row, col;

			int originRow = this.sizeRow >> 1;
			int originCol = this.sizeCol >> 1;
			
			// Use mask
			if (this.mask != null)
			{
				if(width != mask.Width || height != mask.Height)
					throw new ArgumentException("Mask and image have different sizes.");

				// The mask must be 8-bit indexed with the same size; pixels with a zero mask byte
				// are never written.
				BitmapData maskData = mask.LockBits(new Rectangle(0, 0, width, height),
				                                       ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);

				byte* src = (byte*)srcData.Scan0.ToPointer();
				byte* dst = (byte*)dstData.Scan0.ToPointer();
				byte* ptrMask = (byte*)maskData.Scan0.ToPointer();

				// for each line
				for (i = 0; i < height; i++)
				{
					// for each pixel
					for (j = 0; j < width; j++, src += 1, dst += 1, ptrMask += 1)
					{
						if(*ptrMask != 0)
						{
							bool found = false;
							for (row = 0; row < this.sizeRow && !found; row++)
							{
								int transRow = row - originRow;
								int transI = i + transRow;
								if (transI < 0)
									continue;
								if (transI >= height)
									break;
								for (col = 0; col < this.sizeCol; col++)
								{
									int transCol = col - originCol;
									int transJ = j + transCol;
									if (transJ < 0 || transJ >= width)
										continue;
									
									// Only kernel cells equal to 1 count. Any nonzero source byte
									// under them counts as foreground, not only 255.
									if (this.kernel[row,col] == 1 && src[transRow * stride + transCol] > 0)
									{
										found = true;
										break;
									}
								}
							}
							// Only white is written. A pixel with no foreground under the kernel
							// is left at its initial value rather than set to 0.
							if (found)
								*dst = 255;
						}
					}
					src += offset;
					dst += offset;
					ptrMask += offset;
				}
				// unlock destination images
				dstImg.UnlockBits(dstData);
				// unlock source image
				srcImg.UnlockBits(srcData);
				// unlock mask image
				mask.UnlockBits(maskData);
			}
			else //IF NO MASK EXISTS
			{
				byte* src = (byte*)srcData.Scan0.ToPointer();
				byte* dst = (byte*)dstData.Scan0.ToPointer();


				// for each line
				for (i = 0; i < height; i++)
				{
					// for each pixel
					for (j = 0; j < width; j++, src += 1, dst += 1)
					{
						bool found = false;
						for (row = 0; row < this.sizeRow && !found; row++)
						{
							int transRow = row - originRow;
							int transI = i + transRow;
							if (transI < 0)
								continue;
							if (transI >= height)
								break;
							for (col = 0; col < this.sizeCol; col++)
							{
								int transCol = col - originCol;
								int transJ = j + transCol;
								if (transJ < 0 || transJ >= width)
									continue;
								
								if (this.kernel[row,col] == 1 && src[transRow * stride + transCol] > 0)
								{
									found = true;
									break;
								}
							}
						}
						if (found)
							*dst = 255;
					}
					// Skips the row padding to reach column 0 of the next row.
					src += offset;
					dst += offset;
				}
				// unlock destination images
				dstImg.UnlockBits(dstData);
				// unlock source image
				srcImg.UnlockBits(srcData);
			}
			return dstImg;
		}
	}
}
