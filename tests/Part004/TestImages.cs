/*
 * Builds 8-bit grayscale and 24-bit RGB bitmaps from a per-pixel function and reads single pixels
 * back. It does this by locking the bitmap and writing or reading its raw buffer through a
 * pointer. Each row is addressed through Stride rather than width, because a locked row can be
 * padded past its last pixel, and the tests assert directly on these bytes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ImageProcessing;

namespace Enterprise.Tests.Part004
{
    /// <summary>Makes and reads the small images the Part004 tests run on.</summary>
    internal static class TestImages
    {
        public static unsafe Bitmap Gray(int width, int height, Func<int, int, byte> value)
        {
            // The bitmap comes from CreateGrayscaleImage and is locked as Format8bppIndexed, so
            // each byte holds one pixel.
            Bitmap image = ImageHelper.CreateGrayscaleImage(width, height);
            BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
            byte* p = (byte*)data.Scan0.ToPointer();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    p[y * data.Stride + x] = value(x, y);
            // UnlockBits writes the buffer back into the bitmap, and later LockBits calls on the
            // same image need it unlocked.
            image.UnlockBits(data);
            return image;
        }

        public static unsafe Bitmap Rgb(int width, int height, Func<int, int, Color> color)
        {
            Bitmap image = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            byte* p = (byte*)data.Scan0.ToPointer();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = color(x, y);
                    byte* px = p + y * data.Stride + x * 3;
                    // Format24bppRgb stores each pixel as blue, green, red, so the channels are
                    // written in reverse.
                    px[0] = c.B; px[1] = c.G; px[2] = c.R;
                }
            image.UnlockBits(data);
            return image;
        }

        /// <summary>A white filled rectangle on black (8bpp).</summary>
        public static Bitmap Square(int width, int height, Rectangle white)
        {
            return Gray(width, height, (x, y) => white.Contains(x, y) ? (byte)255 : (byte)0);
        }

        /// <summary>
        /// Locks the whole image as 8bpp indexed just to read the single byte at x, y, which is how
        /// the tests read filter outputs.
        /// </summary>
        public static unsafe byte Get(Bitmap image, int x, int y)
        {
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            byte v = ((byte*)data.Scan0.ToPointer())[y * data.Stride + x];
            image.UnlockBits(data);
            return v;
        }

        public static unsafe Color GetRgb(Bitmap image, int x, int y)
        {
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte* px = (byte*)data.Scan0.ToPointer() + y * data.Stride + x * 3;
            // Turns the stored blue, green, red order back into a Color.
            Color c = Color.FromArgb(px[2], px[1], px[0]);
            image.UnlockBits(data);
            return c;
        }

        /// <summary>Number of pixels of an 8bpp image that are not 0.</summary>
        public static int CountSet(Bitmap image)
        {
            // Calls Get for each pixel, so the bitmap is locked and unlocked once per pixel, a
            // cost the small test images keep low.
            int n = 0;
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    if (Get(image, x, y) != 0) n++;
            return n;
        }
    }
}
