/*
 * Computes the per-byte absolute difference between the source image and OtherImage, writing it
 * into a new image the size of the source. It is exposed through IFilter as Apply. Three format
 * pairs are handled: 8-bit with 8-bit, 24-bit with 24-bit, and a 24-bit source with an 8-bit other
 * image, where the single gray byte is compared against each of R, G and B. Optional offset arrays
 * restrict the work to the listed pixels, and pixels that are not listed are not written. Offsets
 * are expressed in the source's layout and converted to the other image's layout where the strides
 * can differ. OtherImage must cover at least the source's width and height, because it is locked
 * over that rectangle.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Interfaces;

namespace ImageProcessing.Mathematical
{
    public class Difference : IFilter
    {
        /// <summary>
        /// This must be set, through the constructor or the OtherImage property, before Apply is
        /// called.
        /// </summary>
        private Bitmap otherImage;
        /// <summary>
        /// These are byte offsets of blue bytes in the source's 24-bit layout (y*Stride + x*3), and
        /// they also index the output directly, since it has the same stride.
        /// </summary>
        private int[] maskIndexRGB;
        /// <summary>
        /// These are byte offsets in the source's 8-bit layout (y*Stride + x). When a 24-bit source
        /// meets an 8-bit other image, they give that image's pixel positions instead.
        /// </summary>
        private int[] maskIndex;

        public Bitmap OtherImage
        {
            get { return otherImage; }
            set { otherImage = value; }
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

        public Difference()
        { }

        public Difference(Bitmap overlayImage)
        {
            this.otherImage = overlayImage;
        }

        public Bitmap Apply(Bitmap srcImg)
        {            
            // get width and height
            int width = srcImg.Width;
            int height = srcImg.Height;

            PixelFormat pixelFormat = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
            PixelFormat outputPixelFormat = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
            // The other image's format is chosen independently of the source's, so the two images
            // can take different branches of the format pairing.
            PixelFormat otherImagePixelFormat = (otherImage.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
            // lock source bitmap data
            BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, width, height), 
                ImageLockMode.ReadOnly, pixelFormat);
            // create output bitmap

            Bitmap outputImage = (outputPixelFormat == PixelFormat.Format8bppIndexed) ? new Bitmap(width, height, PixelFormat.Format8bppIndexed) : new Bitmap(width, height, outputPixelFormat);
            // An indexed output is given a palette through ImageHelper.SetGrayscalePalette, rather
            // than copying the source palette.
            if (outputPixelFormat == PixelFormat.Format8bppIndexed)
                ImageHelper.SetGrayscalePalette(outputImage);

            // lock destination bitmap data
            BitmapData outputData = outputImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, outputPixelFormat);


            BitmapData otherData = otherImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, otherImagePixelFormat);
            int srcStride = srcData.Stride;
            int srcOffset = srcStride - ((pixelFormat == PixelFormat.Format8bppIndexed) ? width : width * 3);  //offset = aciches de mes résultant de l'arrondi
            
            int otherStride = otherData.Stride;
            // The other image's stride may differ from the source's, so it has its own row-padding
            // offset. The output shares srcOffset.
            int otherOffset = otherStride - ((otherImagePixelFormat == PixelFormat.Format8bppIndexed) ? width : width * 3);  //offset = aciches de mes résultant de l'arrondi

            unsafe
            {
                byte* pSrc = (byte*)srcData.Scan0.ToPointer();
                byte* pOutput = (byte*)outputData.Scan0.ToPointer();
                byte* pOther = (byte*)otherData.Scan0.ToPointer();

                if (pixelFormat == PixelFormat.Format8bppIndexed && otherImagePixelFormat == PixelFormat.Format8bppIndexed)
                {
                    if (maskIndex != null)
                    {                        
                        fixed (int* fpArray = maskIndex)
                        {                            
                            int* pmask = fpArray;
                            for (int i = 0; i < maskIndex.Length; i++)
                            {                                
                                // This converts a source offset into the other image's layout by
                                // splitting it into row and byte column. For example, with
                                // srcStride 12 and otherStride 16, offset 30 is row 2, byte 6,
                                // which gives o = 2*16 + 6 = 38.
                                int o = (*pmask / srcStride) * otherStride + *pmask % srcStride;
                                // The comparison picks the subtraction order so that the byte
                                // result never wraps: source 10 with other 250 gives 240, not 16.
                                pOutput[*pmask] = (pSrc[*pmask] < pOther[o]) ? (byte)(pOther[o] - pSrc[*pmask]) : (byte)(pSrc[*pmask] - pOther[o]);
                                pmask++;
                            }
                        }
                    }
                    else
                    {
    
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {           
                                pOutput[0] = (*pSrc < *pOther) ? (byte)(*pOther - *pSrc) : (byte)(*pSrc - *pOther);
                                pSrc += 1;
                                pOutput += 1;
                                pOther += 1;
                            }
                            pSrc += srcOffset;
                            pOutput += srcOffset;
                            pOther += otherOffset;
                        }
                    }
                }
                else if (pixelFormat == PixelFormat.Format24bppRgb && otherImagePixelFormat == PixelFormat.Format24bppRgb)
                {
                    if (maskIndexRGB != null)
                    {
                        fixed (int* fpArray = maskIndexRGB)
                        {
                            int* pmask = fpArray;
                            for (int i = 0; i < maskIndexRGB.Length; i++)
                            {                                           
                                // The same row and column split is used here. The byte column
                                // stays valid because both images use three bytes per pixel.
                                int o = (*pmask / srcStride) * otherStride + *pmask % srcStride;
                                pOutput[(*pmask + 2)] = (pSrc[(*pmask + 2)] < pOther[(o + 2)]) ? (byte)(pOther[(o + 2)] - pSrc[(*pmask + 2)]) : (byte)(pSrc[(*pmask + 2)] - pOther[(o + 2)]); //R
                                pOutput[(*pmask + 1)] = (pSrc[(*pmask + 1)] < pOther[(o + 1)]) ? (byte)(pOther[(o + 1)] - pSrc[(*pmask + 1)]) : (byte)(pSrc[(*pmask + 1)] - pOther[(o + 1)]); //G
                                pOutput[(*pmask)] = (pSrc[(*pmask)] < pOther[o]) ? (byte)(pOther[o] - pSrc[(*pmask)]) : (byte)(pSrc[(*pmask)] - pOther[o]); //B
                                pmask++;
                            }
                        }
                    }
                    else
                    { 
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                pOutput[2] = (pSrc[2] < pOther[2]) ? (byte)(pOther[2] - pSrc[2]) : (byte)(pSrc[2] - pOther[2]); //R
                                pOutput[1] = (pSrc[1] < pOther[1]) ? (byte)(pOther[1] - pSrc[1]) : (byte)(pSrc[1] - pOther[1]); //G
                                pOutput[0] = (*pSrc < *pOther) ? (byte)(*pOther - *pSrc) : (byte)(*pSrc - *pOther); //B
                                pSrc += 3;
                                pOutput += 3;
                                pOther += 3;
                            }
                            pSrc += srcOffset;
                            pOutput += srcOffset;
                            pOther += otherOffset;
                        }
                    }                    
                }
                else if (pixelFormat == PixelFormat.Format24bppRgb && otherImagePixelFormat == PixelFormat.Format8bppIndexed)
                {
                    if (maskIndexRGB != null)
                    {
                        // Both arrays are pinned and walked in step, so maskIndex must also be
                        // set. Entry i of maskIndex must name, in the 8-bit image's layout, the
                        // same pixel as entry i of maskIndexRGB.
                        fixed (int* fpArrayRGB = maskIndexRGB, fpArray = maskIndex)
                        {
                            int* pmask = fpArrayRGB;
                            int* pmask2 = fpArray;
                            for (int i = 0; i < maskIndexRGB.Length; i++)
                            {                                
                                // The single gray byte of the other image is compared with each
                                // colour channel of the source in turn.
                                pOutput[(*pmask + 2)] = (pSrc[(*pmask + 2)] < pOther[(*pmask2)]) ? (byte)(pOther[(*pmask2)] - pSrc[(*pmask + 2)]) : (byte)(pSrc[(*pmask + 2)] - pOther[(*pmask2)]); //R
                                pOutput[(*pmask + 1)] = (pSrc[(*pmask + 1)] < pOther[(*pmask2)]) ? (byte)(pOther[(*pmask2)] - pSrc[(*pmask + 1)]) : (byte)(pSrc[(*pmask + 1)] - pOther[(*pmask2)]); //G
                                pOutput[(*pmask)] = (pSrc[(*pmask)] < pOther[(*pmask2)]) ? (byte)(pOther[(*pmask2)] - pSrc[(*pmask)]) : (byte)(pSrc[(*pmask)] - pOther[(*pmask2)]); //B
                                pmask++;
                                pmask2++;
                            }
                        }
                    }
                    else
                    { 
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                pOutput[2] = (pSrc[2] < *pOther) ? (byte)(*pOther - pSrc[2]) : (byte)(pSrc[2] - *pOther); //R
                                pOutput[1] = (pSrc[1] < *pOther) ? (byte)(*pOther - pSrc[1]) : (byte)(pSrc[1] - *pOther); //G
                                pOutput[0] = (*pSrc < *pOther) ? (byte)(*pOther - *pSrc) : (byte)(*pSrc - *pOther); //B
                                pSrc += 3;
                                pOutput += 3;
                                // The other image moves one byte per pixel, while the source and
                                // output move three.
                                pOther += 1;
                            }
                        pSrc += srcOffset;
                        pOutput += srcOffset;
                        pOther += otherOffset;
                        }
                    }                    
                }
            }

            // unlock destination images
            outputImage.UnlockBits(outputData);
            // unlock source image
            srcImg.UnlockBits(srcData);
            otherImage.UnlockBits(otherData);
            return outputImage;
        }
    }
}
