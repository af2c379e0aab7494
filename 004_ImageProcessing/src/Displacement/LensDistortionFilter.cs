/*
 * Remaps a 24-bit bitmap through a radial lens model, filling each output pixel from a computed
 * position in the source image. Apply calls LensFast, which pushes this filter's output size into
 * the model and asks the model for a source coordinate for every output pixel in row-major order.
 * Those coordinates are stored in flat tables held in fields. The matching Fast filter then walks
 * the tables in the same order, copying either the nearest pixel or a bilinear blend of four.
 * TheLensModel, DestWidth and DestHeight must all be set before Apply, because the tables, the
 * bounds checks and the output size come from them. The older methods do the same work with
 * two-dimensional arrays sized to the input bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Interfaces;
using System.Threading;
using ImageProcessing;

namespace ImageProcessing.Displacement
{
    public class LensDistortionFilter : IFilter
    {
        /// <summary>
        /// Set only through TheLensModel, which also captures the crop-area size used by
        /// liesInImage and the Fast filters' bounds checks.
        /// </summary>
        LensModel theLensModel;
        /// <summary>
        /// Source x and y coordinates, one per output pixel at index y * destWidth + x, written by
        /// LensFast's smoothing branch and read in the same order by OffsetFilterAntiAliasFast;
        /// reallocated on each call.
        /// </summary>
        double[] fpX;
        double[] fpY;
        /// <summary>
        /// Integer counterparts of fpX and fpY for the nearest-pixel path; each value is the source
        /// coordinate truncated toward zero, which equals its floor because liesInImage only
        /// accepts positive values.
        /// </summary>
        int[] ptX;
        int[] ptY;

        /// <summary>
        /// Copied from the model's ImageCropArea when TheLensModel is assigned; a later change to
        /// the model's crop area does not reach these fields until the property is set again.
        /// </summary>
        double sourceImageWidth;
        double sourceImageHeight;
        /// <summary>
        /// Both stay 0 until set, and new Bitmap(0, 0) throws ArgumentException, so Apply fails
        /// unless they are set first.
        /// </summary>
        int destWidth = 0;
        int destHeight = 0;


        #region Public Properties

        /// <summary>
        /// The lens model
        /// </summary>
        public LensModel TheLensModel
        {
            get { return theLensModel; }
            set 
            {
                theLensModel = value;
                // If the model's crop area is still its default empty rectangle, width and height
                // are 0 here and every mapped point is later rejected; a null value throws
                // NullReferenceException on this line.
                sourceImageWidth  = theLensModel.ImageCropArea.Width;
                sourceImageHeight = theLensModel.ImageCropArea.Height;

            }
        }

	    public int DestWidth
	    {
            get {return destWidth; }
            set {destWidth = value; }
	    }
    
	    public int DestHeight
	    {
            get {return destHeight; }
            set {destHeight = value; }
	    }

        #endregion


        #region Old per pixel lens correction

        /// <summary>
        /// Per-pixel path without tables: iterates over the input bitmap's own size, not destWidth
        /// and destHeight, and keeps each mapped position in a 2D array indexed [x, y].
        /// </summary>
        private Bitmap Lens(Bitmap b, bool bSmoothing)
        {
            int width = b.Width;
            int height = b.Height;
            PointF[,] fp = new PointF[width, height];
            Point[,] pnt = new Point[width, height];
        
            PointF tpf;
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                {
                    // The PointF overload of Radial shifts the point by the model's destination
                    // offset, centres it on the lens midpoint, scales it by the radial polynomial
                    // and shifts it back, giving where in the source this pixel reads from.
                    tpf = theLensModel.Radial(new PointF(x, y));
                    if (liesInImage(tpf))
                    {
                        fp[x, y] = tpf;
                        pnt[x, y] = new Point((int)tpf.X, (int)tpf.Y);
                    }
                    else
                    {
                        // Both offset filters accept (0,0) as an in-range sample, so rejected
                        // pixels take the colour of the source's top-left pixel.
                        fp[x, y] = new PointF(0, 0);
                        pnt[x, y] = new Point(0, 0); // it is on the edges where it stretches
                    }
                }

            // OffsetFilterAntiAlias walks a clone of b, but OffsetFilterAbs walks a destWidth x
            // destHeight bitmap, so for the nearest path that size must not exceed b's.
            if (bSmoothing) return OffsetFilterAntiAlias(b, fp);
            return OffsetFilterAbs(b, pnt);

        }


	    /// <summary>
	    /// Table-driven version used by Apply: the output grid is destWidth x destHeight, whatever
	    /// the input bitmap's size.
	    /// </summary>
	    private Bitmap LensFast(Bitmap b, bool bSmoothing)
        {
            double srcX = 0;
            double srcY = 0;

            int width = destWidth;
            int height = destHeight;

            double srcMidPointCropX = destWidth / 2;
            double srcMidPointCropY = destHeight / 2;
            double destMidPointOffsetX = theLensModel.LensMidPointCrop.X - destWidth / 2;
            double destMidPointOffsetY = theLensModel.LensMidPointCrop.Y - destHeight / 2;

            // Writing the sizes into the model makes it recompute its destination offset
            // (destWidth / 2 minus the lens midpoint, using integer division), so Radial centres
            // this output on the lens midpoint; otherwise the model keeps the size from its
            // ImageSize setter and the result shifts whenever the two differ.
            theLensModel.DestHeight = destHeight;     // ensure these are consistent
            theLensModel.DestWidth = destWidth;      // ensure these are consistent



            if (bSmoothing)
            {
                fpX = new double[width * height];
                fpY = new double[width * height];
                unsafe
                {
                    // Pinning both arrays keeps their addresses fixed while the pointers walk
                    // them, so a garbage collection cannot move them mid-loop.
                    fixed (double* pfpX = fpX)
                    fixed (double* pfpY = fpY) 
                    {
                        double* fx = pfpX;
                        double* fy = pfpY;

                        // y outer, x inner: the Fast filters rely on this row-major order when
                        // they read the tables with a single running index.
                        for (int y = 0; y < height; y++)
                            for (int x = 0; x < width; x++)
                            {
                                // Example with a 640x480 ImageSize, lens midpoint (320, 240), no
                                // crop offset and a matching dest size: radius is divided by 240,
                                // half the smaller side, so pixel (440, 240) is 120 from centre, r
                                // = 0.5. With a = b = 0 and c = 0.1, the model's setters make d =
                                // 0.9, giving scale = 0.95 and srcX = 120 * 0.95 + 320 = 434.
                                theLensModel.Radial(x, y, ref srcX, ref srcY);
                                // Limits are strict at both ends, so a coordinate of exactly 0, or
                                // equal to the crop width or height, is replaced by (0,0) and that
                                // output pixel receives the source's top-left colour.
                                if (liesInImage(srcX, srcY))
                                {
                                    *fx = srcX;
                                    *fy = srcY;
                                }
                                else
                                {
                                    *fx = 0;
                                    *fy = 0;
                                }
                                // Both pointers advance after every pixel, accepted or not, so
                                // entry k always belongs to pixel (k % width, k / width).
                                fx++;
                                fy++;
                            }
                    }
                }

                return OffsetFilterAntiAliasFast(b);


            }
            else
            {

                ptX = new int[width * height];
                ptY = new int[width * height];
                unsafe
                {
                    fixed (int* pptX = ptX)
                    fixed (int* pptY = ptY)
                    {
                        int* fx = pptX;
                        int* fy = pptY;

                        for (int y = 0; y < height; y++)
                            for (int x = 0; x < width; x++)
                            {
                                theLensModel.Radial(x, y, ref srcX, ref srcY);
                                // The cast truncates; accepted values are positive, so it acts as
                                // a floor, e.g. 12.7 reads source column 12.
                                if (liesInImage(srcX, srcY))
                                {
                                    *fx = (int)srcX;
                                    *fy = (int)srcY;
                                }
                                else
                                {
                                    *fx = 0;
                                    *fy = 0;
                                }
                                fx++;
                                fy++;
                            }
                    }
                }
                
                return OffsetFilterAbsFast(b);

            }
        }

	    #endregion

        #region ImageCropArea Methods

        /// <summary>
        /// Tests against the crop-area size captured from TheLensModel, not against the bitmap's
        /// size; both overloads apply the same strict limits.
        /// </summary>
        private bool liesInImage(PointF aPoint)
        {
            if (aPoint.X <= 0 || aPoint.X >= this.sourceImageWidth) return false;
            if (aPoint.Y <= 0 || aPoint.Y >= this.sourceImageHeight) return false;
            return true;
        }

        private bool liesInImage(double x, double y)
        {
            if (x <= 0 || x >= this.sourceImageWidth) return false;
            if (y <= 0 || y >= this.sourceImageHeight) return false;
            return true;
        }

        #endregion

        #region Old Non-Pointer implementations
        /// <summary>
        /// Nearest-pixel copy from absolute positions: output pixel (x, y) takes source pixel
        /// offset[x, y]. The output is destWidth x destHeight, so offset needs at least that many
        /// columns and rows.
        /// </summary>
        public Bitmap OffsetFilterAbs(Bitmap bSrc, Point[,] offset)
        {
            Bitmap bDest = new Bitmap(destWidth, destHeight, PixelFormat.Format24bppRgb);

            // Lock images
            BitmapData bmDataDest = bDest.LockBits(new Rectangle(0, 0, bDest.Width, bDest.Height), 
																					 ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            // Both bitmaps are locked as 24bpp to match the 3-bytes-per-pixel arithmetic, and each
            // is unlocked before returning.
            BitmapData bmDataSrc = bSrc.LockBits(new Rectangle(0, 0, bSrc.Width, bSrc.Height), 
																					 ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            // Scan lines
            int srcScanLine = bmDataSrc.Stride;
            // Despite the names, sourceImagePtr walks the output bitmap and filterImagePtr reads
            // the input.
            IntPtr sourceImagePtr = bmDataDest.Scan0;
            IntPtr filterImagePtr = bmDataSrc.Scan0;

            unsafe
            {
                // Pointer to sourceimage pixel
                byte* pSourceImageBitmap = (byte*)(void*)sourceImagePtr;
                // Pointer to filterimage pixel
                byte* pFilterBitmap = (byte*)(void*)filterImagePtr;

                // Offset
                int scanLineOffset = bmDataDest.Stride - bDest.Width * 3;

                int width = bDest.Width;
                {
                    int height = bDest.Height;

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // Where to sample from
                            int dx = offset[x, y].X;
                            // The check below uses the input bitmap's real size, unlike the Fast
                            // version, which uses the crop size.
                            int dy = offset[x, y].Y;

                            // ensure we are not sampling from outside the image
							if ((dy >= 0) && (dy < bSrc.Height) && (dx >= 0) && (dx < bSrc.Width))
                            {
								// Rows start at dy * stride because rows can be padded; a 5-pixel
								// row holds 15 bytes but has a stride of 16.
								pSourceImageBitmap[0] = pFilterBitmap[dy * srcScanLine + dx * 3];
								pSourceImageBitmap[1] = pFilterBitmap[dy * srcScanLine + dx * 3 + 1];
								pSourceImageBitmap[2] = pFilterBitmap[dy * srcScanLine + dx * 3 + 2];
                            }

                            // Next pixel
                            pSourceImageBitmap += 3;
                        }

                        // Next line
                        pSourceImageBitmap += scanLineOffset;
                    }
                }
            }

            // Unlock images
            bDest.UnlockBits(bmDataDest);
            bSrc.UnlockBits(bmDataSrc);

            return bDest;
        }
		#endregion

        #region Fast OffsetFilterAbs
        /// <summary>
        /// This method does a fixed table de-lensing transform
        /// optimised for speed of execution with an unsafe pointer implementation.
        /// It uses x and y tables to do the transform
        /// so only filter sizes of that used in the tables are permissible
        /// </summary>
        /// <param name="sourceBitmap"></param>
        /// <returns></returns>
        public Bitmap OffsetFilterAbsFast(Bitmap sourceBitmap)
        {

            // ptX and ptY must already have been filled by LensFast for this same destWidth and
            // destHeight; otherwise they are null or sized for a different grid.
            Bitmap bDest = new Bitmap(destWidth, destHeight, PixelFormat.Format24bppRgb);

            // Lock images
            BitmapData bmDataDest = bDest.LockBits(new Rectangle(0, 0, bDest.Width, bDest.Height),
                ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            BitmapData bmDataSrc = sourceBitmap.LockBits(new Rectangle(0, 0, sourceBitmap.Width, sourceBitmap.Height),
             ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            // image Pointers
            IntPtr destImagePtr = bmDataDest.Scan0;
            IntPtr srcImagePtr = bmDataSrc.Scan0;

            unsafe
            {
                // Pointer to sourceimage pixel
                byte* pDestBitmap = (byte*)(void*)destImagePtr;
                // Pointer to filterimage pixel
                byte* pSourceBitmap = (byte*)(void*)srcImagePtr;

                // This is the source row stride in bytes, so source row y starts at y * stride.
                int srcBitDepthX3 = bmDataSrc.Stride;   // 24 bits per pixel times the width of the image InputImagewidth

                // Padding bytes at the end of each output row; adding them after a row moves the
                // write pointer to the next row's start, e.g. width 5 gives 16 - 15 = 1.
                int destOffset = bmDataDest.Stride - bDest.Width * 3;
                int srcOffset = bmDataSrc.Stride;        // for 32 bit images only

                int fromScanLine = sourceBitmap.Width;
                int srcX, srcY;

                // t runs from 0 to destWidth * destHeight - 1, in the order LensFast used to fill
                // the tables.
                int t = 0;  // index to tables of x and y coords

                for (int yy = 0; yy < destHeight; yy++)
                {
                    for (int xx = 0; xx < destWidth; xx++)
                    {

                        srcX = ptX[t];
                        // The check below uses the model's crop size, not sourceBitmap's size, so
                        // the bitmap must be at least that large for the reads to stay in range.
                        srcY = ptY[t];

                        // ensure we are not sampling from outside the image
                        if (srcY >= 0 && srcY < sourceImageHeight && srcX >= 0 && srcX < sourceImageWidth)
                        {
                            pDestBitmap[0] = pSourceBitmap[srcY * srcBitDepthX3 + srcX * 3];
                            pDestBitmap[1] = pSourceBitmap[srcY * srcBitDepthX3 + srcX * 3 + 1];
                            pDestBitmap[2] = pSourceBitmap[srcY * srcBitDepthX3 + srcX * 3 + 2];
                        }

                        // Next pixel
                        pDestBitmap += 3;
                        // t advances for every pixel, including ones that fail the check, keeping
                        // it in step with the table layout.
                        t++;
                    }

                    // Next line
                    pDestBitmap += destOffset;
                }
            }

            // Unlock images
            bDest.UnlockBits(bmDataDest);
            sourceBitmap.UnlockBits(bmDataSrc);

            return bDest;

        }

		#endregion

        #region Old OffsetFilter
        /// <summary>
        /// Offsets here are relative: output pixel (x, y) reads input pixel (x + dx, y + dy), so
        /// offset (2, -1) at (5, 5) reads (7, 4). The output has the input's size.
        /// </summary>
        public static Bitmap OffsetFilter(Bitmap b, Point[,] offset)
        {
            // The clone is the output, so pixels whose shifted position falls outside the image
            // keep their original colour.
            Bitmap destTemp = (Bitmap)b.Clone();

			// Lock images
            BitmapData bmData = b.LockBits(new Rectangle(0, 0, b.Width, b.Height),
            ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            BitmapData tempData = destTemp.LockBits(new Rectangle(0, 0,
            destTemp.Width, destTemp.Height),ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            // Scan lines
            int srcScanLine = bmData.Stride;
            IntPtr sourceImagePtr = tempData.Scan0;
            IntPtr filterImagePtr = bmData.Scan0;

			unsafe 
            {
				// Pointer to sourceimage pixel
				byte * pSourceImageBitmap = (byte *) (void *) sourceImagePtr;
				// Pointer to filterimage pixel
				byte * pFilterBitmap = (byte *) (void *) filterImagePtr;

				// Offset
				int scanLineOffset = bmData.Stride - b.Width * 3;

			    int width = b.Width;
				{
					int height = b.Height;

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // Where to sample from
                            int dx = offset[x, y].X;
                            int dy = offset[x, y].Y;

                            // ensure we are not sampling from outside the image
							if (((y + dy) >= 0) && ((y + dy) < height) && 
								((x + dx) >= 0) && ((x + dx) < width))
                            {
								
								// Writes go to the clone and reads come from b, as set by the
								// Scan0 assignments above.
								pSourceImageBitmap[0] = pFilterBitmap[(y + dy)* srcScanLine + (x + dx) * 3];
								pSourceImageBitmap[1] = pFilterBitmap[(y + dy) * srcScanLine + (x + dx) * 3 + 1];
								pSourceImageBitmap[2] = pFilterBitmap[(y + dy) * srcScanLine + (x + dx) * 3 + 2];
                            }

                            // Next pixel
                            pSourceImageBitmap += 3;
                        }

                        // Next line
                        pSourceImageBitmap += scanLineOffset;
                    }

                }
            }

            // Unlock images
            b.UnlockBits(bmData);
            destTemp.UnlockBits(tempData);

            return destTemp;
        }
	    #endregion

        #region Antialiasing
        /// <summary>
        /// Bilinear form of the older path. The output clones bSrc with the same size and stride,
        /// so one index, x * 3 + y * stride, serves both bitmaps. Pixels that fail the check keep
        /// their original colour.
        /// </summary>
        public Bitmap OffsetFilterAntiAlias(Bitmap bSrc, PointF[,] fp)
        {
            Bitmap temp = (Bitmap)bSrc.Clone();

            // Lock images
            BitmapData tempData = temp.LockBits(new Rectangle(0, 0,
                                                              temp.Width, temp.Height),
                                                ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            BitmapData bmData = bSrc.LockBits(new Rectangle(0, 0,
                                                            bSrc.Width, bSrc.Height),
                                              ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            // Scan lines
            int srcScanLine = bmData.Stride;
            IntPtr sourceImagePtr = tempData.Scan0;
            IntPtr filterImagePtr = bmData.Scan0;

            double dx, dy, dxx, dyy, omx, omy;
            int x1, y1, x2, y2;
            byte bR, bL;

            unsafe
            {
                // Pointer to sourceimage pixel
                byte* pSourceImageBitmap = (byte*)(void*)sourceImagePtr;
                // Pointer to filterimage pixel
                byte* pFilterBitmap = (byte*)(void*)filterImagePtr;

                int width = temp.Width;

                {
                    int height = temp.Height;
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // Where to sample from
                            dx = fp[x, y].X;
                            dy = fp[x, y].Y;

                            // Floor is used rather than a cast, so -0.5 gives x1 = -1 and is
                            // rejected by the check instead of being read as column 0.
                            x1 = (int)(Math.Floor(dx));//could do this with integer arithmetic internally
                            y1 = (int)(Math.Floor(dy));
                            x2 = x1 + 1;
                            y2 = y1 + 1;

                            // The fractional part sets the weights: for dx = 10.25, x1 = 10, dxx =
                            // 0.25 and omx = 0.75, so column 10 contributes three quarters.
                            dxx = dx - x1;//sx
                            dyy = dy - y1;//sy
                            omx = 1 - dxx;
                            omy = 1 - dyy;

                            // x2 and y2 must also lie inside, so a coordinate like 639.5 in a
                            // 640-wide crop passes liesInImage but fails here.
                            if ((y1 >= 0) && (y2 < sourceImageHeight) && (x1 >= 0) && (x2 < sourceImageWidth))
                            {
                                //R
                                bR = (byte)(omx * pFilterBitmap[y1 * srcScanLine + x1 * 3] +
                                            dxx * pFilterBitmap[y1 * srcScanLine + x2 * 3]);
                                bL = (byte)(omx * pFilterBitmap[y2 * srcScanLine + x1 * 3] +
                                            dxx * pFilterBitmap[y2 * srcScanLine + 3 * x2]);
                                // Each row blend is truncated to a byte before the vertical blend,
                                // and the weights sum to 1, so results stay within 0..255; with
                                // dyy = 0.5, rows of 100 and 200 give 150.
                                pSourceImageBitmap[x * 3 + y * srcScanLine] = (byte)(omy * bR + dyy * bL);

                                //G
                                bR = (byte)(omx * pFilterBitmap[y1 * srcScanLine + x1 * 3 + 1] +
                                            dxx * pFilterBitmap[y1 * srcScanLine + x2 * 3 + 1]);
                                bL = (byte)(omx * pFilterBitmap[y2 * srcScanLine + x1 * 3 + 1] +
                                            dxx * pFilterBitmap[y2 * srcScanLine + 3 * x2 + 1]);
                                pSourceImageBitmap[x * 3 + y * srcScanLine + 1] = (byte)(omy * bR + dyy * bL);

                                //B
                                bR = (byte)(omx * pFilterBitmap[y1 * srcScanLine + x1 * 3 + 2] +
                                            dxx * pFilterBitmap[y1 * srcScanLine + x2 * 3 + 2]);
                                bL = (byte)(omx * pFilterBitmap[y2 * srcScanLine + x1 * 3 + 2] +
                                            dxx * pFilterBitmap[y2 * srcScanLine + 3 * x2 + 2]);
                                pSourceImageBitmap[x * 3 + y * srcScanLine + 2] = (byte)(omy * bR + dyy * bL);
                            }
                        }
                    }
                }
                

            }

            // Unlock images
            temp.UnlockBits(tempData);
            bSrc.UnlockBits(bmData);

            return temp;
        }

        /// <summary>
        /// unsafe pointer implementation that makes use of the table driven
        /// x and y method.
        /// </summary>
        /// <param name="sourceBitmap"></param>
        /// <returns></returns>
        public Bitmap OffsetFilterAntiAliasFast(Bitmap sourceBitmap)
        {
            // Uses the same bilinear scheme as OffsetFilterAntiAlias, but the output is a new
            // destWidth x destHeight bitmap and positions come from fpX and fpY, which LensFast
            // must have filled for this same size.
            Bitmap bDest = new Bitmap(destWidth, destHeight, PixelFormat.Format24bppRgb);

            // Lock images
            BitmapData bmDataDest = bDest.LockBits(new Rectangle(0, 0, bDest.Width, bDest.Height),
                ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            BitmapData bmDataSrc = sourceBitmap.LockBits(new Rectangle(0, 0, sourceBitmap.Width, sourceBitmap.Height),
             ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            // Scan lines
            int srcBitDepthX3 = bmDataSrc.Stride;   // 24 bits per pixel times the width of the image InputImagewidth
            // The output is a different bitmap from the input, so its rows are addressed with its
            // own stride.
            int destBitDepthX3 = bmDataDest.Stride;   // 24 bits per pixel times the width of the image InputImagewidth
            IntPtr sourceImagePtr = bmDataDest.Scan0;
            IntPtr filterImagePtr = bmDataSrc.Scan0;


            // The tables stay pinned only for this block; the pointers taken from them are valid
            // only inside it.
            unsafe
            {	fixed(double * pFPX = fpX) 
				fixed(double * pFPY = fpY) 
				{

            //************** make pointers
            double* lfpX = pFPX;
			double* lfpY = pFPY;

            // Pointer to sourceimage pixel
            byte* pSourceImageBitmap = (byte*)(void*)sourceImagePtr;
            // Pointer to filterimage pixel
            byte* pFilterBitmap = (byte*)(void*)filterImagePtr;

            double dx, dy, dxx, dyy, omx, omy;
            int x1, y1, x2, y2,x1srcBitDepthX3, y1srcBitDepthX3, x2srcBitDepthX3, y2srcBitDepthX3,
                pixIndexX3;
            byte bR, bL;

            // The loop order matches LensFast's fill order, so stepping lfpX and lfpY by one per
            // pixel stays aligned with (xx, yy).
            for (int yy = 0; yy < destHeight; yy++)
            {
                for (int xx = 0; xx < destWidth; xx++)
                {
                    // Where to sample from
                    dx = *lfpX;//so slow
                    dy = *lfpY;//so slow

                    x1 = (int)(Math.Floor(dx));//could do this with integer arithmetic internally
                    y1 = (int)(Math.Floor(dy));
                    x2 = x1 + 1;
                    y2 = y1 + 1;


                    //factorise out the following three multiplications as they are repeatedly used

                    y1srcBitDepthX3 = y1 * srcBitDepthX3;
                    // Byte offsets for the four neighbours are computed once and reused for all
                    // three channels.
                    y2srcBitDepthX3 = y2 * srcBitDepthX3;
                    x2srcBitDepthX3 = x2 * 3;
                    x1srcBitDepthX3 = x1 * 3;

                    //could do these as lookup tables if needed
                    pixIndexX3 = xx * 3 + yy * destBitDepthX3;
                    

                    // The output index is built from xx, yy and the output stride, so row padding
                    // is skipped without a row-end adjustment; pixels that fail the check are
                    // simply not written.
                    dxx = dx - x1;
                    dyy = dy - y1;
                    omx = 1.0 - dxx;
                    omy = 1.0 - dyy;
                    // ensure we are not sampling from outside the image
                    if (y1 >= 0 && y2 < sourceImageHeight && x1 >= 0 && x2 < sourceImageWidth)
                    {
                        //R
                        bR = (byte)(omx * pFilterBitmap[y1srcBitDepthX3 + x1srcBitDepthX3] +
                                        dxx * pFilterBitmap[y1srcBitDepthX3 + x2srcBitDepthX3]);
                        bL = (byte)(omx * pFilterBitmap[y2srcBitDepthX3 + x1srcBitDepthX3] +
                                    dxx * pFilterBitmap[y2srcBitDepthX3 + x2srcBitDepthX3]);
                        pSourceImageBitmap[pixIndexX3] = (byte)(omy * bR + dyy * bL);

                        //G
                        bR = (byte)(omx * pFilterBitmap[y1srcBitDepthX3 + x1srcBitDepthX3 + 1] +
                                    dxx * pFilterBitmap[y1srcBitDepthX3 + x2srcBitDepthX3 + 1]);
                        bL = (byte)(omx * pFilterBitmap[y2srcBitDepthX3 + x1srcBitDepthX3 + 1] +
                                    dxx * pFilterBitmap[y2srcBitDepthX3 + x2srcBitDepthX3 + 1]);
                        pSourceImageBitmap[pixIndexX3 + 1] = (byte)(omy * bR + dyy * bL);

                        //B
                        bR = (byte)(omx * pFilterBitmap[y1srcBitDepthX3 + x1srcBitDepthX3 + 2] +
                                    dxx * pFilterBitmap[y1srcBitDepthX3 + x2srcBitDepthX3 + 2]);
                        bL = (byte)(omx * pFilterBitmap[y2srcBitDepthX3 + x1srcBitDepthX3 + 2] +
                                    dxx * pFilterBitmap[y2srcBitDepthX3 + x2srcBitDepthX3+2]);
                        pSourceImageBitmap[pixIndexX3 + 2] = (byte)(omy * bR + dyy * bL);
                    }

                
                // Advanced outside the check, so every pixel, written or not, consumes one table
                // entry.
                lfpX ++;
                lfpY ++;
                

                }
            }
				
				}//end of unsafe fixed statement
            }

            // Unlock images
            bDest.UnlockBits(bmDataDest);
            sourceBitmap.UnlockBits(bmDataSrc);
            return bDest;
        }

	    #endregion

        /// <summary>
        /// Apply always passes true, so output is the bilinear version. The input is locked and
        /// read, and a new destWidth x destHeight bitmap is returned.
        /// </summary>
        public Bitmap Apply(Bitmap srcImg)
        {
            return LensFast(srcImg, true);
        }





    }
}
