/*
 * Blacks out the pixels of a source image wherever an 8-bit overlay, placed at a given location,
 * has a nonzero byte. The work is done on a clone, so the caller's bitmap is left as it was. The
 * overlay rectangle is first clipped to the source bounds. Any part of the overlay that hangs off
 * the left or top edge is skipped by starting the overlay read region further in. 8-bit indexed
 * sources get index 0, and 24-bit RGB sources get all three channels set to 0. A source in any
 * other format is locked but returned unchanged.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace ImageProcessing.Logical
{
    public class Remove
    {
        private Bitmap overlayImage;
        private Point overlayImagelocation;

        public Remove(Bitmap overlayImage, Point overlayImagelocation)
        {
            this.overlayImage = overlayImage;
            this.overlayImagelocation = overlayImagelocation;
        }

        /// <summary>
        /// Without a location argument, overlayImagelocation keeps its default of (0, 0).
        /// </summary>
        public Remove(Bitmap overlayImage)
        {
            this.overlayImage = overlayImage;
        }

        public Bitmap OverlayImage
        {
            get { return overlayImage; }
            set { overlayImage = value; }
        }

        public Point OverlayImagelocation
        {
            get { return overlayImagelocation; }
            set { overlayImagelocation = value; }
        }

        public Bitmap Apply(Bitmap aSrcImg)
        {
            // All changes go to this clone, so aSrcImg is only read for its pixel format.
            Bitmap workImg = (Bitmap)aSrcImg.Clone();
            PixelFormat pixelFormat = aSrcImg.PixelFormat;

            int overlayImageWidth = overlayImage.Width;
            int overlayImageHeight = overlayImage.Height;

            int xMin = overlayImagelocation.X;
            int yMin = overlayImagelocation.Y;
            int xMax = xMin + overlayImageWidth;
            int yMax = yMin + overlayImageHeight;

            int srcImgWidth = workImg.Width;
            int srcImgHeight = workImg.Height;

            // Clipping example: a 10x10 overlay at (-3, 5) on an 8x8 source gives xMin 0, xMax 7,
            // yMin 5 and yMax 8. The processed region is therefore 7 wide and 3 high.
            xMin = Math.Max(0, xMin);
            yMin = Math.Max(0, yMin);
            xMax = Math.Min(srcImgWidth, xMax);
            yMax = Math.Min(srcImgHeight, yMax);

            // For the overlay at (-3, 5), the shift is 3 horizontally and 0 vertically, so overlay
            // columns 3..9 line up with source columns 0..6. No shift is needed for clipping on
            // the right or bottom.
            int maskElementWShift = Math.Abs(Math.Min(overlayImagelocation.X, 0));
            int maskElementHShift = Math.Abs(Math.Min(overlayImagelocation.Y, 0));

            int width = xMax - xMin;
            int height = yMax - yMin;

            // Only the clipped region is locked, so Scan0 points at (xMin, yMin), and the loops
            // below address pixels purely by pointer steps.
            BitmapData srcData = workImg.LockBits(new Rectangle(xMin, yMin, width, height), ImageLockMode.ReadWrite, pixelFormat);
            BitmapData overlayData = overlayImage.LockBits(new Rectangle(maskElementWShift, maskElementHShift, width, height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);

            int srcStride = srcData.Stride;
            int srcOffset = srcStride - ((pixelFormat == PixelFormat.Format8bppIndexed) ? width : width * 3);  //offset = aciches de mes résultant de l'arrondi

            int overlayStride = overlayData.Stride;
            // Each overlay row supplies only width bytes, so the rest of its stride is skipped at
            // the end of every row.
            int overlayOffset = overlayStride - width;

            unsafe
            {
                if (pixelFormat == PixelFormat.Format8bppIndexed)
                {
                    byte* srcPtr = (byte*)srcData.Scan0.ToPointer();
                    byte* ovelayPtr = (byte*)overlayData.Scan0.ToPointer();
                    
                    // y and x only count iterations. The pointers do all the addressing within the
                    // locked regions.
                    for (int y = yMin; y < yMax; y++)
                    {
                        for (int x = xMin; x < xMax; x++)
                        {
                            // Any nonzero overlay byte counts as marked, whatever its palette
                            // colour.
                            if (*ovelayPtr > 0)
                            {
                                *srcPtr = 0;
                            }
                            
                            ovelayPtr += 1;
                            srcPtr += 1;
                        }
                        
                        ovelayPtr += overlayOffset;
                        srcPtr += srcOffset;
                    }
                }
                else if (pixelFormat == PixelFormat.Format24bppRgb)
                {
                    byte* srcPtr = (byte*)srcData.Scan0.ToPointer();
                    byte* ovelayPtr = (byte*)overlayData.Scan0.ToPointer();

                    for (int y = yMin; y < yMax; y++)
                    {
                        for (int x = xMin; x < xMax; x++)
                        {   
                            if (*ovelayPtr > 0)
                            {
                                *(srcPtr + 2) = 0; //R
                                *(srcPtr + 1) = 0; //G
                                *srcPtr = 0; //B                                
                            }
                            ovelayPtr += 1;
                            // The source advances three bytes per pixel while the overlay advances
                            // one, because the overlay is always read as 8-bit.
                            srcPtr += 3;
                        }
                        ovelayPtr += overlayOffset;
                        srcPtr += srcOffset;
                    }
                }                
            }

            // unlock overlay image
            overlayImage.UnlockBits(overlayData);
            // unlock source image
            workImg.UnlockBits(srcData);
            return workImg;
        }
    }
}
