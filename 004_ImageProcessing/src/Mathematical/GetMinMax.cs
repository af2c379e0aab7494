/*
 * Finds the smallest and largest byte value in an image, optionally only where a mask image is
 * marked, and returns them as a Stats pair. 8-bit indexed images are scanned as raw index bytes.
 * Any other format is read as 24-bit RGB, and the minimum and maximum are taken across all three
 * channels together, so the single pixel (10, 200, 50) contributes both 10 and 200. The
 * one-argument overload scans the whole image by passing a null mask.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace ImageProcessing.Mathematical
{
    public class GetMinMax
    {      
        /// <summary>
        /// A plain holder with public fields, filled once at the end of Extract.
        /// </summary>
        public class Stats
        {
            public byte Min;
            public byte Max;
        }

        public static Stats Extract(Bitmap srcImg)
        {
            return Extract(srcImg, null);
        }

        public static Stats Extract(Bitmap srcImg, Bitmap maskImage)
        {
            int width = srcImg.Width;
            int height = srcImg.Height;
            byte r, g, b;
            // The starting values are chosen so that the first byte seen replaces both. If no
            // pixel is examined, because the image is empty or the mask is all zero, the result
            // stays at Min 255 and Max 0, so Min is greater than Max.
            byte max = 0; //temporary max
            byte min = 255; //temporary min
            Stats stats = new Stats();

            PixelFormat pixelFormat = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
            
            BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, pixelFormat);
            int srcStride = srcData.Stride;
            int srcOffset = srcStride - ((pixelFormat == PixelFormat.Format8bppIndexed) ? width : width * 3);  //offset = aciches de mes résultant de l'arrondi

            unsafe
            {
                byte* pSrc;

                if (maskImage == null)
                {
                    pSrc = (byte*)srcData.Scan0.ToPointer();

                    if (pixelFormat == PixelFormat.Format8bppIndexed)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {

                                if (*pSrc > max)
                                {
                                    max = *pSrc;
                                }
                                if (*pSrc < min)
                                {
                                    min = *pSrc;
                                }

                                pSrc += 1;

                            }
                            pSrc += srcOffset;
                        }
                    }
                    else if (pixelFormat == PixelFormat.Format24bppRgb)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                r = pSrc[2];
                                g = pSrc[1];
                                b = *pSrc;

                                // This takes the largest of the current max and the pixel's three
                                // channels; the line below does the same for the minimum.
                                max = Math.Max(max, Math.Max(r, Math.Max(g, b)));
                                min = Math.Min(min, Math.Min(r, Math.Min(g, b)));

                                pSrc += 3;

                            }
                            pSrc += srcOffset;
                        }
                    }

                }
                else
                {
                    // The mask is locked over the source's full rectangle in its own format, so it
                    // must be at least as large as the source.
                    BitmapData maskData = maskImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, (maskImage.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb);
                    int maskStride = maskData.Stride;

                    int maskOffset = maskStride - ((maskImage.PixelFormat == PixelFormat.Format8bppIndexed) ? width : width * 3);  //offset = aciches de mes résultant de l'arrondi
                    // The mask pointer advances one byte per pixel for an 8-bit mask and three for
                    // any other format.
                    int maskImgIncrement = (maskImage.PixelFormat == PixelFormat.Format8bppIndexed) ? 1 : 3;

                    pSrc = (byte*)srcData.Scan0.ToPointer();
                    byte* pMask = (byte*)maskData.Scan0.ToPointer();

                    if (pixelFormat == PixelFormat.Format8bppIndexed)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                // Only the first byte of each mask pixel is tested, which for a
                                // 24-bit mask is its blue channel.
                                if (*pMask > 0)
                                {
                                    if (*pSrc > max)
                                    {
                                        max = *pSrc;
                                    }
                                    if (*pSrc < min)
                                    {
                                        min = *pSrc;
                                    }
                                }

                                pSrc += 1;
                                pMask += maskImgIncrement;

                            }
                            pSrc += srcOffset;
                            pMask += maskOffset;
                        }
                    }
                    else if (pixelFormat == PixelFormat.Format24bppRgb)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                if (*pMask > 0)
                                {
                                    r = pSrc[2];
                                    g = pSrc[1];
                                    b = *pSrc;

                                    max = Math.Max(max, Math.Max(r, Math.Max(g, b)));
                                    min = Math.Min(min, Math.Min(r, Math.Min(g, b)));
                                }
                                pSrc += 3;
                                pMask += maskImgIncrement;
                            }
                            pSrc += srcOffset;
                            pMask += maskOffset;
                        }
                    }

                    // The mask is released inside this branch because it is locked only when a
                    // mask is given.
                    maskImage.UnlockBits(maskData);
                }
            }

            // unlock source image
            srcImg.UnlockBits(srcData);

            stats.Min = min;
            stats.Max = max;
            return stats;
        }



    }
}
