/*
 * Turns a bitmap into a black-and-white 8bpp indexed image by comparing bytes with ThreshHold. For
 * 8bpp indexed sources each stored index byte is compared; any other format is locked as 24bpp RGB
 * and compared channel by channel. An output byte is 255 when the test passes and 0 otherwise, and
 * the source is only read.
 */
using System.Drawing;
using System.Drawing.Imaging;


namespace ImageProcessing.ColorFilter
{
    public class ThreshHoldFilter
    {
        #region properties

        byte threshHold;
        public byte ThreshHold
        {
            get { return threshHold; }
            set { threshHold = value; }
        }

        #endregion
        #region apply function
        unsafe public Bitmap Apply(Bitmap srcImg)
        {
            int w = srcImg.Width;
            int h = srcImg.Height;
            // The variable named stride holds the pixel format to lock with, not a byte count;
            // every non-8bpp format, 32bpp included, is read through a 24bpp lock.
            PixelFormat stride = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;

            Bitmap dstImg = new Bitmap(w, h, PixelFormat.Format8bppIndexed);

            BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, stride);
            BitmapData dstData = dstImg.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);

            int srcStride = srcData.Stride;
            // Bytes to skip at the end of each source row: stride minus w for 8bpp, or stride
            // minus 3*w for 24bpp.
            int dstOffset = srcStride - ((stride == PixelFormat.Format8bppIndexed) ? w : w * 3);
            int dstStride = dstData.Stride;
            int dstOffsetPix = dstStride - w;

            byte* src = (byte*)srcData.Scan0.ToPointer();
            byte* dst = (byte*)dstData.Scan0.ToPointer();

            if (stride == PixelFormat.Format8bppIndexed)
            {
                for (int y = 0; y < h; ++y)
                {
                    for (int x = 0; x < w; ++x, ++src, ++dst)
                    {
                        *dst = *src > threshHold ? (byte)255 : (byte)0;
                    }
                    src += dstOffset;
                    dst += dstOffsetPix;
                }
            }
            else if (stride == PixelFormat.Format24bppRgb)
            {
                for (int y = 0; y < h; ++y)
                {
                    // A pixel becomes 255 if any one channel exceeds the threshold: with a
                    // threshold of 128, (100, 200, 50) gives 255 and (128, 128, 128) gives 0,
                    // because the test is strict.
                    for (int x = 0; x < w; ++x, src += 3, ++dst)
                    {
                        *dst = (src[2] > threshHold || src[1] > threshHold || src[0] > threshHold) ? (byte)255 : (byte)0;
                    }
                    src += dstOffset;
                    dst += dstOffsetPix;
                }
            }
            dstImg.UnlockBits(dstData);
            srcImg.UnlockBits(srcData);
            return dstImg;
        }
        #endregion
    }
}
