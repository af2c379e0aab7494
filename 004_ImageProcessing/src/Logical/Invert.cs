/*
 * Produces the negative of a bitmap by writing 255 minus each byte into a new bitmap of the same
 * size. 8-bit indexed images are inverted per index byte, and any other format is locked as 24-bit
 * RGB so that GDI+ converts it and the loops only ever see one or three bytes per pixel. An
 * optional array of byte offsets limits the work to the listed pixels: MaskIndex applies to 8-bit
 * images and MaskIndexRGB to 24-bit ones. When the relevant array is set, pixels that are not
 * listed are never written in the output. The source is locked read-only and the output
 * read-write, and both are unlocked before the result is returned.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing.Logical
{
    public class Invert
    {
        /// <summary>
        /// Each entry is a byte offset from the start of the locked 24-bit data and points at a
        /// pixel's blue byte, because red and green are read at +2 and +1. Offsets must already
        /// include row padding: pixel (x, y) is y*Stride + x*3.
        /// </summary>
        private int[] maskIndexRGB;
        /// <summary>
        /// Each entry is a byte offset into the locked 8-bit data, so pixel (x, y) is y*Stride + x.
        /// </summary>
        private int[] maskIndex;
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

        public Bitmap Apply(Bitmap srcImg)
        {            
            // get width and height
            int width = srcImg.Width;
            int height = srcImg.Height;

            PixelFormat pixelFormat = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
            PixelFormat outputPixelFormat = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
            // lock source bitmap data
            BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, width, height), 
                ImageLockMode.ReadOnly, pixelFormat);
            // create output bitmap
            
            Bitmap outputImage = (outputPixelFormat == PixelFormat.Format8bppIndexed) ? new Bitmap(width, height, PixelFormat.Format8bppIndexed) : new Bitmap(width, height, outputPixelFormat);
            // The indexed output reuses the source palette, so the inversion works on palette
            // indices rather than on colours. It gives a visual negative only when index i holds
            // gray level i.
            if (outputPixelFormat == PixelFormat.Format8bppIndexed)
                outputImage.Palette = srcImg.Palette;

            // lock destination bitmap data
            BitmapData outputData = outputImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, outputPixelFormat);

            int srcStride = srcData.Stride;            
            // The output has the same width and format as the locked source, so their strides
            // match. That lets this one offset advance both pointers, and lets the same mask
            // offsets address both buffers.
            int srcOffset = srcStride - ((pixelFormat == PixelFormat.Format8bppIndexed) ? width : width * 3);  //offset = aciches de mes résultant de l'arrondi

            unsafe
            {
                byte* pSrc = (byte*)srcData.Scan0.ToPointer();
                byte* pOutput = (byte*)outputData.Scan0.ToPointer();

                if (pixelFormat == PixelFormat.Format8bppIndexed)
                {
                    if (maskIndex != null)
                    {                        
                        // fixed pins the managed array so that it cannot move while pMask walks
                        // over its elements.
                        fixed (int* fpArray = maskIndex)
                        {                            
                            int* pMask = fpArray;
                            for (int i = 0; i < maskIndex.Length; i++)
                            {                                
                                // Every offset is taken from Scan0 of both buffers and must lie
                                // below Stride*height.
                                pOutput[*pMask] = (byte)(255 - pSrc[*pMask]);
                                pMask++;
                            }                          
                        }
                    }
                    else
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                pOutput[0] = (byte)(255 - pSrc[0]);
                                pSrc += 1;
                                pOutput += 1;
                            }
                            pSrc += srcOffset;
                            pOutput += srcOffset;
                        }
                    }
                }
                else if (pixelFormat == PixelFormat.Format24bppRgb)
                {
                    if (maskIndexRGB != null)
                    {
                        fixed (int* fpArray = maskIndexRGB)
                        {
                            int* pMask = fpArray;
                            for (int i = 0; i < maskIndexRGB.Length; i++)
                            {                                
                                // 24bppRgb pixels are stored in memory as B, G, R, so +2 is red
                                // and +0 is blue.
                                pOutput[(*pMask + 2)] = (byte)(255 - pSrc[(*pMask + 2)]); //R
                                pOutput[(*pMask + 1)] = (byte)(255 - pSrc[(*pMask + 1)]); //G
                                pOutput[(*pMask)] = (byte)(255 - pSrc[(*pMask)]); //B
                                pMask++;
                            }                            
                        }
                    }
                    else
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                pOutput[2] = (byte)(255 - pSrc[2]); //R
                                pOutput[1] = (byte)(255 - pSrc[1]); //G
                                pOutput[0] = (byte)(255 - pSrc[0]); //B
                                pSrc += 3;
                                pOutput += 3;
                            }
                            // This skips the row padding in both buffers, which works because
                            // their strides are equal.
                            pSrc += srcOffset;
                            pOutput += srcOffset;
                        }
                    }
                }
            }

            // unlock destination images
            outputImage.UnlockBits(outputData);
            // unlock source image
            srcImg.UnlockBits(srcData);

            return outputImage;
        }
    }
}
