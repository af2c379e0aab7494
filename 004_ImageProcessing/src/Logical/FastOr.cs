/*
 * Builds a new image whose pixels are the brighter of the source and an overlay, taking the
 * maximum byte by byte. Apply picks a path by the pair of formats: grayscale with grayscale, color
 * with color, or a color source with a grayscale overlay. Each path either walks every pixel row
 * by row or, when MaskIndexRGB is set, visits only the byte offsets listed in the index arrays.
 * The overlay must be assigned through the constructor or property before Apply, which reads its
 * pixel format and locks it over the source's width and height.
 */
namespace ImageProcessing.Logical
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using Interfaces;



    /// <summary>
    /// Pixel-wise maximum of a source image and an overlay image, optionally limited to indexed pixels.
    /// </summary>
    public class FastOr 
    {
        /// <summary>
        /// Overlay image, masked pixels has to reset to zero. 
        /// </summary>
        private Bitmap overlayImage;

        /// <summary>
        /// Mask index column, indicating which pixel would be added with overlay image. 
        /// </summary>
        private int[] maskIndexRGB;
        /// <summary>
        /// Byte offsets for 8 bpp data; in the mixed path entry i addresses the overlay pixel that
        /// belongs to entry i of maskIndexRGB, so it needs at least as many entries.
        /// </summary>
        private int[] maskIndex;


        public Bitmap OverlayImage
        {
            get { return overlayImage; }
            set { overlayImage = value; }

        }

        /// <summary>
        /// Byte offsets into the source buffer, row padding included; any non-null value switches
        /// every path to visiting only these offsets, and in 24 bpp data each entry points at the
        /// first byte of a pixel.
        /// </summary>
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
        public FastOr() { }
        public FastOr(Bitmap overlayImage)
        {
            this.overlayImage = overlayImage;
        }

        /// <summary>
        /// Process the filter on the specified source image.
        /// </summary>
        /// 
        /// <param name="srcImg">A source image to be processed.</param>
        /// 
        /// <returns> result image.</returns>
        /// 

        public unsafe Bitmap Apply(Bitmap srcImg)
        {
            // check source pixel format
            int width = srcImg.Width;
            int height = srcImg.Height;

            // Any format other than 8 bpp indexed is locked as 24 bpp, so LockBits converts such
            // input and the result comes out as 24 bpp.
            PixelFormat format =
            (srcImg.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;

            // Computed exactly like format, so the result always has the same format as the locked
            // source.
            PixelFormat tmpformat =
                (srcImg.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
            // Chosen independently of the source format, which is what allows the mixed
            // color-source, grayscale-overlay path.
            PixelFormat overlaytmpformat =
                (overlayImage.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
          
            // lock source bitmap data
            BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, format);

            Bitmap tmpImg = (tmpformat == PixelFormat.Format8bppIndexed) ?
                new Bitmap(width, height, PixelFormat.Format8bppIndexed) : new Bitmap(width, height, tmpformat);
            // A grayscale palette makes the 8 bpp result values display as gray levels.
            if (tmpformat == PixelFormat.Format8bppIndexed)
                ImageHelper.SetGrayscalePalette(tmpImg);
            
            // lock destination bitmap data
            BitmapData tmpData = tmpImg.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, tmpformat);

            //lock overlay image
            BitmapData overlayData = overlayImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, overlaytmpformat);
            
            // compute row padding
            int srcSkip = srcData.Stride - ((format == PixelFormat.Format8bppIndexed) ? width : width * 3);
            // Padding bytes at the end of each row: stride minus pixel bytes, e.g. width 10 at 24
            // bpp with stride 32 gives 2.
            int overlaySkip = overlayData.Stride - ((overlaytmpformat == PixelFormat.Format8bppIndexed) ? width : width * 3);

            byte* srcP = (byte*)srcData.Scan0.ToPointer();
            byte* tmpP = (byte*)tmpData.Scan0.ToPointer();
            byte* overlayP = (byte*)(overlayData.Scan0.ToPointer());

            // An 8 bpp source with a 24 bpp overlay matches none of the branches, so no pixel of
            // tmpImg is written.
            if ((format == PixelFormat.Format8bppIndexed) && (overlaytmpformat == PixelFormat.Format8bppIndexed))
            {
                // grayscale image

                if (maskIndexRGB != null)
                {
                    fixed (int* ptrMaskIndexRGB = maskIndex)
                    {
                        // A fixed pointer cannot be incremented, so a copy walks the array.
                        int* ptrMaskIndex = ptrMaskIndexRGB;

                        for (int i = 0; i < maskIndexRGB.Length; i++)
                        {                      
                            // Converts a source byte offset to the same pixel in the overlay,
                            // whose stride may differ: offset 27 with source stride 12 is row 2,
                            // column 3, so with overlay stride 16 o = 2*16+3 = 35.
                            int o = (*ptrMaskIndex / srcData.Stride) * overlayData.Stride + *ptrMaskIndex % srcData.Stride;
                            // The result is written at the source offset because result and source
                            // share width and format; offsets not listed are never written.
                            tmpP[*ptrMaskIndex] = (srcP[*ptrMaskIndex] > overlayP[o]) ? srcP[*ptrMaskIndex] : overlayP[o];
                            ptrMaskIndex++;
                        }
                  }

                }
                else
                {
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // Full pass takes the larger byte; tmpP steps with srcSkip because the
                            // result has the source's format and width.
                            tmpP[0] = (srcP[0] > overlayP[0]) ? srcP[0] : overlayP[0];
                            ++srcP;
                            ++tmpP;
                            ++overlayP;
                        }
                        srcP += srcSkip;
                        tmpP += srcSkip;
                        overlayP += overlaySkip;
                    }
                }

            }
            else if ((format == PixelFormat.Format24bppRgb) && (overlaytmpformat == PixelFormat.Format24bppRgb))
            {

                if (maskIndexRGB != null)
                {
                    fixed (int* ptrMaskIndexRGB = maskIndexRGB)
                    {
                        int* ptrMaskIndexRGB1 = ptrMaskIndexRGB;

                        for (int i = 0; i < maskIndexRGB.Length; i++)
                        {
                          // Same row and column conversion as the grayscale path, applied to the
                          // blue byte; +1 and +2 reach green and red of that pixel.
                          int o = (*ptrMaskIndexRGB1 / srcData.Stride) * overlayData.Stride + *ptrMaskIndexRGB1 % srcData.Stride;
                          tmpP[*ptrMaskIndexRGB1 + 2] = (srcP[*ptrMaskIndexRGB1 + 2] > overlayP[o + 2]) ? srcP[*ptrMaskIndexRGB1 + 2] : overlayP[o + 2];
                          tmpP[*ptrMaskIndexRGB1 + 1] = (srcP[*ptrMaskIndexRGB1 + 1] > overlayP[o + 1]) ? srcP[*ptrMaskIndexRGB1 + 1] : overlayP[o + 1];
                          tmpP[*ptrMaskIndexRGB1] = (srcP[*ptrMaskIndexRGB1] > overlayP[o]) ? srcP[*ptrMaskIndexRGB1] : overlayP[o];
                          ptrMaskIndexRGB1++;
                        }
                    }

                }
                else
                {
                    // RGB image
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            tmpP[2] = (srcP[2] > overlayP[2]) ? srcP[2] : overlayP[2];
                            tmpP[1] = (srcP[1] > overlayP[1]) ? srcP[1] : overlayP[1];
                            tmpP[0] = (srcP[0] > overlayP[0]) ? srcP[0] : overlayP[0];
                            srcP += 3;
                            tmpP += 3;
                            overlayP += 3;
                        }
                        srcP += srcSkip;
                        tmpP += srcSkip;
                        overlayP += overlaySkip;
                    }
                }
            }
            else if ((format == PixelFormat.Format24bppRgb) && (overlaytmpformat == PixelFormat.Format8bppIndexed))
            {

                if (maskIndexRGB != null)
                {
                    fixed (int* ptrMaskIndexRGB = maskIndexRGB)
                    {
                    fixed (int* ptrMaskIndex = maskIndex)
                    {
                        // Copies of the fixed pointers, which themselves cannot be advanced.
                        int* ptrMaskIndexRGB1 = ptrMaskIndexRGB;
                        int* ptrMaskIndex1 = ptrMaskIndex;

                        for (int i = 0; i < maskIndexRGB.Length; i++)
                        {
                            // The single gray overlay byte is compared with each of the three
                            // color bytes, so source (10,200,50) with overlay 100 gives
                            // (100,200,100).
                            tmpP[*ptrMaskIndexRGB1 + 2] = (srcP[*ptrMaskIndexRGB1 + 2] > overlayP[*ptrMaskIndex1]) ? srcP[*ptrMaskIndexRGB1 + 2] : overlayP[*ptrMaskIndex1];
                            tmpP[*ptrMaskIndexRGB1 + 1] = (srcP[*ptrMaskIndexRGB1 + 1] > overlayP[*ptrMaskIndex1]) ? srcP[*ptrMaskIndexRGB1 + 1] : overlayP[*ptrMaskIndex1];
                            tmpP[*ptrMaskIndexRGB1] = (srcP[*ptrMaskIndexRGB1] > overlayP[*ptrMaskIndex1]) ? srcP[*ptrMaskIndexRGB1] : overlayP[*ptrMaskIndex1];
                            ptrMaskIndexRGB1++;
                            ptrMaskIndex1++;
                        }
                    }
                    }

                }
                else
                {
                    // RGB image
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // Overlay advances one byte per pixel while source and result advance
                            // three, keeping all three on the same pixel.
                            tmpP[2] = (srcP[2] > overlayP[0]) ? srcP[2] : overlayP[0];
                            tmpP[1] = (srcP[1] > overlayP[0]) ? srcP[1] : overlayP[0];
                            tmpP[0] = (srcP[0] > overlayP[0]) ? srcP[0] : overlayP[0];
                            srcP += 3;
                            tmpP += 3;
                            overlayP += 1;
                        }
                        // Each pointer skips its own row padding; the overlay uses overlaySkip
                        // since its stride comes from 8 bpp data.
                        srcP += srcSkip;
                        tmpP += srcSkip;
                        overlayP += overlaySkip;
                    }
                }
            }

            // unlock both images    
          tmpImg.UnlockBits(tmpData);
          // All three locks must be released before returning, or a later LockBits on the same
          // bitmap fails.
          srcImg.UnlockBits(srcData);
          overlayImage.UnlockBits(overlayData);
              
            return tmpImg;
        }
    }  
}
