using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing.Logical {
    /// <summary>
    /// Defines an image mask that will be applied to a source image.
    /// </summary>
    public class Mask {
        /// <summary>
        /// Image that will act as a mask.
        /// </summary>
        private Bitmap maskImage;

        /// <summary>
        /// Value of the mask image in RGB.
        /// </summary>
        private int[] maskIndexRGB;

        /// <summary>
        /// Value of the mask image in using array for 2 dimension.
        /// </summary>
        private int[] maskIndex;

        /// <summary>
        /// Gets or sets the mask image.
        /// </summary>
        /// <value>The mask image.</value>
        public Bitmap MaskImage {
            get { return this.maskImage; }
            set { this.maskImage = value; }
        }

        /// <summary>
        /// Gets or sets the mask index in RGB.
        /// </summary>
        /// <value>The mask index RGB.</value>
        public int[] MaskIndexRGB {
            get { return this.maskIndexRGB; }
            set { this.maskIndexRGB = value; }
        }

        /// <summary>
        /// Gets or sets the index of the mask in using array for a 2 dimension.
        /// </summary>
        /// <value>The index of the mask.</value>
        public int[] MaskIndex {
            get { return this.maskIndex; }
            set { this.maskIndex = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mask"></see> class.
        /// </summary>
        public Mask() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mask"></see> class.
        /// </summary>
        /// <param name="anMaskImage">An mask image.</param>
        public Mask(Bitmap anMaskImage) {
            this.maskImage = anMaskImage;
        }

        /// <summary>
        /// Applies the mask to the specified source image.
        /// </summary>
        /// <param name="srcImg">The SRC img.</param>
        /// <returns>The image with the given mask applied to it.</returns>
        public Bitmap Apply(Bitmap srcImg) {
            int w = srcImg.Width;
            int h = srcImg.Height;
            // Any source format other than 8bpp indexed is read as 24bpp RGB, so only two source
            // layouts reach the pixel loops below.
            PixelFormat format = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb);
            PixelFormat outFormat = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb);
            // The mask gets the same rule, so it is read either as 8bpp indexed or as 24bpp RGB.
            PixelFormat maskFormat = (this.maskImage.PixelFormat == PixelFormat.Format8bppIndexed ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb);

            // The source, output and mask are all locked with the source size, so the mask must be
            // at least that large or LockBits fails.
            BitmapData srcBmp = srcImg.LockBits(new System.Drawing.Rectangle(0, 0, w, h), System.Drawing.Imaging.ImageLockMode.ReadOnly, format);

            // Creating the created image with the given pixel format and using an "empty" writeable block
            Bitmap outImg = (outFormat != PixelFormat.Format8bppIndexed ? new Bitmap(w, h, outFormat) : ImageHelper.CreateGrayscaleImage(w, h));
            
            BitmapData outBmp = outImg.LockBits(new System.Drawing.Rectangle(0, 0, w, h), System.Drawing.Imaging.ImageLockMode.ReadWrite, outFormat);
            // The mask stays locked until the end of Apply; another lock on the same mask before
            // then fails.
            BitmapData maskBmp = this.maskImage.LockBits(new System.Drawing.Rectangle(0, 0, w, h), System.Drawing.Imaging.ImageLockMode.ReadOnly, maskFormat);
            
            // Get the image and mask stride, to be used in accessing the image bit by bit
            int widthStridePadding = srcBmp.Stride;
            // nOffset is the row padding in bytes. Example: width 10 at 24bpp is 30 bytes, the
            // stride rounds up to 32, so 2 bytes are skipped per row.
            int nOffset = widthStridePadding - (format == PixelFormat.Format8bppIndexed ? w : w * 3);
            
            int widthStridePadding2 = maskBmp.Stride;
            int nOffset2 = widthStridePadding2 - (maskFormat == PixelFormat.Format8bppIndexed ? w : w * 3);

            unsafe {
                // Getting the pointers of both image, out and mask
                byte* pSrc = (byte*) srcBmp.Scan0.ToPointer();
                // The output buffer starts zeroed, so any pixel not copied below stays black.
                byte* pOut = (byte*) outBmp.Scan0.ToPointer();
                byte* pMask = (byte*) maskBmp.Scan0.ToPointer();

                // There are four cases based on the pixel format of the source and mask image: 
                // Case 1: Source = 8bpp, mask = 8bpp
                if (format == PixelFormat.Format8bppIndexed && maskFormat == PixelFormat.Format8bppIndexed) {
                    
                    // If the mask have a vector with the index of the pixels where the value is 
                    // higher than 0, them it will be used to check each pixel
                    if (this.maskIndexRGB != null) {
                        // Load the pointer of the mask image
                        fixed (int* pMaskIndZ = this.maskIndex) {
                            // The loop length is taken from maskIndexRGB while the entries come
                            // from maskIndex, so both arrays must hold the same number of
                            // positions.
                            int* pMaskInd = pMaskIndZ;
                            for (int i = 0; i < this.maskIndexRGB.Length; i++) {
                                // Each entry in maskIndex is a byte offset inside the padded 8bpp
                                // buffer. The source, output and mask are read with it, so all
                                // three need the same stride.
                                if (pMask[*pMaskInd] > 0) {
                                    // Only marked pixels are written; all others keep the zero of
                                    // the new image.
                                    pOut[*pMaskInd] = pSrc[*pMaskInd];
                                }

                                // Move to the next value in the pointer, with the given offset
                                pMaskInd += 1;
                            }
                        }
                    } else {
                        // Checks each pixel if the mask have a value higher tha 0, then the value
                        // in the output image will be the input image, if not will be black.
                        for (int y = 0; y < h; y++) {
                            for (int x = 0; x < w; x++) {
                                // Checking the image
                                if (*pMask > 0) {
                                    *pOut = *(pSrc);
                                }

                                // Moving the pointer to the next value
                                ++pSrc;
                                ++pOut;
                                ++pMask;
                            }

                            // When moving to the next row in the image, we must move the pointer to the correct value
                            pSrc += nOffset;
                            // The output uses the source padding, which holds because both images
                            // have the same width and format.
                            pOut += nOffset;
                            // The mask has its own stride, so it gets its own padding step.
                            pMask += nOffset2;
                        }
                    }
                    
                // Case 2: Source = 24bpp, mask = 8bpp
                } else if (format == PixelFormat.Format24bppRgb && maskFormat == PixelFormat.Format8bppIndexed) {
                    // If the mask have a vector with the index of the pixels where the value is 
                    // higher than 0, them it will be used to check each pixel
                    if (this.maskIndexRGB != null) {
                        // Load the pointer of the mask image
                        fixed (int* pMaskRGB = this.maskIndexRGB) 
                        fixed (int* pMaskIndZ = this.maskIndex) {
                            // maskIndexRGB holds offsets into the 24bpp buffers, and maskIndex
                            // holds the matching offsets into the 8bpp mask. Both lists must be
                            // built from the same mask so that entry i refers to the same pixel in
                            // each.
                            int* pMaskRGBV = pMaskRGB;
                            int* pMaskInd = pMaskIndZ;
                            for (int i = 0; i < this.maskIndexRGB.Length; i++) {
                                if (pMask[*pMaskInd] > 0) {
                                    // All three channel bytes are copied; pixel memory is ordered
                                    // blue, green, red, and the order of these writes does not
                                    // matter.
                                    pOut[(*pMaskRGBV) + 2] = pSrc[(*pMaskRGBV) + 2];
                                    pOut[(*pMaskRGBV) + 1] = pSrc[(*pMaskRGBV) + 1];
                                    pOut[(*pMaskRGBV)] = pSrc[(*pMaskRGBV)];
                                }

                                // Move to the next value in the pointer, with the given offset
                                pMaskRGBV += 1;
                                pMaskInd += 1;
                            }
                        }
                    } else {
                        // Checks each pixel if the mask have a value higher tha 0, then the value
                        // in the output image will be the input image, if not will be black.
                        for (int y = 0; y < h; y++) {
                            for (int x = 0; x < w; x++) {
                                // Checking the RGB image
                                if (*pMask > 0) {
                                    *(pOut + 2) = *(pSrc + 2);
                                    *(pOut + 1) = *(pSrc + 1);
                                    *(pOut) = *(pSrc);
                                }

                                // Moving the pointer to the next value
                                pSrc += 3;
                                // The output has the same 24bpp layout as the source, so both move
                                // 3 bytes per pixel while the mask moves 1.
                                pOut += 3;
                                ++pMask;
                            }
                            
                            // When moving to the next row in the image, we must move the pointer to the correct value
                            pSrc += nOffset;
                            pOut += nOffset;
                            pMask += nOffset2;
                        }
                    }
                // Case 3: Source = 8bpp, mask = 24bpp
                } else if (format == PixelFormat.Format8bppIndexed && maskFormat == PixelFormat.Format24bppRgb) {
                    for (int y = 0; y < h; y++) {
                        for (int x = 0; x < w; x++) {
                            if (pMask[0] > 0 || pMask[1] > 0 || pMask[2] > 0) {
                                *pOut = *(pSrc);
                            }

                            ++pSrc;
                            ++pOut;
                            pMask += 3;
                        }

                        pSrc += nOffset;
                        pOut += nOffset;
                        pMask += nOffset2;
                    }
                // Case 4: Source = 24bpp, mask = 24bpp
                } else {
                    for (int y = 0; y < h; y++) {
                        for (int x = 0; x < w; x++) {
                            if (pMask[0] > 0 || pMask[1] > 0 || pMask[2] > 0) {
                                *(pOut + 2) = *(pSrc + 2);
                                *(pOut + 1) = *(pSrc + 1);
                                *(pOut) = *(pSrc);
                            }

                            pSrc += 3;
                            pOut += 3;
                            pMask += 3;
                        }

                        pSrc += nOffset;
                        pOut += nOffset;
                        pMask += nOffset2;
                    }
                }
            }

            // Unlock the pointer for all the images used.
            outImg.UnlockBits(outBmp);
            srcImg.UnlockBits(srcBmp);
            // Every lock taken above must be released, or later LockBits calls on these bitmaps
            // fail.
            this.maskImage.UnlockBits(maskBmp);

            // Return the new images created
            return outImg;
        }
    }
}
