namespace ImageProcessing.Logical
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using Interfaces;



    /// <summary>
    /// Execute intersection of two images.
    /// </summary>
    /// 
    /// <remarks>The intersection filter takes the min value of each pixel
    /// of pivot image with specific offset.
    /// </remarks> 
    /// 
    /// <para><note>The filter accepts 8 bpp grayscale and 24 bpp color images for processing.</note></para>
    /// 
    /// <para>Sample usage:</para>
    /// <code>
    /// // create filter
    /// Intersect filter = new Intersect( );
    /// filter.OverlayImage = overlayImage;
    /// filter.OverlayPos = new Point( 20, 20 );
    /// // apply the filter
    /// Bitmap resultImage = filter.Apply( sourceImage );
    /// </code>
    /// 
    public sealed class Intersect : IFilter
    {
        // overlay image
        private Bitmap overlayImage = null;
        // overlay image position
        private Point overlayPos = new Point( 0, 0 );

        /// <summary>
        /// Overlay image to intersect.
        /// </summary>
        public Bitmap OverlayImage
        {
            get { return overlayImage; }
            set { overlayImage = value; }
        }

        /// <summary>
        /// Overlay image offset (position).
        /// </summary>
        public Point OverlayPos
        {
            // This is where the overlay's top-left corner lands in source coordinates. Negative
            // values place it partly above or to the left of the source.
            get { return overlayPos; }
            set { overlayPos = value; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="Intersect"/> class.
        /// </summary>
        public Intersect( )
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Intersect"/> class.
        /// </summary>
        public Intersect( Bitmap overlayImage )
        {
            // set overlay image
            this.overlayImage = overlayImage;
        }


        /// <summary>
        /// Process the filter on the specified source image.
        /// </summary>
        /// 
        /// <param name="srcImg">Source image to be processed.</param>
        /// 
        /// <returns>Result image.</returns>
        /// 
        /// <remarks>The method Applies the filter to the specified source image, which is passed as
        /// parameter (<paramref name="srcImg"/>), and return new image with the filter applied.
        /// </remarks>
        /// 
        /// <exception cref="ArgumentException">Pixel format of overlay image differs from
        /// the source image.</exception>
        /// 
        public unsafe Bitmap Apply( Bitmap srcImg )
        {
            // check pixel format of the two images
            if ( srcImg.PixelFormat != overlayImage.PixelFormat )
                throw new ArgumentException( );


            // source image width and height
            int srcWidth  = srcImg.Width;
            int srcHeight = srcImg.Height;
            // overlay image size
            int ovrWidth  = overlayImage.Width;
            int ovrHeight = overlayImage.Height;
            // overlay x and y coordinates
            int ovrX = this.overlayPos.X;
            int ovrY = this.overlayPos.Y;

            // Equal formats are enforced above, so both images can be locked with this one format.
            // Formats other than 8bpp are processed as 24bpp.
            PixelFormat fmt = ( srcImg.PixelFormat == PixelFormat.Format8bppIndexed ) ?
                PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;


            // lock source bitmap data
            BitmapData srcData = srcImg.LockBits(
                new Rectangle( 0, 0, srcWidth, srcHeight ),
                ImageLockMode.ReadOnly, fmt );

            // create destination image
            Bitmap dstImage = ( fmt == PixelFormat.Format8bppIndexed ) ?
                ImageHelper.CreateGrayscaleImage( srcWidth, srcHeight ) : new Bitmap( srcWidth, srcHeight, fmt );

            // lock destination bitmap data
            BitmapData dstData = dstImage.LockBits(
                new Rectangle( 0, 0, srcWidth, srcHeight ),
                ImageLockMode.ReadWrite, fmt );

            // lock overlay image
            BitmapData ovrData = overlayImage.LockBits(
                new Rectangle( 0, 0, ovrWidth, ovrHeight ),
                ImageLockMode.ReadOnly, fmt );


            // The destination has the same size and format as the source, so it shares this
            // padding value.
            int srcOffset = srcData.Stride - ( ( fmt == PixelFormat.Format8bppIndexed ) ? srcWidth : srcWidth * 3 );
            // This starts as a full overlay row. After the bytes consumed per row are subtracted,
            // it steps from the last overlay byte read to the first one on the next row.
            int ovrOffset = ovrData.Stride;


            unsafe
            {
                byte* src = (byte*)srcData.Scan0.ToPointer( );
                byte* dst = (byte*)dstData.Scan0.ToPointer( );
                byte* ovr = (byte*)ovrData.Scan0.ToPointer( );

                // After negation, source pixel (x,y) maps to overlay pixel (x+ovrX, y+ovrY). For
                // example, position (20,20) makes source column 20 read overlay column 0.
                ovrX = -ovrX;
                ovrY = -ovrY;

                // correct overlay offset from top
                if ( ovrY > 0 )
                {
                    // When the overlay starts above the source, its first ovrY rows are never
                    // visited, so they are skipped once here.
                    ovr += ovrData.Stride * ovrY;
                }

                // for each line
                if ( fmt == PixelFormat.Format8bppIndexed )
                {
                    // -------------------------- grayscale pixel format ------------------------
                    // check, if overlay has same size, so we may use faster processing    
                    if ( ( srcWidth == ovrWidth ) && ( srcHeight == ovrHeight ) && ( ovrX == 0 ) && ( ovrY == 0 ) )
                    {
                        // Fast path: the same size and no offset means the strides are equal,
                        // which is why ovr also advances by srcOffset.
                        for ( int y = 0; y < srcHeight; y++ )
                        {
                            for ( int x = 0; x < srcWidth; x++ )
                            {
                                *dst = ( ( *src > *ovr ) ? *ovr : *src );

                                ++src;
                                ++dst;
                                ++ovr;
                            }
                            src += srcOffset;
                            dst += srcOffset;
                            ovr += srcOffset;
                        }
                    }
                    else
                    {
                        // different size of overlay image

                        // correct overlay offset from left
                        if ( ovrX > 0 )
                        {
                            ovr += ovrX;
                        }
                        // calculate correct x ovorlay offset for new image
                        if ( ovrX >= 0 )
                        {
                            // Overlay pixels read per row: ovrWidth 100, ovrX 30 and srcWidth 50
                            // give min(70,50)=50.
                            ovrOffset -= Math.Min( ovrWidth - ovrX, srcWidth );
                        }
                        else
                        {
                            // When the overlay sits to the right, fewer columns overlap: ovrX -20,
                            // ovrWidth 100 and srcWidth 50 give min(100,30)=30.
                            ovrOffset -= Math.Min( ovrWidth, srcWidth + ovrX );
                        }

                        for ( int y = 0; y < srcHeight; y++ )
                        {
                            // Rows outside the overlay are copied whole. ovr does not move here,
                            // so it is still at overlay row 0 when the first overlapping row
                            // comes.
                            if ( ( y + ovrY < 0 ) || ( y + ovrY >= ovrHeight ) )
                            {
                                // no need to process this line
                                Win32.memcpy( dst, src, srcData.Stride );
                                // The copy and the step both use a full stride, which already
                                // includes padding, so srcOffset is not added.
                                dst += srcData.Stride;
                                src += srcData.Stride;
                                continue;
                            }

                            for ( int x = 0; x < srcWidth; x++ )
                            {
                                if ( ( x + ovrX < 0 ) || ( x + ovrX >= ovrWidth ) )
                                {
                                    // no need to process this pixel
                                    *dst = *src;
                                }
                                else
                                {
                                    // intersect the pixels
                                    *dst = ( ( *src > *ovr ) ? *ovr : *src );
                                    // ovr advances only on overlapping pixels, which matches the
                                    // count subtracted from ovrOffset.
                                    ++ovr;
                                }
                                ++src;
                                ++dst;
                            }
                            src += srcOffset;
                            dst += srcOffset;
                            ovr += ovrOffset;
                        }
                    }
                }
                else
                {
                    // -------------------------- RGB pixel format ------------------------
                    // check, if overlay has same size, so we may use faster processing    
                    if ( ( srcWidth == ovrWidth ) && ( srcHeight == ovrHeight ) && ( ovrX == 0 ) && ( ovrY == 0 ) )
                    {
                        for ( int y = 0; y < srcHeight; y++ )
                        {
                            for ( int x = 0; x < srcWidth; x++ )
                            {
                                *( dst + 2 ) = ( ( *( src + 2 ) > *( ovr + 2 ) ) ? *( ovr + 2 ) : *( src + 2 ) );
                                *( dst + 1 ) = ( ( *( src + 1 ) > *( ovr + 1 ) ) ? *( ovr + 1 ) : *( src + 1 ) );
                                *( dst ) = ( ( *( src ) > *( ovr ) ) ? *( ovr ) : *( src ) );

                                src += 3;
                                dst += 3;
                                ovr += 3;
                            }
                            src += srcOffset;
                            dst += srcOffset;
                            ovr += srcOffset;
                        }
                    }
                    else
                    {
                        // different size of overlay image

                        // correct overlay offset from left
                        if ( ovrX > 0 )
                        {
                            // Same column skip as for gray, with three bytes per pixel.
                            ovr += ( ovrX * 3 );
                        }
                        // calculate correct x ovorlay offset for new image
                        if ( ovrX >= 0 )
                        {
                            // Same count as for gray, times three bytes: 50 pixels consume 150
                            // bytes.
                            ovrOffset -= ( 3 * Math.Min( ovrWidth - ovrX, srcWidth ) );
                        }
                        else
                        {
                            ovrOffset -= ( 3 * Math.Min( ovrWidth, srcWidth + ovrX ) );
                        }

                        for ( int y = 0; y < srcHeight; y++ )
                        {
                            if ( ( y + ovrY < 0 ) || ( y + ovrY >= ovrHeight ) )
                            {
                                // no need to process this line
                                Win32.memcpy( dst, src, srcData.Stride );
                                dst += srcData.Stride;
                                src += srcData.Stride;
                                continue;
                            }

                            for ( int x = 0; x < srcWidth; x++ )
                            {
                                if ( ( x + ovrX < 0 ) || ( x + ovrX >= ovrWidth ) )
                                {
                                    // no need to process this pixel
                                    *( dst + 2 ) = *( src + 2 );
                                    *( dst + 1 ) = *( src + 1 );
                                    *( dst ) = *( src );
                                }
                                else
                                {
                                    // intersect this pixels
                                    *( dst + 2 ) = ( ( *( src + 2 ) > *( ovr + 2 ) ) ? *( ovr + 2 ) : *( src + 2 ) );
                                    *( dst + 1 ) = ( ( *( src + 1 ) > *( ovr + 1 ) ) ? *( ovr + 1 ) : *( src + 1 ) );
                                    *( dst ) = ( ( *( src ) > *( ovr ) ) ? *( ovr ) : *( src ) );
                                    // go to next pixel
                                    ovr += 3;
                                }
                                // go to next pixel
                                src += 3;
                                dst += 3;
                            }
                            src += srcOffset;
                            dst += srcOffset;
                            // ovr moves from the end of the overlap to the same column on the next
                            // overlay row.
                            ovr += ovrOffset;
                        }
                    }
                }
            }

            // unlock both images
            dstImage.UnlockBits( dstData );
            srcImg.UnlockBits( srcData );
            // The overlay lock must be released even though the overlay was only read.
            overlayImage.UnlockBits( ovrData );

            return dstImage;
        }
    }
}
