/*
 * Builds a new 8-bit image in which a pixel is 255 only when every in-image source pixel under a 1
 * in the structuring element is nonzero, and 0 as soon as one of them is 0. The constructors store
 * the element and the Mask property stores an optional mask. Apply locks the source, a new
 * destination and the mask, walks all three with byte pointers in step, and unlocks them before
 * returning. With a mask set, only pixels where both the mask and the source are nonzero are
 * computed; every other destination byte is left as the new bitmap created it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing
{
    public class BinaryShrinkMainlyBlackFast
    {
        /// <summary>
        /// Optional 8-bit mask; it must have the same width and height as every image passed to
        /// Apply, or Apply throws ArgumentException.
        /// </summary>
        private Bitmap mask;

        public BinaryShrinkMainlyBlackFast()
        {
        }

        public Bitmap Mask
        {
            get { return mask; }
            set { mask = value; }
        }

        /// <summary>
        /// Only entries equal to exactly 1 take part; 0 or any other value leaves that neighbour
        /// out of the test.
        /// </summary>
        private short[,] kernel = new short[,] { { 1, 1, 1 }, { 1, 1, 1 }, { 1, 1, 1 } };
        /// <summary>
        /// Kernel height and width; Apply halves them to find the centre offset, so 3 gives 1 and
        /// 25 gives 12.
        /// </summary>
        private int sizeRow = 3;
        private int sizeCol = 3;

        /// <summary>
        /// The structuring element requires odd numbers of each side inorder for a center to be identified.
        /// </summary>
        /// <param name="se"></param>
        public BinaryShrinkMainlyBlackFast(short[,] se)
        {
            sizeRow = se.GetLength(0);
            sizeCol = se.GetLength(1);
            // Each side must be odd and between 3 and 25 so that a centre cell exists; rows and
            // columns may differ, e.g. a 5x3 element gives centre offsets of 2 rows and 1 column.
            if (sizeRow < 3 || sizeRow > 25 || sizeRow % 2 == 0 || sizeCol < 3 || sizeCol > 25 || sizeCol % 2 == 0)
                throw new ArgumentException();
            kernel = se;
        }

        public unsafe Bitmap Apply(Bitmap srcImg)
        {
            int srcW = srcImg.Width;
            int srcH = srcImg.Height;
            BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, srcW, srcH), ImageLockMode.ReadOnly,
                                                 PixelFormat.Format8bppIndexed);
            Bitmap dstImg = new Bitmap(srcW, srcH, PixelFormat.Format8bppIndexed);
            BitmapData dstData = dstImg.LockBits(new Rectangle(0, 0, srcW, srcH), ImageLockMode.ReadWrite,
                                                 PixelFormat.Format8bppIndexed);
            // The destination stride also steps the source and mask pointers, so all three are
            // taken to share one row layout; offset is the padding skipped at each row end, e.g.
            // width 10 in a 12-byte stride skips 2.
            int srcStride = dstData.Stride;
            int offset = srcStride - srcW;

            int x;
            int x_;
            int r;
            int r_;
            int i;
            // Kernel cell (r_, c_) lies x_ = r_ - sr rows and c = c_ - sc columns away from the
            // current pixel.
            int sr = sizeRow >> 1;
            int sc = sizeCol >> 1;
            if (mask != null)
            {
                if (srcW != mask.Width || srcH != mask.Height)
                    throw new ArgumentException("Mask and image have different sizes.");
                BitmapData maskData = mask.LockBits(
                    new Rectangle(0, 0, srcW, srcH), ImageLockMode.ReadWrite,
                    PixelFormat.Format8bppIndexed);
                byte* src = (byte*)srcData.Scan0.ToPointer();
                byte* dst = (byte*)dstData.Scan0.ToPointer();
                byte* msk = (byte*)maskData.Scan0.ToPointer();
                for (x = 0; x < srcH; x++)
                {
                    for (r = 0; r < srcW; ++r)
                    {
                        // Pixels outside the mask or already 0 in the source are skipped, so their
                        // destination bytes are never written.
                        if (*msk != 0 && *src != 0)
                        {
                            byte value = 255;
                            for (r_ = 0; r_ < sizeRow; ++r_)
                            {
                                // i is the absolute neighbour row; rows above the image are
                                // skipped, and once one row falls below the image every later
                                // kernel row does too.
                                x_ = r_ - sr;
                                i = x + x_;
                                if (i < 0)
                                    continue;
                                if (i >= srcH)
                                    break; //we can break here b/c all the rest in the row is outside.
                                for (int c_ = 0; c_ < sizeCol; ++c_)
                                {
                                    int c = c_ - sc;
                                    i = r + c;
                                    if (i < 0 || i >= srcW)
                                        continue;
                                    if (kernel[r_, c_] == 1)
                                    {
                                        // src points at the centre pixel, so this reads the
                                        // neighbour relative to it; at pixel (0,0) with a 3x3
                                        // element only rows 0..1 and columns 0..1 are checked,
                                        // because the rest lies outside the image.
                                        if (src[x_ * srcStride + c] == 0)
                                        {
                                            value = 0;
                                            break;
                                        }
                                    }
                                }
                                // One zero neighbour settles the result, so the outer kernel loop
                                // stops too.
                                if (value == 0)
                                    break;
                            }
                            *dst = value;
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

                // Every lock taken above, the mask's included, is released before returning.
                dstImg.UnlockBits(dstData);
                srcImg.UnlockBits(srcData);
                mask.UnlockBits(maskData);
            }
            else
            {
                // Unmasked path: the same test runs for every pixel, including source pixels that
                // are 0; such a pixel still yields 0 whenever the kernel's centre cell is 1.
                byte* src = (byte *)srcData.Scan0.ToPointer();
                byte* dst = (byte *)dstData.Scan0.ToPointer();
                for (x = 0; x < srcH; x++)
                {
                    for (r = 0; r < srcW; ++r)
                    {
                        byte value = 255;
                        for (r_ = 0; r_ < sizeRow; ++r_)
                        {
                            x_ = r_ - sr;
                            i = x + x_;
                            if (i < 0)
                                continue;
                            if (i >= srcH)
                                break; //we can break here b/c all the rest in the row is outside.
                            for (int c_ = 0; c_ < sizeCol; ++c_)
                            {
                                int c = c_ - sc;
                                i = r + c;
                                if (i < 0 || i >= srcW)
                                    continue;
                                if (kernel[r_, c_] == 1)
                                {
                                    if (src[x_ * srcStride + c] == 0)
                                    {
                                        value = 0;
                                        break;
                                    }
                                }
                            }
                            if (value == 0)
                                break;
                        }
                        *dst = value;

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

            return dstImg;
        }
    }
}
