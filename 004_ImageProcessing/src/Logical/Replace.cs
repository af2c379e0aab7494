/*
 * Creates a new image in which pixels marked by an overlay take a replacement value, while all
 * other pixels are copied from the source. A pixel is marked when its overlay byte, or any of its
 * three overlay channels, is nonzero. For an 8-bit source with an 8-bit overlay, the overlay's
 * index byte is copied. For a 24-bit source with a 24-bit overlay, the overlay's colour is copied.
 * For a 24-bit source with an 8-bit overlay, the Color given to the constructor is written
 * instead. The overlay is read over the source's full width and height, so it must be at least
 * that large. An 8-bit source with a 24-bit overlay matches none of these cases, and the output is
 * left unwritten.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing.Logical
{
    public class Replace
    {
        private Bitmap overlayImage;
        /// <summary>
        /// The replacement colour is used only when a 24-bit source is combined with an 8-bit
        /// overlay.
        /// </summary>
        private Color color;

        public Bitmap OverlayImage
        {
            get { return overlayImage; }
            set { overlayImage = value; }
        }

        /// <summary>
        /// This constructor leaves overlayImage null, so OverlayImage must be set before Apply is
        /// called.
        /// </summary>
        public Replace()
        { }

        public Replace(Bitmap overlayImage, Color aColor)
        {
            this.overlayImage = overlayImage;
            color = aColor;
        }

        public Bitmap Apply(Bitmap srcImg)
        {
            // get width and height
            int width = srcImg.Width;
            int height = srcImg.Height;

            // get the new color
            byte r = color.R;
            byte g = color.G;
            byte b = color.B;

            PixelFormat pixelFormat = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
            PixelFormat outputPixelFormat = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;

            PixelFormat maskPixelFormat = (overlayImage.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;

            ColorPalette srcPalette = srcImg.Palette;

            // lock source bitmap data
            BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly, pixelFormat);
            // create output bitmap

            Bitmap outputImage = (outputPixelFormat == PixelFormat.Format8bppIndexed) ? new Bitmap(width, height, PixelFormat.Format8bppIndexed) : new Bitmap(width, height, outputPixelFormat);
            // The output shares the source palette, so both copied source indices and copied
            // overlay indices are displayed through the source's colours.
            if (outputPixelFormat == PixelFormat.Format8bppIndexed)
                outputImage.Palette = srcPalette;

            // lock destination bitmap data
            BitmapData outputData = outputImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, outputPixelFormat);

            // The overlay is locked in its own format, 8-bit or 24-bit, and the branch below is
            // chosen from the pair of formats.
            BitmapData maskData = overlayImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, maskPixelFormat);

            int srcStride = srcData.Stride;
            int srcOffset = srcStride - ((pixelFormat == PixelFormat.Format8bppIndexed) ? width : width * 3);  //offset = aciches de mes résultant de l'arrondi

            int maskStride = maskData.Stride;
            // The overlay's stride can differ from the source's, so it needs its own padding
            // offset. The output uses srcOffset because it matches the source in width and format.
            int maskOffset = maskStride - ((maskPixelFormat == PixelFormat.Format8bppIndexed) ? width : width * 3);  //offset = aciches de mes résultant de l'arrondi

            unsafe
            {
                byte* pSrc = (byte*)srcData.Scan0.ToPointer();
                byte* pOutput = (byte*)outputData.Scan0.ToPointer();
                byte* pMask = (byte*)maskData.Scan0.ToPointer();

                if (pixelFormat == PixelFormat.Format8bppIndexed && maskPixelFormat == PixelFormat.Format8bppIndexed)
                {
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            if (*pMask > 0)
                            {
                                *pOutput = *pMask;
                            }
                            else
                            {
                                *pOutput = *pSrc;
                            }

                            pSrc += 1;
                            pOutput += 1;
                            pMask += 1;
                        }
                        pSrc += srcOffset;
                        pOutput += srcOffset;
                        pMask += maskOffset;
                    }
                }
                else if (pixelFormat == PixelFormat.Format24bppRgb && maskPixelFormat == PixelFormat.Format24bppRgb)
                {
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // A pure black overlay pixel (0, 0, 0) counts as unmarked, so the
                            // source colour is kept there.
                            if (*(pMask + 2) > 0 || *(pMask + 1) > 0 || *pMask > 0)
                            {
                                *(pOutput + 2) = *(pMask + 2);
                                *(pOutput + 1) = *(pMask + 1);
                                *pOutput = *pMask;
                            }
                            else
                            {
                                *(pOutput + 2) = *(pSrc + 2);
                                *(pOutput + 1) = *(pSrc + 1);
                                *pOutput = *pSrc;
                            }

                            pSrc += 3;
                            pOutput += 3;
                            pMask += 3;
                        }
                        pSrc += srcOffset;
                        pOutput += srcOffset;
                        pMask += maskOffset;
                    }
                }
                else if (pixelFormat == PixelFormat.Format24bppRgb && maskPixelFormat == PixelFormat.Format8bppIndexed)
                {
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // Here the 8-bit overlay only flags the pixel; the colour written
                            // comes from the stored r, g and b.
                            if (*pMask > 0)
                            {
                                *(pOutput + 2) = r;
                                *(pOutput + 1) = g;
                                *pOutput = b;
                            }
                            else
                            {
                                *(pOutput + 2) = *(pSrc + 2);
                                *(pOutput + 1) = *(pSrc + 1);
                                *pOutput = *pSrc;
                            }

                            pSrc += 3;
                            pOutput += 3;
                            // The overlay advances one byte per pixel, while the source and output
                            // each advance three.
                            pMask += 1;
                        }
                        pSrc += srcOffset;
                        pOutput += srcOffset;
                        pMask += maskOffset;
                    }
                }
            }

            // unlock destination images
            outputImage.UnlockBits(outputData);
            // unlock source image
            srcImg.UnlockBits(srcData);
            overlayImage.UnlockBits(maskData);


            return outputImage;

        }

    }
}
