/*
 * Grayscale erosion: each destination pixel becomes the smallest source value among the in-image
 * pixels covered by a 1 in a square structuring element centred on it. A constructor fixes the
 * element and the optional Mask property selects which pixels are computed. Apply locks the
 * source, a new grayscale-palette 8-bit bitmap and the mask, walks them together with byte
 * pointers, and unlocks them before returning the new bitmap. Where the mask is 0, the destination
 * is not written.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing
{
    public class Erosion
    {
        /// <summary>
        /// Optional 8-bit mask; it must match the image size, and only its nonzero pixels are
        /// eroded.
        /// </summary>
        private Bitmap mask;

        public Erosion()
        {
        }

        public Bitmap Mask
        {
            get { return mask; }
            set { mask = value; }
        }

        /// <summary>
        /// Default 3x3 element of ones, so each pixel takes the minimum of itself and its 8
        /// neighbours.
        /// </summary>
        private short[,] kernel = new short[,]{{1,1,1},
                                              {1,1,1},
                                              {1,1,1}};
        private int size = 3;
        /// <summary>
        /// Only square elements with an odd side between 3 and 25 are accepted; anything else
        /// throws ArgumentException.
        /// </summary>
        public Erosion(short[,] se)
        {
            int s = se.GetLength(0);
            if (s != se.GetLength(1) || s < 3 || s > 25 || s % 2 == 0) 
                throw new ArgumentException();
            kernel = se;
            size = s;
        }
        
        public unsafe Bitmap Apply(Bitmap srcImg)
        {
            int srcW = srcImg.Width;
            int srcH = srcImg.Height;
            BitmapData srcData = srcImg.LockBits(new Rectangle(0,0,srcW,srcH),ImageLockMode.ReadOnly,PixelFormat.Format8bppIndexed);
            Bitmap dstImg = new Bitmap(srcW,srcH,PixelFormat.Format8bppIndexed);
            // Grayscale palette on the output so the computed minima show as gray levels.
            ImageHelper.SetGrayscalePalette(dstImg);
            BitmapData dstData = dstImg.LockBits(new Rectangle(0,0,srcW,srcH),ImageLockMode.ReadWrite,PixelFormat.Format8bppIndexed);
            // One stride from the destination steps all buffers; offset is the padding after each
            // row's srcW bytes.
            int srcStride = dstData.Stride;
            int offset = srcStride - srcW;

            int x;
            int x_;
            int r;
            int r_;
            int i;
            int sr = size >> 1; //integer division by two
            int sc = size >> 1;
            byte p;
            byte q;

            if (mask != null)
            {
                if (srcW != mask.Width || srcH != mask.Height)
                    throw new ArgumentException("Mask and image have different sizes.");
                BitmapData maskData = mask.LockBits(
                    new Rectangle(0, 0, srcW, srcH), ImageLockMode.ReadWrite,
                    PixelFormat.Format8bppIndexed);
                byte* src = (byte *)srcData.Scan0.ToPointer();
                byte* dst = (byte *)dstData.Scan0.ToPointer();
                byte* msk = (byte*)maskData.Scan0.ToPointer();
                for (x = 0; x < srcH; x++)
                {
                    for (r = 0; r < srcW; ++r)
                    {
                        // Outside the mask the destination byte is left as created.
                        if (*msk != 0)
                        {
                            // Starting at 255, the largest byte, lets any covered neighbour lower
                            // the result; with no 1 of the element inside the image, the pixel
                            // becomes 255.
                            p = 255; //find the set min val in the neighborhood.
                            for (r_ = 0; r_ < size; ++r_)
                            {
                                x_ = r_ - sr;
                                i = x + x_;
                                if (i < 0)
                                    continue;
                                if (i >= srcH)
                                    break; //we can break here b/c all rest in the row is outside.
                                for (int c_ = 0; c_ < size; ++c_)
                                {
                                    int c = c_ - sc;
                                    i = r + c;
                                    // Columns outside the image are skipped one at a time rather
                                    // than ending the row.
                                    if (i < 0 || i >= srcW)
                                        continue;
                                    if (kernel[r_, c_] == 1)
                                    {
                                        // Read relative to the centre pointer; e.g. covered values
                                        // 90, 30 and 120 give 30.
                                        q = src[x_ * srcStride + c];
                                        if (q < p)
                                            p = q;
                                    }
                                }
                            }
                            *dst = p;
                        }
                        //next pixel
                        ++src;
                        ++dst;
                        ++msk;
                    }
                    //next line
                    src += offset;
                    dst += offset;
                    msk += offset;
                }

                dstImg.UnlockBits(dstData);
                srcImg.UnlockBits(srcData);
                mask.UnlockBits(maskData);
            }
            else
            {
                // With no mask, the same minimum search runs over every pixel.
                byte *src = (byte *)srcData.Scan0.ToPointer();
                byte *dst = (byte *)dstData.Scan0.ToPointer();
                for (x = 0; x < srcH; x++)
                {
                    for (r = 0; r < srcW; ++r)
                    {
                        p = 255; //find the set min val in the neighborhood.
                        for (r_ = 0; r_ < size; ++r_)
                        {
                            x_ = r_ - sr;
                            i = x + x_;
                            if (i < 0)
                                continue;
                            if (i >= srcH)
                                break; //we can break here b/c all rest in the row is outside.
                            for (int c_ = 0; c_ < size; ++c_)
                            {
                                int c = c_ - sc;
                                i = r + c;
                                if (i < 0 || i >= srcW)
                                    continue;
                                if (kernel[r_, c_] == 1)
                                {
                                    q = src[x_ * srcStride + c];
                                    if (q < p)
                                        p = q;
                                }
                            }
                        }
                        *dst = p;
                        //next pixel
                        ++src;
                        ++dst;
                    }
                    //next line
                    src += offset;
                    dst += offset;
                }

                dstImg.UnlockBits(dstData);
                srcImg.UnlockBits(srcData);
            }

            // The source is unlocked and unchanged; the caller owns the returned bitmap.
            return dstImg;
        }
    }
}
