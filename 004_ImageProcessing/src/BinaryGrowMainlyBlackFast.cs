using System;
using System.Drawing;
using System.Drawing.Imaging;
using ImageProcessing.Logical;

namespace ImageProcessing
{
    /// <summary>
    /// Grows set pixels of an 8bpp binary image by the structuring element. Any nonzero source byte
    /// counts as set, and grown pixels are written as 255.
    /// </summary>
    public class BinaryGrowMainlyBlackFast
    {
        #region Class Members

        /// <summary>
        /// Mask.
        /// </summary>
        /// 
        /// <remarks>Mask to consider for growth.
        /// 
        /// </remarks>
        private Bitmap mask;

        /// <summary>
        /// Structural element.
        /// </summary>
        /// 
        /// <remarks>Structuring element used for growth. All the pixels in the structuring element are
        /// considered as ones, so it should contain 1 values only.</remarks>
        /// 
        private short[,] kernel = new short[, ] { {1, 1, 1}, {1, 1, 1}, {1, 1, 1}};
        /// <summary>
        /// Kernel size (rows).
        /// </summary>
        /// 
        /// <remarks>Number of rows of the structuring element, which is used in growth.</remarks>
        /// 
        private int sizeKernelRow = 3;

        /// <summary>
        /// Kernel size (columns).
        /// </summary>
        /// 
        /// <remarks>Number of columns of the structuring element, which is used in growth.</remarks>
        /// 
        private int sizeKernelCol = 3;
        #endregion
        #region Properties

        public BinaryGrowMainlyBlackFast()
        { }

        /// <summary>
        /// Get or set mask for binary growth. 
        /// </summary>
        /// 
        /// <remarks>Mask used to cotain calculated growth. 
        /// 
        /// </remarks> 
        /// 
        public Bitmap Mask
        {
            get
            {
        
                return this.mask;
            }
            set
            {

                this.mask = value;
            }
        }
        #endregion



        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryGrowMainlyBlackFast"/> class.
        /// </summary>
        /// 
        /// <param name="se">Structuring element used for growth.</param>
        /// 
        /// <exception cref="ArgumentException">Each dimension of the structuring element must be
        /// odd and between 3 and 25.</exception>
        /// 
        public BinaryGrowMainlyBlackFast(short[,] se)
        {
            // size of SE
            sizeKernelRow = se.GetLength(0);
            // Rows come from the first dimension and columns from the second. Both must be odd and
            // 3..25 so that a centre anchor exists. The default is a 3x3 block of ones.
            sizeKernelCol = se.GetLength(1);

            // check structuring element size
            if ((sizeKernelRow < 3) || (sizeKernelRow > 25) || (sizeKernelRow % 2 == 0) ||
                (sizeKernelCol < 3) || (sizeKernelCol > 25) || (sizeKernelCol % 2 == 0))
                throw new ArgumentException();
            else
            {
                // SE can be used
                this.kernel = se;
            }
        }

        /// <summary>
        /// Process the filter on the specified source image.
        /// </summary>
        /// 
        /// <param name="srcImg">Source image to be processed.</param>
        /// 
        /// <returns>Result image.</returns>

        public unsafe Bitmap Apply(Bitmap srcImg)
        { 
            // get source image size
            int width = srcImg.Width;
            int height = srcImg.Height;

            // lock source bitmap data    

            BitmapData srcData = srcImg.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format8bppIndexed);

            // create destination image
            Bitmap dstImage = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);

            // lock destination bitmap data

            BitmapData dstData = dstImage.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.ReadWrite,
                System.Drawing.Imaging.PixelFormat.Format8bppIndexed);

            // This stride is used for source, destination and mask alike, because all three are
            // locked at the same width and 8bpp format.
            int dstStride = dstData.Stride;
            int dstOffset = dstStride - width;


            // the anchor point (position of SE's center)
            int anchorX = this.sizeKernelCol >> 1;
            // Anchor at the centre: 5 columns give anchorX 2, so kernel offsets run from -2 to 2.
            int anchorY = this.sizeKernelRow >> 1;

            int offsetX = 0;
            int offsetY = 0;

            // With a mask, each seed pixel writes its neighbourhood (scatter). Without one, each
            // output pixel searches its neighbourhood (gather).
            if (mask != null)
            {
            
                // The mask must match the image exactly, because it is walked with the same
                // pointer steps.
                if (width != this.mask.Width || height != this.mask.Height)
                   {
                    
                    throw new ArgumentException("Mask and image have different sizes.");
                   }
                BitmapData maskData = mask.LockBits(
                  new Rectangle(0, 0, width, height),
                  ImageLockMode.ReadWrite,
                   System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                
                // 2. process the image
                unsafe
                {
                    byte* src = (byte*)srcData.Scan0.ToPointer();
                    byte* dst = (byte*)dstData.Scan0.ToPointer();
                    byte* msk = (byte*)maskData.Scan0.ToPointer();
                    
                    // do the processing job
                    // for each pixel
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++, src++, dst++, msk++)
                        {
                            // check mask roi
                            if ((*msk != 0)&&(*src != 0))
                            {
                                // for each kernel's row
                                for (int i = 0; i < this.sizeKernelRow; i++)
                                {
                                    // Kernel rows above the image are skipped. Once a row falls
                                    // below the image, every later row does too, so the loop
                                    // stops.
                                    offsetY = i - anchorY;
                                    int offset = y + offsetY;

                                    // skip row
                                    if (offset < 0)
                                        continue;
                           
                                    // break
                                    if (offset >= height)
                                        break;

                                    // for each kernel's pixel
                                    for (int j = 0; j < this.sizeKernelCol; j++)
                                    {
                                        offsetX = j - anchorX;
                                       
                                        // skip pixel
                                        offset = x + offsetX;
                                        if ((offset < 0) || (offset >= width))
                                            continue;

                                        // check for SE mask
                                        if (this.kernel[i, j] == 1)
                                        {              
                                            // This writes relative to the current pixel:
                                            // offsetY*stride + offsetX. Only the seed is tested
                                            // against the mask, so neighbours it sets may lie
                                            // outside the mask.
                                            dst[offsetY * dstStride + offsetX] = 255;
                                        }
                                    }
                                }
                            }
                        }
                        // One padding value serves all three buffers, because their strides are
                        // equal.
                        src += dstOffset;
                        dst += dstOffset;
                        msk += dstOffset;
                    }
                }
                // unlock both images
                dstImage.UnlockBits(dstData);
                srcImg.UnlockBits(srcData);
                mask.UnlockBits(maskData);
            } // apply mask

            else
            {
                unsafe
                {
                    byte*  src = (byte*)srcData.Scan0.ToPointer( );
                    byte*  dst = (byte*)dstData.Scan0.ToPointer( );

                    // do the processing job
                    // for each pixel
                    for ( int y = 0; y < height; y++ )
                    {
                        for ( int x = 0; x < width; x++, src++, dst++ )
                        {
                            // An output pixel becomes 255 if any kernel entry equal to 1 covers a
                            // nonzero source pixel. Only entries exactly equal to 1 count.
                            bool found = false;

                            // for each kernel's row
                            for ( int i = 0; ( i < this.sizeKernelRow ) && !found; i++ )
                            {
                                offsetY = i - anchorY;
                                int offset = y + offsetY;

                                // skip row
                                if ( offset < 0 )
                                    continue;

                                // break
                                if ( offset >= height )
                                    break;

                                // for each kernel's pixel
                                for ( int j = 0; j < this.sizeKernelCol; j++ )
                                {
                                    offsetX = j - anchorX;

                                    // skip pixel
                                    offset = x + offsetX;
                                    if ( ( offset < 0 ) || ( offset >= width ) )
                                        continue;

                                    // check for SE mask
                                    if (( this.kernel[i, j] == 1 ) && ( src[offsetY * dstStride + offsetX] > 0 ) )
                                    {
                                        *dst = 255;
                                        found = true;
                                        // Leaves the column loop. The row loop then stops through
                                        // its !found test.
                                        break;
                                    }
                               }
                           }
                        }

                       src += dstOffset;
                       dst += dstOffset;
                    }
                }
                // unlock both images
                dstImage.UnlockBits(dstData);
                srcImg.UnlockBits(srcData);
            } // no mask


            // The destination is returned. The source and mask stay with the caller.
            return dstImage;
        }
    }
}
