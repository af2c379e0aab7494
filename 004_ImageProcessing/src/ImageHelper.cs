using System;
using System.Drawing;
using System.Drawing.Imaging;
using ElbeRen;
using ImageProcessing.ColorFilter;

namespace ImageProcessing
{
	/// <summary>
	/// Helpers for 8bpp grayscale images: creating them, filling them from data arrays and
	/// copying them.
	/// </summary>
	public static class ImageHelper
	{
		/// <summary>
		/// A new 8bpp indexed image with a grayscale palette (index i shows gray level i).
		/// </summary>
		public static Bitmap CreateGrayscaleImage(int width, int height)
		{
			Bitmap image = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
			SetGrayscalePalette(image);
			return image;
		}

		public static void SetGrayscalePalette(Bitmap image)
		{
			if (image.PixelFormat != PixelFormat.Format8bppIndexed)
				throw new ArgumentException("Source image is not 8 bpp image.");

			// The palette property hands out a copy; it takes effect when assigned back.
			ColorPalette palette = image.Palette;
			for (int i = 0; i < 256; i++)
				palette.Entries[i] = Color.FromArgb(i, i, i);
			image.Palette = palette;
		}

		/// <summary>
		/// Writes width*height bytes, row by row without padding, into an 8bpp image.
		/// </summary>
		public static unsafe void DataArrayToBitamp(Bitmap anImage, int width, int height, byte[] data)
		{
			BitmapData imageData = anImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
			int stride = imageData.Stride;
			byte* dst = (byte*)imageData.Scan0.ToPointer();
			int k = 0;
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					dst[y * stride + x] = data[k++];
			anImage.UnlockBits(imageData);
		}

		/// <summary>
		/// Writes data[i] to the 8bpp image byte offset maskIndex[i] (offsets as given by
		/// MaskHelper.GetMaskIndex for 8bpp); data holds one byte per mask entry, in step with
		/// maskIndexRGB. Pixels outside the mask are left as they are.
		/// </summary>
		public static unsafe void DataArrayToBitamp(Bitmap anImage, int width, int height, byte[] data, int[] maskIndex, int[] maskIndexRGB)
		{
			BitmapData imageData = anImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
			byte* dst = (byte*)imageData.Scan0.ToPointer();
			int length = Math.Min(maskIndex.Length, data.Length);
			for (int i = 0; i < length; i++)
				dst[maskIndex[i]] = data[i];
			anImage.UnlockBits(imageData);
		}

		/// <summary>
		/// An image of a data map indexed [x, y], each value multiplied by factor and clamped to
		/// 0..255 (8bpp grayscale) or written to all three channels (24bpp).
		/// </summary>
		public static unsafe Bitmap DataArrayToBitamp(int width, int height, uint[,] dataMap, float factor, PixelFormat aPixelFormat)
		{
			Bitmap result = (aPixelFormat == PixelFormat.Format8bppIndexed) ? CreateGrayscaleImage(width, height) : new Bitmap(width, height, PixelFormat.Format24bppRgb);
			int bytesPerPixel = (aPixelFormat == PixelFormat.Format8bppIndexed) ? 1 : 3;
			BitmapData imageData = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, result.PixelFormat);
			int stride = imageData.Stride;
			byte* dst = (byte*)imageData.Scan0.ToPointer();
			for (int y = 0; y < height; y++)
			{
				byte* row = dst + y * stride;
				for (int x = 0; x < width; x++)
				{
					double v = dataMap[x, y] * (double)factor;
					byte b = (byte)(v > 255 ? 255 : (v < 0 || double.IsNaN(v) ? 0 : v));
					for (int c = 0; c < bytesPerPixel; c++)
						row[x * bytesPerPixel + c] = b;
				}
			}
			result.UnlockBits(imageData);
			return result;
		}

		/// <summary>
		/// |a[i] - b[i]| for each element.
		/// </summary>
		public static unsafe byte[] AbsDataArrayMinusDataArrayFast(byte[] a, byte[] b)
		{
			int length = a.Length;
			byte[] result = new byte[length];
			fixed (byte* pa = a, pb = b, pr = result)
			{
				for (int i = 0; i < length; i++)
				{
					int d = pa[i] - pb[i];
					pr[i] = (byte)(d < 0 ? -d : d);
				}
			}
			return result;
		}

		public static Bitmap Clone(Bitmap source)
		{
			return Clone(source, true);
		}

		/// <summary>
		/// A copy in the source's pixel format (8bpp keeps its palette). With deepCopy the pixel
		/// data is copied row by row into a clone of the source (which keeps its property items,
		/// e.g. the file's EXIF), so the copy shares no pixel memory with the source.
		/// </summary>
		public static unsafe Bitmap Clone(Bitmap source, bool deepCopy)
		{
			if (source == null)
				return null;

			int width = source.Width;
			int height = source.Height;
			PixelFormat format = source.PixelFormat;
			if (!deepCopy)
				return source.Clone(new Rectangle(0, 0, width, height), format);

			Bitmap destination = (Bitmap)source.Clone();
			if ((format & PixelFormat.Indexed) == PixelFormat.Indexed)
				destination.Palette = source.Palette;

			BitmapData srcData = source.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, format);
			BitmapData dstData = destination.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
			int rowBytes = Math.Min(srcData.Stride, dstData.Stride);
			for (int y = 0; y < height; y++)
			{
				byte* src = (byte*)srcData.Scan0.ToPointer() + y * srcData.Stride;
				byte* dst = (byte*)dstData.Scan0.ToPointer() + y * dstData.Stride;
				for (int i = 0; i < rowBytes; i++)
					dst[i] = src[i];
			}
			destination.UnlockBits(dstData);
			source.UnlockBits(srcData);
			return destination;
		}

		/// <summary>
		/// Grayscale 8bpp copy of any image, through 24bpp RGB.
		/// </summary>
		public static Bitmap ConvertTo8bppIndexed(Bitmap source)
		{
			if (source.PixelFormat == PixelFormat.Format8bppIndexed)
				return Clone(source);
			return BitmapConverter.ConvertToGrayScale(BitmapConverter.ConvertToFormat24bppRgb(source));
		}

		public static void FindMinMax(uint[,] data, out uint min, out uint max)
		{
			min = uint.MaxValue;
			max = uint.MinValue;
			foreach (uint v in data)
			{
				if (v < min) min = v;
				if (v > max) max = v;
			}
			if (data.Length == 0)
				min = max = 0;
		}

		/// <summary>
		/// The float image scaled so its minimum becomes 0 and its maximum 255: 1 channel gives
		/// an 8bpp grayscale image, 3 channels a 24bpp image (channels in B, G, R order).
		/// </summary>
		public static unsafe Bitmap GetBitmapScaled(FloatImage aFloatImage)
		{
			int width = aFloatImage.Width;
			int height = aFloatImage.Height;
			int channels = aFloatImage.Channels;
			float[] data = aFloatImage.ImageData;

			float min = float.MaxValue, max = float.MinValue;
			foreach (float v in data)
			{
				if (v < min) min = v;
				if (v > max) max = v;
			}
			float scale = (max > min) ? 255f / (max - min) : 0f;

			Bitmap result = (channels == 1) ? CreateGrayscaleImage(width, height) : new Bitmap(width, height, PixelFormat.Format24bppRgb);
			int bytesPerPixel = (channels == 1) ? 1 : 3;
			BitmapData imageData = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, result.PixelFormat);
			byte* dst = (byte*)imageData.Scan0.ToPointer();
			for (int y = 0; y < height; y++)
			{
				byte* row = dst + y * imageData.Stride;
				for (int x = 0; x < width; x++)
					for (int c = 0; c < bytesPerPixel; c++)
					{
						float v = (data[aFloatImage.Coord2Ind(x, y, Math.Min(c, channels - 1))] - min) * scale;
						row[x * bytesPerPixel + c] = (byte)(v > 255f ? 255f : (v < 0f ? 0f : v));
					}
			}
			result.UnlockBits(imageData);
			return result;
		}

		/// <summary>
		/// Writes one line of data into row lineIndex of an 8bpp image (at most the image width).
		/// </summary>
		public static unsafe void WriteLineDataIntoImage(Bitmap anImage, byte[] lineData, int lineIndex)
		{
			BitmapData imageData = anImage.LockBits(new Rectangle(0, 0, anImage.Width, anImage.Height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
			byte* dst = (byte*)imageData.Scan0.ToPointer() + lineIndex * imageData.Stride;
			int length = Math.Min(lineData.Length, anImage.Width);
			for (int x = 0; x < length; x++)
				dst[x] = lineData[x];
			anImage.UnlockBits(imageData);
		}

		/// <summary>
		/// 16-bit values: the full range 0..65535 maps onto 0..255.
		/// </summary>
		public static void WriteLineDataIntoImage(Bitmap anImage, ushort[] lineData, int lineIndex)
		{
			WriteLineDataIntoImage(anImage, lineData, lineIndex, ushort.MinValue, ushort.MaxValue);
		}

		/// <summary>
		/// 16-bit values: scaleMin maps to 0 and scaleMax to 255, values outside are clamped.
		/// </summary>
		public static void WriteLineDataIntoImage(Bitmap anImage, ushort[] lineData, int lineIndex, ushort scaleMin, ushort scaleMax)
		{
			double range = Math.Max(1, scaleMax - scaleMin);
			byte[] line = new byte[lineData.Length];
			for (int i = 0; i < line.Length; i++)
			{
				double v = (lineData[i] - scaleMin) * 255.0 / range;
				line[i] = (byte)(v > 255 ? 255 : (v < 0 ? 0 : v));
			}
			WriteLineDataIntoImage(anImage, line, lineIndex);
		}

		/// <summary>
		/// Float values are written as gray levels, rounded and clamped to 0..255.
		/// </summary>
		public static void WriteLineDataIntoImage(Bitmap anImage, float[] lineData, int lineIndex)
		{
			byte[] line = new byte[lineData.Length];
			for (int i = 0; i < line.Length; i++)
			{
				float v = (float)Math.Round(lineData[i]);
				line[i] = (byte)(v > 255f ? 255f : (v < 0f || float.IsNaN(v) ? 0f : v));
			}
			WriteLineDataIntoImage(anImage, line, lineIndex);
		}
	}
}
