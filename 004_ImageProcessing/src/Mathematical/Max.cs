/*
 * Computes a per-pixel, per-channel maximum of a bitmap against either a second bitmap or a
 * constant byte, and returns the result as a new bitmap of the same size. Apply chooses the locked
 * formats from the source and the other image, then locks the source, the destination and, when
 * present, the other image. It branches on whether OtherImage is null and on the pair of formats.
 * Each branch either walks every row, skipping the padding at the end of each scan line, or, when
 * the matching offset array is set, visits only the listed byte offsets. Setting CompareValue
 * clears OtherImage, so the later of the two assignments decides the mode.
 */
using System.Drawing;
using System.Drawing.Imaging;

using Interfaces;

namespace ImageProcessing.Mathematical
{
    /// <summary>
    /// Filter that writes, per pixel and channel, the larger of the source value and either
    /// OtherImage or CompareValue. Output keeps the source's 8-bit indexed format unless OtherImage
    /// is in colour; any other source format is processed as 24-bit RGB.
    /// </summary>
    public class Max : IFilter
    {
        /// <summary>
        /// Second operand; when non-null it takes precedence over compareValue. Apply locks it over
        /// the source's rectangle, so it must be at least as large as the source, or LockBits
        /// throws.
        /// </summary>
        private Bitmap otherImage;

        /// <summary>
        /// Byte offsets into locked 24-bit data, each pointing at a pixel's first byte, which is
        /// blue in Format24bppRgb; the +1 and +2 reads reach green and red. When this array is
        /// non-null, the 24-bit paths visit only these offsets instead of scanning every pixel.
        /// </summary>
        private int[] maskIndexRGB;

        /// <summary>
        /// Byte offsets into the locked 8-bit data, one per listed pixel, built as y * stride + x.
        /// In the mixed colour and grayscale cases this array runs in step with MaskIndexRGB and
        /// must have at least as many entries.
        /// </summary>
        private int[] maskIndex;

        /// <summary>
        /// Constant operand, read only while otherImage is null. Its default of 0 makes constant
        /// mode copy the source, since every byte is at least 0.
        /// </summary>
        private byte compareValue;


        /// <summary>
        /// Assigning this switches Apply to image mode but leaves compareValue as it was; that
        /// value goes unused while an image is set.
        /// </summary>
        public Bitmap OtherImage
        {
            get { return otherImage; }
            set { otherImage = value; }
        }
        /// <summary>
        /// The setter also clears otherImage, so assigning CompareValue after OtherImage returns
        /// Apply to constant mode.
        /// </summary>
        public byte CompareValue
        {
            get { return compareValue; }
            set
            {
                compareValue = value;
                otherImage = null;
            }
        }

        /// <summary>
        /// Null means the 24-bit paths scan every pixel. Otherwise only the listed offsets are
        /// written, and every other destination byte keeps the contents the new bitmap was created
        /// with.
        /// </summary>
        public int[] MaskIndexRGB
        {
            get { return maskIndexRGB; }
            set { maskIndexRGB = value; }
        }

        /// <summary>
        /// Null means the 8-bit paths scan every pixel; otherwise only the listed pixels are
        /// written.
        /// </summary>
        public int[] MaskIndex
        {
            get { return maskIndex; }
            set { maskIndex = value; }
        }


        /// <summary>
        /// Starts in constant mode with compareValue 0, so Apply without further setup reproduces
        /// the source values.
        /// </summary>
        public Max()
        {
            
        }

        /// <summary>
        /// Starts in image mode with the given bitmap as the second operand.
        /// </summary>
        public Max(Bitmap overlayImage)
        {
            otherImage = overlayImage;
        }

        /// <summary>
        /// Starts in constant mode; otherImage stays null.
        /// </summary>
        public Max(byte compareValue)
        {
            this.compareValue = compareValue;
        }


        /// <summary>
        /// The source is only read and each call returns a new bitmap. Locks are released only
        /// after all pixel work is done, in the order other image, destination, source.
        /// </summary>
        public unsafe Bitmap Apply(Bitmap srcImg)
        {
            int width = srcImg.Width;
            int height = srcImg.Height;

            // Any non-8-bit source is locked as 24-bit RGB, which makes LockBits convert formats
            // such as 32-bit ARGB into a three-byte layout.
            PixelFormat srcPixelFormat = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
            // The destination is 8-bit only when the source is 8-bit and the other image is either
            // absent or also 8-bit. A colour other image therefore forces 24-bit output, even when
            // the source is grayscale.
            PixelFormat dstPixelFormat = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed && (otherImage == null || otherImage.PixelFormat == PixelFormat.Format8bppIndexed)) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;

            BitmapData srcData = srcImg.LockBits(
                new Rectangle(0, 0, width, height), 
                ImageLockMode.ReadOnly, srcPixelFormat);

            // A new 8-bit indexed bitmap carries the default palette, so a grayscale ramp is set.
            Bitmap dstImg = (dstPixelFormat == PixelFormat.Format8bppIndexed) ?
                new Bitmap(width, height, PixelFormat.Format8bppIndexed) :
                new Bitmap(width, height, dstPixelFormat);           
            if (dstPixelFormat == PixelFormat.Format8bppIndexed)
                ImageHelper.SetGrayscalePalette(dstImg);

            BitmapData dstData = dstImg.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.ReadWrite, dstPixelFormat);

            // Constant mode: every channel is compared against compareValue, and the other image
            // is never locked.
            if (otherImage == null)
            {
                int srcStride = srcData.Stride;
                // Holds the padding after each row's pixel bytes, not a full stride. For example,
                // width 5 at 8 bits gives stride 8 and padding 3, and at 24 bits gives 15 bytes in
                // a stride of 16, so padding 1. Here source and destination share format and
                // width, so one padding value serves both pointers.
                int dstStride = srcStride - ((srcPixelFormat == PixelFormat.Format8bppIndexed) ? width : width * 3);

                byte* src = (byte*)srcData.Scan0.ToPointer();
                byte* dst = (byte*)dstData.Scan0.ToPointer();

                if (srcPixelFormat == PixelFormat.Format8bppIndexed)
                {
                    // Offset mode: source and destination are indexed with the same offset. This
                    // holds because both are 8-bit with equal width, and so have equal stride.
                    if (maskIndex != null)
                    {
                        fixed (int* pointerRead = maskIndex)
                        {
                            int* indexes = pointerRead;

                            for (int j = 0; j < maskIndex.Length; j++)
                            {
                                dst[*indexes] = (src[*indexes] > compareValue) ? src[*indexes] : compareValue;

                                // Moves to the next listed offset, one int further on.
                                indexes += 4 / 4;
                            }
                        }
                    }
                    else
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++, src += 1, dst += 1)
                            {
                                *dst = (*src > compareValue) ? *src : compareValue;
                            }
                            // Skips the row padding so that both pointers land at the start of the
                            // next row.
                            src += dstStride;
                            dst += dstStride;
                        }
                    }
                }
                else if (srcPixelFormat == PixelFormat.Format24bppRgb)
                {
                    // Each listed offset addresses blue; green at +1 and red at +2 are each maxed
                    // independently against the same constant.
                    if (maskIndexRGB != null)
                    {
                        fixed (int* pointerRGBRead = maskIndexRGB)
                        {
                            int* indexesRGB = pointerRGBRead;

                            for (int j = 0; j < maskIndexRGB.Length; j++)
                            {
                                dst[*indexesRGB + 2] = (src[*indexesRGB + 2] > compareValue) ? src[*indexesRGB + 2] : compareValue;
                                dst[*indexesRGB + 1] = (src[*indexesRGB + 1] > compareValue) ? src[*indexesRGB + 1] : compareValue;
                                dst[*indexesRGB] = (src[*indexesRGB] > compareValue) ? src[*indexesRGB] : compareValue;

                                indexesRGB += 4 / 4;
                            }
                        }
                    }
                    else
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++, src += 3, dst += 3)
                            {
                                *(dst + 2) = (*(src + 2) > compareValue) ? *(src + 2) : compareValue;
                                *(dst + 1) = (*(src + 1) > compareValue) ? *(src + 1) : compareValue;
                                *dst = (*src > compareValue) ? *src : compareValue;
                            }
                            src += dstStride;
                            dst += dstStride;
                        }
                    }
                }
            }
            else
            {
                // Uses the same rule as for the source: a non-8-bit other image is locked as
                // converted 24-bit RGB.
                PixelFormat otherSrcPixelFormat = (otherImage.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;

                BitmapData otherSrcData = otherImage.LockBits(
                    new Rectangle(0, 0, width, height), 
                    ImageLockMode.ReadOnly, otherSrcPixelFormat);

                int srcStride = srcData.Stride;
                int dstStride = srcStride - ((srcPixelFormat == PixelFormat.Format8bppIndexed) ? width : width * 3);
                int otherSrcStride = otherSrcData.Stride;
                // The other image's padding comes from its own stride. Because that stride belongs
                // to the whole bitmap, any columns of a wider other image are skipped along with
                // the padding.
                int otherDstStride = otherSrcStride - ((otherSrcPixelFormat == PixelFormat.Format8bppIndexed) ? width : width * 3);

                byte* src = (byte*)srcData.Scan0.ToPointer();
                byte* dst = (byte*)dstData.Scan0.ToPointer();
                byte* otherSrc = (byte*)otherSrcData.Scan0.ToPointer();

                // A grayscale source with a colour other image gives a colour destination.
                if (srcPixelFormat == PixelFormat.Format8bppIndexed && otherSrcPixelFormat == PixelFormat.Format8bppIndexed)
                {
                    // Offset mode for two grayscale images: one offset addresses both the source
                    // and the destination, and is converted for the other image.
                    if (maskIndex != null)
                    {
                        fixed (int* pointerRead = maskIndex)
                        {
                            int* indexes = pointerRead;

                            for (int j = 0; j < maskIndex.Length; j++)
                            {
                                // The other image keeps its own stride, so its offset is moved
                                // to the same pixel.
                                int o = (*indexes / srcStride) * otherSrcStride + *indexes % srcStride;
                                // Example: offset 21 with source stride 8 is row 2, column 5; with
                                // an other-image stride of 12, o = 2 * 12 + 5 = 29.
                                dst[*indexes] = (src[*indexes] > otherSrc[o]) ? src[*indexes] : otherSrc[o];

                                indexes += 4 / 4;
                            }
                        }
                    }
                    else
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++, src += 1, dst += 1, otherSrc += 1)
                            {
                                *dst = (*src > *otherSrc) ? *src : *otherSrc;
                            }
                            src += dstStride;
                            dst += dstStride;
                            // The other pointer skips its own padding, which can differ from the
                            // source's.
                            otherSrc += otherDstStride;
                        }
                    }
                }
                else if (srcPixelFormat == PixelFormat.Format24bppRgb && otherSrcPixelFormat == PixelFormat.Format24bppRgb)
                {
                    // Offset mode for two colour images: the offset addresses the source and
                    // destination directly and is converted for the other image.
                    if (maskIndexRGB != null)
                    {
                        fixed (int* pointerRGBRead = maskIndexRGB)
                        {
                            int* indexesRGB = pointerRGBRead;

                            for (int j = 0; j < maskIndexRGB.Length; j++)
                            {
                                // This is the same row-and-column conversion as in the 8-bit case.
                                // The remainder keeps the byte position within the row, so the +1
                                // and +2 reads stay on the same pixel.
                                int o = (*indexesRGB / srcStride) * otherSrcStride + *indexesRGB % srcStride;
                                dst[*indexesRGB + 2] = (src[*indexesRGB + 2] > otherSrc[o + 2]) ? src[*indexesRGB + 2] : otherSrc[o + 2];
                                dst[*indexesRGB + 1] = (src[*indexesRGB + 1] > otherSrc[o + 1]) ? src[*indexesRGB + 1] : otherSrc[o + 1];
                                dst[*indexesRGB] = (src[*indexesRGB] > otherSrc[o]) ? src[*indexesRGB] : otherSrc[o];

                                indexesRGB += 4 / 4;
                            }
                        }
                    }
                    else
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++, src += 3, dst += 3, otherSrc += 3)
                            {
                                *(dst + 2) = (*(src + 2) > *(otherSrc + 2)) ? *(src + 2) : *(otherSrc + 2);
                                *(dst + 1) = (*(src + 1) > *(otherSrc + 1)) ? *(src + 1) : *(otherSrc + 1);
                                *dst = (*src > *otherSrc) ? *src : *otherSrc;
                            }
                            src += dstStride;
                            dst += dstStride;
                            otherSrc += otherDstStride;
                        }
                    }
                }
                else if (srcPixelFormat == PixelFormat.Format24bppRgb && otherSrcPixelFormat == PixelFormat.Format8bppIndexed)
                {
                    // Colour source with a grayscale other image: both arrays advance together.
                    // Each 24-bit offset addresses the source and destination. Each 8-bit offset
                    // indexes the other image directly, with no stride conversion, so maskIndex
                    // has to be built against the other image's stride.
                    if (maskIndexRGB != null)
                    {
                        fixed (int* pointerRGBRead = maskIndexRGB, pointerRead = maskIndex)
                        {
                            int* indexesRGB = pointerRGBRead, indexes = pointerRead;

                            for (int j = 0; j < maskIndexRGB.Length; j++)
                            {
                                // The single gray value is compared in turn with each of the
                                // pixel's three colour channels.
                                dst[*indexesRGB + 2] = (src[*indexesRGB + 2] > otherSrc[*indexes]) ? src[*indexesRGB + 2] : otherSrc[*indexes];
                                dst[*indexesRGB + 1] = (src[*indexesRGB + 1] > otherSrc[*indexes]) ? src[*indexesRGB + 1] : otherSrc[*indexes];
                                dst[*indexesRGB] = (src[*indexesRGB] > otherSrc[*indexes]) ? src[*indexesRGB] : otherSrc[*indexes];

                                indexesRGB += 4 / 4;
                                indexes += 4 / 4;
                            }
                        }
                    }
                    else
                    {
                        for (int y = 0; y < height; y++)
                        {
                            // The other pointer moves one byte per pixel, while the source and
                            // destination move three.
                            for (int x = 0; x < width; x++, src += 3, dst += 3, otherSrc += 1)
                            {
                                *(dst + 2) = (*(src + 2) > *otherSrc) ? *(src + 2) : *otherSrc;
                                *(dst + 1) = (*(src + 1) > *otherSrc) ? *(src + 1) : *otherSrc;
                                *dst = (*src > *otherSrc) ? *src : *otherSrc;
                            }
                            // Source and destination are both 24-bit and of the same width, so
                            // they share one padding value.
                            src += dstStride;
                            dst += dstStride;
                            otherSrc += otherDstStride;
                        }
                    }
                }
                else if (srcPixelFormat == PixelFormat.Format8bppIndexed && otherSrcPixelFormat == PixelFormat.Format24bppRgb)
                {
                    // Grayscale source with a colour other image, which here also means a colour
                    // destination.
                    if (maskIndexRGB != null)
                    {
                        fixed (int* pointerRGBRead = maskIndexRGB, pointerRead = maskIndex)
                        {
                            // The colour offset addresses the destination and, moved to its own
                            // stride, the other image; the grayscale offset addresses the source.
                            int* indexesRGB = pointerRGBRead, indexes = pointerRead;

                            for (int j = 0; j < maskIndexRGB.Length; j++)
                            {
                                // Example: with destination stride 20, offset 26 is row 1, byte 6
                                // (pixel 2). With an other-image stride of 24, o = 24 + 6 = 30.
                                int o = (*indexesRGB / dstData.Stride) * otherSrcStride + *indexesRGB % dstData.Stride;
                                dst[*indexesRGB + 2] = (src[*indexes] > otherSrc[o + 2]) ? src[*indexes] : otherSrc[o + 2];
                                dst[*indexesRGB + 1] = (src[*indexes] > otherSrc[o + 1]) ? src[*indexes] : otherSrc[o + 1];
                                dst[*indexesRGB] = (src[*indexes] > otherSrc[o]) ? src[*indexes] : otherSrc[o];

                                indexesRGB += 4 / 4;
                                indexes += 4 / 4;
                            }
                        }
                    }
                    else
                    {
                        for (int y = 0; y < height; y++)
                        {
                            // The source moves one byte per pixel while the other image and the
                            // destination move three.
                            for (int x = 0; x < width; x++, src += 1, dst += 3, otherSrc += 3)
                            {
                                *(dst + 2) = (*src > *(otherSrc + 2)) ? *src : *(otherSrc + 2);
                                *(dst + 1) = (*src > *(otherSrc + 1)) ? *src : *(otherSrc + 1);
                                *dst = (*src > *otherSrc) ? *src : *otherSrc;
                            }
                            src += dstStride;
                            // The destination is 24-bit while the source is 8-bit, so its padding
                            // is computed from its own stride rather than from the source's.
                            dst += dstData.Stride - width * 3;
                            otherSrc += otherDstStride;
                        }
                    }
                }

                // Unlocked only in image mode, the only mode that locks it.
                otherImage.UnlockBits(otherSrcData);
            }

            // The destination and the source are unlocked in both modes before the result is
            // returned.
            dstImg.UnlockBits(dstData);
            srcImg.UnlockBits(srcData);

            return dstImg;
        }
    }
}
