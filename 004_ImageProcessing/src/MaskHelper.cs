using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing {
    /// <summary>
    /// Helper to manage mask.
    /// </summary>
    public static class MaskHelper {
        /// <summary>
        /// Gets the index of the mask.
        /// </summary>
        /// <param name="mask">The mask.</param>
        /// <param name="aPixelFormat">The PixelFormat we want to check</param>
        /// <returns>An array with all the indexes in the mask where the value is higher than 0.</returns>
        public static unsafe int[] GetMaskIndex(Bitmap mask, PixelFormat aPixelFormat) {
            System.Collections.ArrayList resultList = new System.Collections.ArrayList();
            // Only 8bpp indexed masks are accepted, because the scan below reads one byte per
            // pixel.
            if (mask.PixelFormat != PixelFormat.Format8bppIndexed) {
                throw new System.ArgumentException();
            }

            // Get the image's width and height
            int w = mask.Width;
            int h = mask.Height;
            int index = 0;

            // Creating an image with the right w, h and pixel format
            Bitmap gImage = new Bitmap(w, h, aPixelFormat);
            BitmapData gBmp = gImage.LockBits(new System.Drawing.Rectangle(0, 0, w, h), System.Drawing.Imaging.ImageLockMode.ReadOnly, aPixelFormat);

            // Get the image and mask stride, to be used in accessing the image bit by bit
            int widthStridePadding = gBmp.Stride;
            // With a 24bpp format the offsets step 3 per pixel plus this row padding. Example: w =
            // 10 gives offsets 0, 3, ..., 27, and the next row starts at 32.
            int nOffset = widthStridePadding - (aPixelFormat == PixelFormat.Format8bppIndexed ? w : w * 3);
            gImage.UnlockBits(gBmp);

            // Copy the mask to check the values
            BitmapData maskBmp = mask.LockBits(new System.Drawing.Rectangle(0, 0, w, h), System.Drawing.Imaging.ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            int widthStridePadding2 = maskBmp.Stride;
            // The mask keeps its own padding, which is separate from the padding used for the
            // offsets.
            int nOffset2 = widthStridePadding2 - w;

            // Gets the pointer for mask image
            byte* pMask = (byte*) maskBmp.Scan0.ToPointer();

            // loads the array with the value of each position of the mask higher than 0
            // two cases are checked, if the pixel format of the input image is indexed=8bpp, or if it is a RGB image
            if (aPixelFormat == PixelFormat.Format24bppRgb) {
                for (int y = 0; y < h; y++) {
                    for (int x = 0; x < w; x++) {
                        if (*pMask > 0) {
                            resultList.Add(index);
                        }

                        ++pMask;
                        index += 3;
                    }

                    pMask += nOffset2;
                    index += nOffset;
                }
            } else {
                for (int y = 0; y < h; y++) {
                    for (int x = 0; x < w; x++) {
                        if (*pMask > 0) {
                            resultList.Add(index);
                        }

                        ++pMask;
                        ++index;
                    }

                    pMask += nOffset2;
                    index += nOffset;
                }
            }

            // Unlock the proiner for the input mask and return the elements in the array
            mask.UnlockBits(maskBmp);
            // The result lists offsets in row-major order. An empty mask gives an empty array, not
            // null.
            return (int[]) resultList.ToArray(typeof(int));
        }

        /// <summary>
        /// Gets the minimun support of the image mask, where is marked the 
        /// greater rectangular image that includes all the pixels, different 0.
        /// </summary>
        /// <param name="mask">An mask.</param>
        /// <returns>A rectangle with the mask support.</returns>
        /// <exception cref="System.ArgumentException">Thrown when the mask is not 8 bpp.</exception>
        public static unsafe Rectangle GetMinsupport(Bitmap mask) {
            if (mask.PixelFormat != PixelFormat.Format8bppIndexed) {
                throw new System.ArgumentException();
            }

            Rectangle result;

            // Load the mask image for working
            int w = mask.Width;
            int h = mask.Height;

            // Clear all the values so they can be checked during the checking of the mask pixels
            int minx = w - 1;
            int maxx = -1;
            int miny = h - 1;
            int maxy = -1;

            // Copy the mask to check the values
            BitmapData maskBmp = mask.LockBits(new System.Drawing.Rectangle(0, 0, w, h), System.Drawing.Imaging.ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            int widthStridePadding2 = maskBmp.Stride;
            int nOffset2 = widthStridePadding2 - w;

            // Gets the pointer for mask image
            byte* pMask = (byte*) maskBmp.Scan0.ToPointer();
            for (int y = 0; y < h; y++) {
                for (int x = 0; x < w; x++) {
                    if (*pMask > 0) {
                        if (x > maxx) {
                            maxx = x;
                        }

                        if (x < minx) {
                            minx = x;
                        }

                        if (y > maxy) {
                            maxy = y;
                        }

                        if (y < miny) {
                            miny = y;
                        }
                    }

                    ++pMask;
                }

                pMask += nOffset2;
            }

            // Unlock the mask data buffer
            mask.UnlockBits(maskBmp);

            // Return the rectangle created with all this values
            result = maxx < minx ? Rectangle.Empty : new Rectangle(minx, miny, maxx - minx + 1, maxy - miny + 1);
            return result;
        }
    }
}
