using System.Drawing.Imaging;
using System.Drawing;

/* 
 * Implements a fast std::valarray from c++ using pointer arithmetics
 * It applies to 8bppIndexed and 24bppRGB images.
 * It does not matter if the source image or the destination image is 8bppIndexed!
 * All other formats do not work!
 * 
 * The present pixel level maskIndex, maskIndexRGB implementation works, but may be obsolete.
 * If instead there was a bool operator in the src image we could avoid all the processing and
 * memory overhead of bitmap.clone()!
 * 
 * The masking operation works of both src and overlay.
 */

namespace ImageProcessing.Logical
{
    /// <summary>
    /// Writes the per-byte minimum of a source image and OverlayImage into a new bitmap. Only
    /// 8bppIndexed and 24bppRgb are handled; any other source or overlay format is locked as
    /// 24bppRgb. The result is 8bppIndexed only when both are.
    /// </summary>
    public class FastAnd
    {
        private Bitmap overlayImage;
        /// <summary>
        /// Byte offsets into the 24bpp buffers, each pointing at a pixel's first (blue) byte. Used
        /// as the offset, +1 and +2.
        /// </summary>
        private int[] maskIndexRGB;
        /// <summary>
        /// Byte offsets into 8bpp buffers. In the mixed case it runs in parallel with MaskIndexRGB
        /// and must be at least as long.
        /// </summary>
        private int[] maskIndex;

        public Bitmap OverlayImage
        {
            get { return overlayImage; }
            set { overlayImage = value; }
        }

        public int[] MaskIndexRGB
        {
            get { return maskIndexRGB; }
            set { maskIndexRGB = value; }
        }

        public int[] MaskIndex
        {
            get { return maskIndex; }
            set { maskIndex = value; }
        }

        public FastAnd()
        {
        }

        public FastAnd(Bitmap overlayImage)
        {
            this.overlayImage = overlayImage;
        }

        /// <summary>
        /// The overlay is locked with the source's width and height, so it must be at least that
        /// large. With a mask set, only the listed pixels are written to the destination.
        /// </summary>
        public unsafe Bitmap Apply(Bitmap srcImg)
        {
            // get image dimension
            int width = srcImg.Width;
            int height = srcImg.Height;

            PixelFormat pixfmtSrc = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            PixelFormat pixfmtOut = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed && overlayImage.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            PixelFormat pixfmtOverlay = (overlayImage.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : System.Drawing.Imaging.PixelFormat.Format24bppRgb;


            // lock source bitmap data
            BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly, pixfmtSrc);

            // create new image
            Bitmap dstImg = (pixfmtOut == PixelFormat.Format8bppIndexed) ? new Bitmap(width, height, PixelFormat.Format8bppIndexed) :
                new Bitmap(width, height, pixfmtOut);
            if (pixfmtOut == PixelFormat.Format8bppIndexed)
                dstImg.Palette = srcImg.Palette;

            // lock destination bitmap data
            BitmapData dstData = dstImg.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadWrite, pixfmtOut);

            // lock overlay bitmap data
            BitmapData overlayData = overlayImage.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly, pixfmtOverlay);

            int srcStride = srcData.Stride;

            // Padding bytes at the end of each row. Example: width 5 at 24bpp uses 15 bytes with
            // stride 16, so the offset is 1.
            int srcOffset = srcStride - ((pixfmtSrc == PixelFormat.Format8bppIndexed) ? width : width * 3);

            int maskOverlayStride = overlayData.Stride;

            int maskOverlayOffset = maskOverlayStride - ((pixfmtOverlay == PixelFormat.Format8bppIndexed) ? width : width * 3);

            // Raw pointers are valid only while the bits stay locked. They are unlocked just
            // before returning.
            byte* src = (byte*)srcData.Scan0.ToPointer();
            byte* dst = (byte*)dstData.Scan0.ToPointer();
            byte* overlay = (byte*)overlayData.Scan0.ToPointer();


            if (pixfmtSrc == PixelFormat.Format8bppIndexed && pixfmtOverlay == PixelFormat.Format8bppIndexed)
            {
                if (maskIndex != null)
                {
                    fixed (int* p = maskIndex)
                    {
                        int* sptr = p;
                        for (int i = 0; i < maskIndex.Length; i++)
                        {
                            // Offsets are used directly on source and destination; the overlay
                            // keeps its own stride, so its offset is moved to the same pixel.
                            int o = (*sptr / srcStride) * maskOverlayStride + *sptr % srcStride;
                            dst[*sptr] = (src[*sptr] < (overlay[o])) ?
                                src[*sptr] : (overlay[o]);
                            sptr += 1;
                        }
                    }
                }
                else
                {
                    // for each line
                    for (int y = 0; y < height; y++)
                    {
                        // for each pixel
                        for (int x = 0; x < width; x++)
                        {
                            // gray
                            *dst = (*src < *overlay) ? *src : *overlay;
                            src++;
                            dst++;
                            overlay++;
                        }
                        src += srcOffset;
                        // The destination has the same format and width as the source, so its row
                        // padding equals srcOffset.
                        dst += srcOffset;
                        overlay += maskOverlayOffset;
                    }
                }
            }
            else if (pixfmtSrc == PixelFormat.Format24bppRgb && pixfmtOverlay == PixelFormat.Format24bppRgb)
            {
                if (maskIndexRGB != null)
                {
                    fixed (int* p = maskIndexRGB)
                    {
                        int* pointer = p;
                        for (int i = 0; i < maskIndexRGB.Length; i++)
                        {
                            // 24bppRgb stores bytes as blue, green, red, so +2 is red and +0 is
                            // blue.
                            int o = (*pointer / srcStride) * maskOverlayStride + *pointer % srcStride;
                            dst[*pointer + 2] = (src[*pointer + 2] < (overlay[o + 2])) ?
                                src[*pointer + 2] : (overlay[o + 2]);
                            dst[*pointer + 1] = (src[*pointer + 1] < (overlay[o + 1])) ?
                                src[*pointer + 1] : (overlay[o + 1]);
                            dst[*pointer] = (src[*pointer] < (overlay[o])) ?
                                src[*pointer] : (overlay[o]);
                            pointer += 1;
                        }
                    }
                }
                else
                {
                    // for each line
                    for (int y = 0; y < height; y++)
                    {
                        // for each pixel
                        for (int x = 0; x < width; x++)
                        {
                            dst[2] = (src[2] < (overlay[2])) ?
                                src[2] : (overlay[2]);

                            dst[1] = (src[1] < (overlay[1])) ?
                                src[1] : (overlay[1]);

                            dst[0] = (src[0] < (overlay[0])) ?
                                src[0] : (overlay[0]);

                            src += 3;
                            dst += 3;
                            overlay += 3;

                        }
                        src += srcOffset;
                        dst += srcOffset;
                        overlay += maskOverlayOffset;
                    }
                }
            }
            else if (pixfmtSrc == PixelFormat.Format24bppRgb && pixfmtOverlay == PixelFormat.Format8bppIndexed)
            {
                if (maskIndexRGB != null)
                {
                    fixed (int* p = maskIndexRGB, k1 = maskIndex)
                    {
                        int* pointer = p;
                        int* mask = k1;
                        for (int i = 0; i < maskIndexRGB.Length; i++)
                        {
                            // Here the source offset comes from MaskIndexRGB and the overlay
                            // offset from MaskIndex, taken pairwise at the same position.
                            dst[*pointer + 2] = (src[*pointer + 2] < (overlay[*mask])) ?
                                src[*pointer + 2] : (overlay[*mask]);
                            dst[*pointer + 1] = (src[*pointer + 1] < (overlay[*mask])) ?
                                src[*pointer + 1] : (overlay[*mask]);
                            dst[*pointer] = (src[*pointer] < (overlay[*mask])) ?
                                src[*pointer] : (overlay[*mask]);
                            pointer += 1;
                            mask += 1;
                        }
                    }
                }
                else
                {
                    // for each line
                    for (int y = 0; y < height; y++)
                    {
                        // for each pixel
                        for (int x = 0; x < width; x++)
                        {
                            // A single 8bpp overlay byte caps all three colour bytes of the source
                            // pixel.
                            dst[2] = (src[2] < (overlay[0])) ?
                                src[2] : (overlay[0]);

                            dst[1] = (src[1] < (overlay[0])) ?
                                src[1] : (overlay[0]);

                            dst[0] = (src[0] < (overlay[0])) ?
                                src[0] : (overlay[0]);

                            src += 3;
                            dst += 3;
                            // The overlay advances one byte per pixel while source and destination
                            // advance three.
                            overlay += 1;

                        }
                        src += srcOffset;
                        dst += srcOffset;
                        overlay += maskOverlayOffset;
                    }
                }
            }
            else if (pixfmtSrc == PixelFormat.Format8bppIndexed && pixfmtOverlay == PixelFormat.Format24bppRgb)
            {
                if (maskIndexRGB != null)
                {
                    fixed (int* p = maskIndexRGB, k1 = maskIndex)
                    {
                        int* pointer = p;
                        int* mask = k1;
                        for (int i = 0; i < maskIndexRGB.Length; i++)
                        {
                            // Here the destination offset comes from MaskIndexRGB, moved to the
                            // overlay's stride for the overlay, and the source offset from
                            // MaskIndex, taken pairwise at the same position.
                            int o = (*pointer / dstData.Stride) * maskOverlayStride + *pointer % dstData.Stride;
                            dst[*pointer + 2] = (src[*mask] < (overlay[o + 2])) ?
                                src[*mask] : (overlay[o + 2]);
                            dst[*pointer + 1] = (src[*mask] < (overlay[o + 1])) ?
                                src[*mask] : (overlay[o + 1]);
                            dst[*pointer] = (src[*mask] < (overlay[o])) ?
                                src[*mask] : (overlay[o]);
                            pointer += 1;
                            mask += 1;
                        }
                    }
                }
                else
                {
                    // for each line
                    for (int y = 0; y < height; y++)
                    {
                        // for each pixel
                        for (int x = 0; x < width; x++)
                        {
                            // A single 8bpp source byte caps all three colour bytes of the overlay
                            // pixel.
                            dst[2] = (src[0] < (overlay[2])) ?
                                src[0] : (overlay[2]);

                            dst[1] = (src[0] < (overlay[1])) ?
                                src[0] : (overlay[1]);

                            dst[0] = (src[0] < (overlay[0])) ?
                                src[0] : (overlay[0]);

                            src += 1;
                            dst += 3;
                            overlay += 3;

                        }
                        src += srcOffset;
                        dst += dstData.Stride - width * 3;
                        overlay += maskOverlayOffset;
                    }
                }
            }
            // unlock both images
            dstImg.UnlockBits(dstData);
            srcImg.UnlockBits(srcData);
            overlayImage.UnlockBits(overlayData);
            return dstImg;

        }
    }
}
