using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing.Other
{
    /// <summary> Pixellate down to approx from input image according to specified pixel size.
    /// 
    /// <para><b>Remarks</b>: All the inner pixels were averaged.</para>
    /// </summary>
    /// 
    /// <remarks>Initial size of the pixel.</remarks>
    ///<param name="pixelSize">Reduce factor</param>
    class PixellateDown
    {
        /// <summary>
        /// Size of pixel - the biggest size of square blocks, in pixels, which will replace inner parts of the image.
        /// </summary>
        /// 
        /// <remarks>Default value is set to <b>4</b>.</remarks>
        /// 
        public int PixelSize
        {
            get { return pixelSize; }
            // Values outside 2..32 are ignored and the previous value stays. A constructor call
            // with such a value keeps 4.
            set { if ((value >= 2) && (value <= 32)) pixelSize = value; }
        }
        // private data
        private int pixelSize = 4;
        public PixellateDown() { }
        public PixellateDown(int pixelSize)
        {
            PixelSize = pixelSize;
        }


        /// <summary>
        /// Averages each pixelSize×pixelSize block into one output pixel. Input in 8bpp indexed
        /// format yields 8bpp grayscale; any other format yields 24bpp RGB.
        /// </summary>
        public Bitmap Apply(Bitmap srcImg)
        {
            int srcWidth = srcImg.Width, srcHeight = srcImg.Height;
            // The output size is truncated. Example: 10×10 with size 4 gives 2×2, and the partial
            // blocks are not written.
            int width = srcWidth / pixelSize, height = srcHeight / pixelSize;

            // Any format other than 8bpp is locked as 24bpp RGB, so LockBits converts it on the
            // fly.
            PixelFormat pixelFormat = srcImg.PixelFormat == PixelFormat.Format8bppIndexed ?
                PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
            // lock source bitmap data
            BitmapData srcData = srcImg.LockBits(
                new System.Drawing.Rectangle(0, 0, srcWidth, srcHeight),
                ImageLockMode.ReadOnly, pixelFormat);

            // allocate dst image
            Bitmap dstImage = (pixelFormat == PixelFormat.Format8bppIndexed) ? ImageHelper.CreateGrayscaleImage(width, height) : new Bitmap(width, height, pixelFormat);

            // lock destination bitmap data
            BitmapData dstData = dstImage.LockBits(
                new System.Drawing.Rectangle(0, 0, width, height),
                ImageLockMode.ReadWrite, pixelFormat);

            int srcStride = srcData.Stride;
            int dstStride = dstData.Stride;
            int srcOffset = srcStride - ((pixelFormat == PixelFormat.Format8bppIndexed) ? srcWidth : srcWidth * 3);
            int dstOffset = dstStride - ((pixelFormat == PixelFormat.Format8bppIndexed) ? width : width * 3);
            int x, y;
            // Example: srcWidth 10 with size 4 gives 3 block columns, while width is 2.
            int extraWidth = (srcWidth - 1) / pixelSize + 1; // including the last column (maybe width is not exactly divided by pixelSize)
            int extraHeight = (srcWidth - 1) % pixelSize + 1; // width of the last column (maybe width is not exactly divided by pixelSize)
          
            unsafe
            {
                byte* src = (byte*)srcData.Scan0.ToPointer();
                byte* dst = (byte*)dstData.Scan0.ToPointer();

                if (pixelFormat == PixelFormat.Format8bppIndexed)
                {
                    int[] sum = new int[extraWidth];
                    int curY = 0; int dstY = 0;

                    // do the job, processing by matrix
                    while (curY < srcHeight)
                    {
                        // Sums restart for every band of up to pixelSize rows.
                        Array.Clear(sum, 0, extraWidth);
                        // get a sample
                        for (y = 0; y < pixelSize && curY < srcHeight; ++y, ++curY)
                        {
                            for (int curX = 0; curX < srcWidth; ++curX, ++src)
                            {
                                // sum in this pixelSize * pixelSize square block
                                sum[curX / pixelSize] += *src;
                            }
                            src += srcOffset;
                        }

                        // from x to x_extra, so the heading column: intValue of the pixel
                        int mulHeight = y * pixelSize, mulExHeight = y * extraHeight;
                        for (x = 0; x < extraWidth - 1; ++x)
                        {
                            sum[x] /= mulHeight;
                        }
                        // After the loop, x is extraWidth−1, the last column.
                        sum[x] /= mulExHeight;

                        // apply the averaged blocks to one destination line
                        if (dstY < height)
                        {
                            // Only width blocks are written, so a partial last column is dropped.
                            // When the width divides evenly, nothing is dropped.
                            for (int x2 = 0; x2 < width; ++x2, ++dst)
                            {
                                *dst = (byte)(sum[x2]);
                            }
                            dst += dstOffset;
                            ++dstY;
                        }
                    }
                }
                else
                {
                    int[] sum = new int[extraWidth * 3];
                    int curY = 0; int dstY = 0;

                    // do the job, processing by matrix
                    while (curY < srcHeight)
                    {
                        // clear the extra line
                        Array.Clear(sum, 0, extraWidth * 3);
                        // get a sample
                        for (y = 0; y < pixelSize && curY < srcHeight; ++y, ++curY)
                        {
                            for (int curX = 0, x2 = 0; curX < srcWidth; ++curX, src += 3)
                            {
                                // Each block column owns three consecutive sums, starting at x2.
                                x2 = curX / pixelSize * 3;
                                // sum in this pixelSize * pixelSize square block
                                sum[x2] += src[2];
                                sum[x2 + 1] += src[1];
                                sum[x2 + 2] += src[0];
                            }
                            src += srcOffset;
                        }

                        // from x to x_extra, so the heading column: average of the pixel
                        int mulHeight = y * pixelSize, mulExHeight = y * extraHeight;
                        x = 0;
                        int pos = 0;
                        while (x < extraWidth - 1)
                        {
                            sum[pos] /= mulHeight;
                            sum[pos + 1] /= mulHeight;
                            sum[pos + 2] /= mulHeight;
                            x++;
                            pos += 3;
                        }
                        // the last sample in the row, processing by column
                        sum[pos] /= mulExHeight;
                        sum[pos + 1] /= mulExHeight;
                        sum[pos + 2] /= mulExHeight;

                        // apply the averaged blocks to one destination line
                        if (dstY < height)
                        {
                            for (int x2 = 0; x2 < width; ++x2, dst += 3)
                            {
                                int idx = x2 * 3;
                                // set the value of each pixel with the sample
                                dst[2] = (byte)sum[idx];
                                dst[1] = (byte)sum[idx + 1];
                                // Averages of bytes stay within 0..255, so the byte cast does not
                                // wrap.
                                dst[0] = (byte)sum[idx + 2];
                            }
                            dst += dstOffset;
                            ++dstY;
                        }
                    }
                }
            }
            // unlock destination images
            dstImage.UnlockBits(dstData);
            // unlock source image
            srcImg.UnlockBits(srcData);
            return dstImage;
        }
    }
}
