namespace ImageProcessing.Logical
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using Interfaces;



    /// <summary>
    /// Execute merging of two images.
    /// </summary>
    /// 
    /// <remarks>The merging filter takes the max value of each pixel
    /// of pivot image with specific offset.
    /// </remarks> 
    /// 
    /// <para><note>The filter accepts 8 bpp grayscale and 24 bpp color images for processing.</note></para>
    /// 
    /// <para>Sample usage:</para>
    /// <code>
    /// // create filter
    /// Merge filter = new Merge( );
    /// filter.OverlayImage = overlayImage;
    /// filter.OverlayPos = new Point( 20, 20 );
    /// // apply the filter
    /// Bitmap resultImage = filter.Apply( sourceImage );
    /// </code>
    /// 
    public sealed class Merge
    {
        // overlay image
        private Bitmap overlayImage = null;
        // overlay image position
        private Point overlayPos = new Point( 0, 0 );

        /// <summary>
        /// Overlay image to merge.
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
            // This is where the overlay's top-left corner sits in the source. Negative values push
            // it above or to the left, and only the overlapping area is merged.
            get { return overlayPos; }
            set { overlayPos = value; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="Merge"/> class.
        /// </summary>
        public Merge( )
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Merge"/> class.
        /// </summary>
        public Merge( Bitmap overlayImage )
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

            // Formats are already required to match, so one lock format serves both images.
            // Non-8bpp input is handled as 24bpp.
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


            // End-of-row padding for the source. The destination reuses it because it is created
            // with the source's size and format.
            int srcOffset = srcData.Stride - ( ( fmt == PixelFormat.Format8bppIndexed ) ? srcWidth : srcWidth * 3 );
            // This begins as a full overlay row. Subtracting the bytes read per row leaves the
            // jump to the next row's first overlapping byte.
            int ovrOffset = ovrData.Stride;


            unsafe
            {
                byte* src = (byte*)srcData.Scan0.ToPointer( );
                byte* dst = (byte*)dstData.Scan0.ToPointer( );
                byte* ovr = (byte*)ovrData.Scan0.ToPointer( );

                // The sign is flipped so that source (x,y) reads overlay (x+ovrX, y+ovrY). For
                // example, position (10,0) means source column 10 reads overlay column 0.
                ovrX = -ovrX;
                ovrY = -ovrY;

                // correct overlay offset from top
                if ( ovrY > 0 )
                {
                    // An overlay placed above the source starts ovrY rows into its own buffer.
                    ovr += ovrData.Stride * ovrY;
                }

                // for each line
                if ( fmt == PixelFormat.Format8bppIndexed )
                {
                    // -------------------------- grayscale pixel format ------------------------
                    // check, if overlay has same size, so we may use faster processing    
                    if ( ( srcWidth == ovrWidth ) && ( srcHeight == ovrHeight ) && ( ovrX == 0 ) && ( ovrY == 0 ) )
                    {
                        // No offset and equal sizes allow a straight walk. Equal strides let ovr
                        // reuse srcOffset.
                        for ( int y = 0; y < srcHeight; y++ )
                        {
                            for ( int x = 0; x < srcWidth; x++ )
                            {
                                *dst = ( ( *src < *ovr ) ? *ovr : *src );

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
                            // An overlay placed left of the source starts ovrX columns into its
                            // row.
                            ovr += ovrX;
                        }
                        // calculate correct x ovorlay offset for new image
                        if ( ovrX >= 0 )
                        {
                            // Bytes consumed per row when the overlay starts left: ovrWidth 80,
                            // ovrX 10 and srcWidth 60 give min(70,60)=60.
                            ovrOffset -= Math.Min( ovrWidth - ovrX, srcWidth );
                        }
                        else
                        {
                            // When the overlay starts right of column 0: ovrX -15, ovrWidth 80 and
                            // srcWidth 60 give min(80,45)=45.
                            ovrOffset -= Math.Min( ovrWidth, srcWidth + ovrX );
                        }

                        for ( int y = 0; y < srcHeight; y++ )
                        {
                            // Source rows with no overlay row are copied unchanged. ovr stays on
                            // overlay row 0 until the first overlapping row.
                            if ( ( y + ovrY < 0 ) || ( y + ovrY >= ovrHeight ) )
                            {
                                // no need to process this line
                                Win32.memcpy( dst, src, srcData.Stride );
                                // The full stride covers the padding, so the row step here needs
                                // no srcOffset.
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
                                    // merge the pixels
                                    *dst = ( ( *src < *ovr ) ? *ovr : *src );
                                    // ovr moves only across overlapping pixels, so each row
                                    // consumes exactly what was subtracted from ovrOffset.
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
                                *( dst + 2 ) = ( ( *( src + 2 ) < *( ovr + 2 ) ) ? *( ovr + 2 ) : *( src + 2 ) );
                                *( dst + 1 ) = ( ( *( src + 1 ) < *( ovr + 1 ) ) ? *( ovr + 1 ) : *( src + 1 ) );
                                *( dst ) = ( ( *( src ) < *( ovr ) ) ? *( ovr ) : *( src ) );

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
                            // Left column skip, three bytes per pixel.
                            ovr += ( ovrX * 3 );
                        }
                        // calculate correct x ovorlay offset for new image
                        if ( ovrX >= 0 )
                        {
                            // Same overlap count as gray, scaled to three bytes per pixel.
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
                                    // merge this pixels
                                    *( dst + 2 ) = ( ( *( src + 2 ) < *( ovr + 2 ) ) ? *( ovr + 2 ) : *( src + 2 ) );
                                    *( dst + 1 ) = ( ( *( src + 1 ) < *( ovr + 1 ) ) ? *( ovr + 1 ) : *( src + 1 ) );
                                    *( dst ) = ( ( *( src ) < *( ovr ) ) ? *( ovr ) : *( src ) );
                                    // go to next pixel
                                    ovr += 3;
                                }
                                // go to next pixel
                                src += 3;
                                dst += 3;
                            }
                            src += srcOffset;
                            dst += srcOffset;
                            // Jumps from the end of the overlap to the next overlay row's first
                            // overlapping byte.
                            ovr += ovrOffset;
                        }
                    }
                }
            }

            // unlock both images
            dstImage.UnlockBits( dstData );
            srcImg.UnlockBits( srcData );
            // The overlay lock must be released before the caller uses the overlay again.
            overlayImage.UnlockBits( ovrData );

            return dstImage;
        }
    }
}
