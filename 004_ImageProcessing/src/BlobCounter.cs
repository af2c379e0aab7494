/*
 * Labels the non-zero pixels of an 8bpp image into 8-connected regions with a stack-based flood
 * fill, then cuts one mask bitmap per region out of the label array. The first pass builds the
 * labels, boxes and pixel counts; the second pass reads only the labels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing
{
	/// <summary>
	/// Finds the connected regions (8-neighbourhood) of the non-zero pixels of an 8bpp image.
	/// </summary>
	public static class BlobCounter
	{
		/// <summary>
		/// One Blob per region, in the order the regions are first met scanning row by row. Each
		/// blob's mask is an 8bpp image the size of its bounding box with 255 on the region's
		/// pixels.
		/// </summary>
		public static unsafe Blob[] GetBlobs(Bitmap image)
		{
			if (image.PixelFormat != PixelFormat.Format8bppIndexed)
				throw new ArgumentException("Image needs to be 8bppIndexed, this one is: " + image.PixelFormat);

			int width = image.Width;
			int height = image.Height;
			// A label per pixel, where 0 means background or unvisited; region i gets label i + 1,
			// matching its index in boxes.
			int[] labels = new int[width * height];

			BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
			// Source rows are stride bytes apart, which can exceed width because of padding, so
			// source reads use stride while labels use width.
			int stride = data.Stride;
			byte* src = (byte*)data.Scan0.ToPointer();

			List<Rectangle> boxes = new List<Rectangle>();
			List<int> counts = new List<int>();
			Stack<int> stack = new Stack<int>();

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					if (src[y * stride + x] == 0 || labels[y * width + x] != 0)
						continue;

					int label = boxes.Count + 1;
					int minX = x, maxX = x, minY = y, maxY = y, count = 0;
					// Marking a pixel when it is pushed keeps it from entering the stack twice, so
					// count equals the region's pixel count.
					labels[y * width + x] = label;
					stack.Push(y * width + x);
					while (stack.Count > 0)
					{
						int p = stack.Pop();
						int px = p % width;
						int py = p / width;
						count++;
						if (px < minX) minX = px;
						if (px > maxX) maxX = px;
						if (py < minY) minY = py;
						if (py > maxY) maxY = py;

						// Scans the 3x3 block clipped to the image; the centre is already
						// labelled, so the test skips it.
						for (int ny = Math.Max(0, py - 1); ny <= Math.Min(height - 1, py + 1); ny++)
						{
							for (int nx = Math.Max(0, px - 1); nx <= Math.Min(width - 1, px + 1); nx++)
							{
								int n = ny * width + nx;
								if (labels[n] == 0 && src[ny * stride + nx] != 0)
								{
									labels[n] = label;
									stack.Push(n);
								}
							}
						}
					}
					// Pixels spanning x 2..4 on row 5 give a box at (2,5) of size 3x1.
					boxes.Add(new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1));
					counts.Add(count);
				}
			}
			image.UnlockBits(data);

			Blob[] blobs = new Blob[boxes.Count];
			for (int i = 0; i < blobs.Length; i++)
			{
				Rectangle box = boxes[i];
				Bitmap mask = ImageHelper.CreateGrayscaleImage(box.Width, box.Height);
				BitmapData maskData = mask.LockBits(new Rectangle(0, 0, box.Width, box.Height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
				byte* dst = (byte*)maskData.Scan0.ToPointer();
				for (int y = 0; y < box.Height; y++)
				{
					for (int x = 0; x < box.Width; x++)
					{
						// Compares with i + 1 so that pixels of another region lying inside this
						// box stay 0 in this mask.
						dst[y * maskData.Stride + x] = (labels[(box.Y + y) * width + box.X + x] == i + 1) ? (byte)255 : (byte)0;
					}
				}
				mask.UnlockBits(maskData);
				blobs[i] = new Blob(mask, box, counts[i], null);
			}
			return blobs;
		}
	}
}
