/*
 * Resamples a bitmap through the inverse of a CoordinateTransformation: each destination pixel is
 * mapped back to a source position and then filled from the source, either by nearest-pixel copy
 * or by bilinear interpolation. Apply records the source size that liesInImage and the bounds
 * tests read, then runs ProjectiveFast with smoothing on. ProjectiveFast fills the shared fpX/fpY
 * or ptX/ptY buffers row by row over DestWidth by DestHeight, and the matching Fast filter reads
 * them back in the same order. DestWidth, DestHeight and TheProjectiveModel must therefore be set
 * before Apply. Projective and the filters that take 2-D tables follow the same plan, sized by the
 * input bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using Interfaces;

namespace ImageProcessing.Displacement
{
    public class ProjectiveDistortionFilter : IFilter
    {
        /// <summary>
        /// Used only in reverse: inversTransform turns a destination pixel into a source position.
        /// </summary>
        private CoordinateTransformation theProjectiveModel;
        /// <summary>
        /// Source coordinates for each destination pixel, stored row-major at index y * destWidth +
        /// x. ProjectiveFast writes them and the matching Fast filter reads them; -1 marks a pixel
        /// with no source.
        /// </summary>
        private double[] fpX, fpY;
        private int[] ptX, ptY;
        /// <summary>
        /// Set by Apply. liesInImage and the Fast filters' bounds tests compare against these, so
        /// they must hold the current source size before ProjectiveFast runs.
        /// </summary>
        private double sourceImageWidth;
        private double sourceImageHeight;
        /// <summary>
        /// Size of the bitmap created by the Fast filters and by OffsetFilterAbs, and also the
        /// extent of the coordinate buffers.
        /// </summary>
        private int destWidth;
        private int destHeight;

        public CoordinateTransformation TheProjectiveModel
        {
            get { return theProjectiveModel; }
            set { theProjectiveModel = value; }
        }

        /// <summary>
        /// Must be positive before Apply, because constructing a Bitmap with zero width or height
        /// throws.
        /// </summary>
        public int DestWidth
        {
            get { return destWidth; }
            set { destWidth = value; }
        }

        public int DestHeight
        {
            get { return destHeight; }
            set { destHeight = value; }
        }

        /// <summary>
        /// Builds source-position tables indexed [x, y] over the input bitmap's own size. The
        /// truncated Point table feeds nearest-pixel copy and the PointF table feeds interpolation.
        /// </summary>
        private Bitmap Projective(Bitmap b, bool bSmoothing)
        {
            int Width = b.Width;
            int Height = b.Height;

            PointF[,] fp = new PointF[Width, Height];
            Point[,] pt = new Point[Width, Height];
            {
                PointF sourcePoint;
                for (int x = 0; x < Width; x++)
                {
                    for (int y = 0; y < Height; y++)
                    {
                        // Each destination pixel is pulled back into the source, so every output
                        // pixel gets exactly one lookup and the result has no holes.
                        sourcePoint = theProjectiveModel.inversTransform(new PointF(x, y));

                        if (liesInImage(sourcePoint))
                        {
                            fp[x, y] = sourcePoint;
                            // Casting to int truncates toward zero; liesInImage accepts only
                            // positive coordinates, so this acts as a floor, e.g. 12.7 becomes 12.
                            pt[x, y] = new Point((int)(sourcePoint.X), (int)(sourcePoint.Y));
                        }
                        else
                        {
                            // Points outside the source are sent to (-1,-1), which the offset
                            // filters' bounds tests reject, so those destination pixels are not
                            // read from the source.
                            fp[x, y] = new PointF(-1, -1);
                            pt[x, y] = new Point(-1, -1);
                        }
                    }
                }
            }

            // bSmoothing chooses between bilinear interpolation over the PointF table and
            // nearest-pixel copy over the truncated table.
            if (bSmoothing)
                return OffsetFilterAntiAlias(b, fp);
            else
                return OffsetFilterAbs(b, pt);
        }

        /// <summary>
        /// Same mapping as Projective, but written into flat buffers over destWidth by destHeight.
        /// The y-outer, x-inner loop order fixes the row-major layout that the Fast filters walk
        /// with a single running position. The buffers are reallocated on each call.
        /// </summary>
        private unsafe Bitmap ProjectiveFast(Bitmap b, bool bSmoothing)
        {
            PointF sourcePoint;
            if (bSmoothing)
            {
                fpX = new double[destWidth * destHeight];
                fpY = new double[destWidth * destHeight];
                // Pinning lets the loop advance raw pointers through the arrays instead of
                // computing an index for each pixel.
                fixed (double* bufX = fpX, bufY = fpY)
                {
                    double* pInBufX = bufX, pInBufY = bufY;
                    {
                        for (int y = 0; y < destHeight; y++)
                        {
                            for (int x = 0; x < destWidth; x++)
                            {
                                sourcePoint = theProjectiveModel.inversTransform(new PointF(x, y));
                                if (liesInImage(sourcePoint))
                                {
                                    *pInBufX = sourcePoint.X;
                                    *pInBufY = sourcePoint.Y;
                                }
                                else
                                {
                                    *pInBufX = -1;
                                    *pInBufY = -1;
                                }
                                // Both pointers advance once per destination pixel, whether or not
                                // it maps inside the source, so the buffer position stays equal to
                                // y * destWidth + x.
                                pInBufX++;
                                pInBufY++;
                            }
                        }
                    }
                }
                // Consumes the fpX/fpY buffers filled just above.
                return OffsetFilterAntiAliasFast(b);
            }
            else
            {
                ptX = new int[destWidth * destHeight];
                ptY = new int[destWidth * destHeight];
                fixed (int* bufX = ptX, bufY = ptY)
                {
                    int* pInBufX = bufX, pInBufY = bufY;

                    for (int y = 0; y < destHeight; y++)
                    {
                        for (int x = 0; x < destWidth; x++)
                        {
                            sourcePoint = theProjectiveModel.inversTransform(new PointF(x, y));
                            // Out-of-source positions are stored as -1 so that
                            // OffsetFilterAbsFast's >= 0 test skips them. Accepted positions are
                            // truncated to int, which is the floor for positive values.
                            if (liesInImage(sourcePoint))
                            {
                                *pInBufX = (int)(sourcePoint.X);
                                *pInBufY = (int)(sourcePoint.Y);
                            }
                            else
                            {
                                *pInBufX = -1;
                                *pInBufY = -1;
                            }
                            pInBufX++;
                            pInBufY++;
                        }
                    }
                }
                return OffsetFilterAbsFast(b);
            }
        }

        /// <summary>
        /// Strict on both sides: a coordinate must be greater than 0 and less than the recorded
        /// source size. With width 640, for example, x = 0 and x = 640 are both outside while 639.5
        /// is inside.
        /// </summary>
        private bool liesInImage(PointF aPoint)
        {
            if (aPoint.X > 0 && (aPoint.X < sourceImageWidth))
            {
                if (aPoint.Y > 0 && (aPoint.Y < sourceImageHeight))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as the PointF overload, for separate double coordinates.
        /// </summary>
        private bool liesInImage(double x, double y)
        {
            if (x > 0 && (x < sourceImageWidth))
            {
                if (y > 0 && (y < sourceImageHeight))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Nearest-pixel copy into a new destWidth by destHeight bitmap: each pixel takes the three
        /// bytes of the source pixel named by offset[x, y]. Pixels whose entry fails the bounds
        /// test are left unwritten.
        /// </summary>
        public unsafe System.Drawing.Bitmap OffsetFilterAbs(System.Drawing.Bitmap bSrc, System.Drawing.Point[,] offset)
        {
            System.Drawing.Bitmap bRes = new System.Drawing.Bitmap(destWidth, destHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            // GDI+ still lies to us - the return format is BGR, NOT RGB.
            System.Drawing.Imaging.BitmapData bmData = bRes.LockBits(new System.Drawing.Rectangle(0, 0, bRes.Width, bRes.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData bmSrc = bSrc.LockBits(new System.Drawing.Rectangle(0, 0, bSrc.Width, bSrc.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            // The source stride, the padded bytes per row, addresses source rows directly, while
            // the destination is walked with a moving pointer.
            int scanline = bmSrc.Stride;
            System.IntPtr Scan0 = bmData.Scan0;
            System.IntPtr SrcScan0 = bmSrc.Scan0;
            unsafe
            {
                byte* p = (byte*)(void*)Scan0;
                byte* pSrc = (byte*)(void*)SrcScan0;
                // Padding at the end of each destination row, skipped after every row so p lands
                // at the start of the next one. A width of 101 gives 303 pixel bytes in a 304-byte
                // stride, so nOffset is 1.
                int nOffset = bmData.Stride - bRes.Width * 3;
                int nWidth = bRes.Width;
                {
                    int nHeight = bRes.Height;

                    int xOffset, yOffset;
                    for (int y = 0; y < nHeight; ++y)
                    {
                        for (int x = 0; x < nWidth; ++x)
                        {
                            xOffset = offset[x, y].X;
                            yOffset = offset[x, y].Y;

                            // Bounds are checked against the source size, so only source pixels
                            // are read.
                            if (yOffset >= 0 && yOffset < bSrc.Height && xOffset >= 0 && xOffset < bSrc.Width)
                            {
                                // The bytes are copied in memory order, which for 24bpp GDI+ data
                                // is blue, green, red, so copying all three keeps the channels
                                // matched.
                                p[0] = pSrc[yOffset * scanline + xOffset * 3];
                                p[1] = pSrc[yOffset * scanline + xOffset * 3 + 1];
                                p[2] = pSrc[yOffset * scanline + xOffset * 3 + 2];
                            }

                            p += 3;
                        }
                        p += nOffset;
                    }
                }
            }
            // Unlocking commits the written pixels to the returned bitmap and releases the source
            // for further use.
            bRes.UnlockBits(bmData);
            bSrc.UnlockBits(bmSrc);
            return bRes;
        }

        /// <summary>
        /// Nearest-pixel copy driven by ptX/ptY from ProjectiveFast. The running offset index
        /// follows the same row-major order, so the buffers must have been built for the current
        /// destWidth and destHeight.
        /// </summary>
        public unsafe System.Drawing.Bitmap OffsetFilterAbsFast(System.Drawing.Bitmap sourceBitmap)
        {
            System.Drawing.Bitmap bRes = new System.Drawing.Bitmap(destWidth, destHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            System.Drawing.Imaging.BitmapData targetData = bRes.LockBits(new System.Drawing.Rectangle(0, 0, bRes.Width, bRes.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            System.Drawing.Imaging.BitmapData sourceData = sourceBitmap.LockBits(new System.Drawing.Rectangle(0, 0, sourceBitmap.Width, sourceBitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            IntPtr targetPtr = targetData.Scan0;
            IntPtr sourcePtr = sourceData.Scan0;

            unsafe
            {
                byte* targetScanLine = (byte*)(void*)targetPtr;
                byte* sourceScanLine = (byte*)(void*)sourcePtr;

                int sourceScanlineOffset = sourceData.Stride;
                int targetOffset = targetData.Stride - bRes.Width * 3;

                int targetWidth = bRes.Width;
                int targetHeight = bRes.Height;
                int sourceWidth = sourceBitmap.Width;
                int sourceHeight = sourceBitmap.Height;

                int xOffset, yOffset;

                int offset = 0;
                for (int targetY = 0; targetY < targetHeight; ++targetY)
                {
                    for (int targetX = 0; targetX < targetWidth; ++targetX)
                    {
                        xOffset = ptX[offset];
                        yOffset = ptY[offset];

                        // Compared against the size recorded by Apply, which matches this bitmap
                        // when the call comes through Apply. Entries of -1 fail the >= 0 test and
                        // leave the pixel unwritten.
                        if (yOffset >= 0 && yOffset < sourceImageHeight && xOffset >= 0 && xOffset < sourceImageWidth)
                        {
                            targetScanLine[0] = sourceScanLine[yOffset * sourceScanlineOffset + xOffset * 3];
                            targetScanLine[1] = sourceScanLine[yOffset * sourceScanlineOffset + xOffset * 3 + 1];
                            targetScanLine[2] = sourceScanLine[yOffset * sourceScanlineOffset + xOffset * 3 + 2];
                        }

                        targetScanLine += 3;
                        offset++;
                    }
                    // Skips the destination row padding so the pointer starts the next row.
                    targetScanLine += targetOffset;
                }
            }
            bRes.UnlockBits(targetData);
            sourceBitmap.UnlockBits(sourceData);
            return bRes;
        }

        /// <summary>
        /// In-place variant with relative offsets: pixel (x, y) of b takes the clone's pixel at (x
        /// + dx, y + dy). For example, offset (2, -1) at (10, 5) reads (12, 4). Reading from a
        /// clone means writes made earlier in the pass never feed later reads. Returns the same
        /// bitmap it was given.
        /// </summary>
        static public unsafe Bitmap OffsetFilter(Bitmap b, Point[,] offset)
        {
            Bitmap bSrc = (Bitmap)b.Clone();

            // GDI+ still lies to us - the return format is BGR, NOT RGB. 
            BitmapData bmData = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            BitmapData bmSrc = bSrc.LockBits(new Rectangle(0, 0, bSrc.Width, bSrc.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            // The clone has the same size and format as b, so one stride addresses both.
            int scanline = bmData.Stride;

            IntPtr Scan0 = bmData.Scan0;
            IntPtr SrcScan0 = bmSrc.Scan0;

            unsafe
            {
                byte* p = (byte*)(void*)Scan0;
                byte* pSrc = (byte*)(void*)SrcScan0;

                int nOffset = bmData.Stride - b.Width * 3;
                int nWidth = b.Width;

                {
                    int nHeight = b.Height;

                    int xOffset, yOffset;
                    for (int y = 0; y < nHeight; ++y)
                    {
                        for (int x = 0; x < nWidth; ++x)
                        {
                            xOffset = offset[x, y].X;
                            yOffset = offset[x, y].Y;

                            // A target outside the image leaves pixel (x, y) with its current
                            // value.
                            if (y + yOffset >= 0 && y + yOffset < nHeight && x + xOffset >= 0 && x + xOffset < nWidth)
                            {
                                p[0] = pSrc[(y + yOffset) * scanline + (x + xOffset) * 3];
                                p[1] = pSrc[(y + yOffset) * scanline + (x + xOffset) * 3 + 1];
                                p[2] = pSrc[(y + yOffset) * scanline + (x + xOffset) * 3 + 2];
                            }

                            p += 3;
                        }
                        p += nOffset;
                    }
                }
            }
            b.UnlockBits(bmData);
            bSrc.UnlockBits(bmSrc);

            return b;
        }

        /// <summary>
        /// Bilinear variant for the [x, y] PointF table from Projective. Because it starts from a
        /// clone of the source, pixels whose four neighbours are not all inside keep their original
        /// source colour. Writes go to the absolute index x * 3 + y * stride rather than through a
        /// moving pointer.
        /// </summary>
        public unsafe System.Drawing.Bitmap OffsetFilterAntiAlias(System.Drawing.Bitmap bSrc, PointF[,] fp)
        {
            System.Drawing.Bitmap bRes = (Bitmap)bSrc.Clone();

            // GDI+ still lies to us - the return format is BGR, NOT RGB.
            System.Drawing.Imaging.BitmapData bmData = bRes.LockBits(new System.Drawing.Rectangle(0, 0, bRes.Width, bRes.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData bmSrc = bSrc.LockBits(new System.Drawing.Rectangle(0, 0, bSrc.Width, bSrc.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            // The clone shares the source's size and format, so this stride fits both bitmaps.
            int scanline = bmData.Stride;

            System.IntPtr Scan0 = bmData.Scan0;
            System.IntPtr SrcScan0 = bmSrc.Scan0;
            unsafe
            {
                byte* p = (byte*)(void*)Scan0;
                byte* pSrc = (byte*)(void*)SrcScan0;

                int nOffset = bmData.Stride;
                int nWidth = bRes.Width;

                {
                    int nHeight = bRes.Height;

                    double xOrig, yOrig, xFract, yFract, xFract1, yFract1;
                    int xLow, xHigh, yLow, yHigh;
                    byte colorU, colorL;
                    for (int y = 0; y < nHeight; ++y)
                    {
                        for (int x = 0; x < nWidth; ++x)
                        {
                            xOrig = fp[x, y].X;
                            yOrig = fp[x, y].Y;

                            // The sample lies between columns xLow and xHigh and between rows yLow
                            // and yHigh, and the fractions give the nearer neighbour more weight.
                            // For xOrig = 10.25: xLow is 10, xHigh is 11, xFract is 0.25, so each
                            // row mix is 0.75 of column 10 plus 0.25 of column 11.
                            xLow = (int)Math.Floor(xOrig);
                            yLow = (int)Math.Floor(yOrig);
                            xHigh = xLow + 1;
                            yHigh = yLow + 1;
                            xFract = xOrig - xLow;
                            yFract = yOrig - yLow;
                            xFract1 = 1.0 - xFract;
                            yFract1 = 1.0 - yFract;

                            // All four neighbours must lie inside the source; using < size on the
                            // high side keeps xHigh and yHigh readable. A -1 entry floors to -1
                            // and fails this test.
                            if (yLow >= 0 && yHigh < sourceImageHeight && xLow >= 0 && xHigh < sourceImageWidth)
                            {
                                //blue
                                colorU = (byte)(xFract1 * pSrc[yLow * scanline + xLow * 3] + xFract * pSrc[yLow * scanline + xHigh * 3]);
                                colorL = (byte)(xFract1 * pSrc[yHigh * scanline + xLow * 3] + xFract * pSrc[yHigh * scanline + 3 * xHigh]);
                                // The upper and lower row mixes are blended by yFract. Each
                                // intermediate and the final value are cast to byte, which drops
                                // the fraction.
                                p[x * 3 + y * nOffset] = (byte)(yFract1 * colorU + yFract * colorL);
                                //green
                                colorU = (byte)(xFract1 * pSrc[yLow * scanline + xLow * 3 + 1] + xFract * pSrc[yLow * scanline + xHigh * 3 + 1]);
                                colorL = (byte)(xFract1 * pSrc[yHigh * scanline + xLow * 3 + 1] + xFract * pSrc[yHigh * scanline + 3 * xHigh + 1]);
                                p[x * 3 + y * nOffset + 1] = (byte)(yFract1 * colorU + yFract * colorL);
                                //red
                                colorU = (byte)(xFract1 * pSrc[yLow * scanline + xLow * 3 + 2] + xFract * pSrc[yLow * scanline + xHigh * 3 + 2]);
                                colorL = (byte)(xFract1 * pSrc[yHigh * scanline + xLow * 3 + 2] + xFract * pSrc[yHigh * scanline + 3 * xHigh + 2]);
                                p[x * 3 + y * nOffset + 2] = (byte)(yFract1 * colorU + yFract * colorL);
                            }
                        }
                    }
                }
            }
            bRes.UnlockBits(bmData);
            bSrc.UnlockBits(bmSrc);
            return bRes;
        }

        /// <summary>
        /// Bilinear fill of a new destWidth by destHeight bitmap from fpX/fpY, walked in the same
        /// row-major order ProjectiveFast used to fill them. Destination pixels that fail the
        /// bounds test are left unwritten.
        /// </summary>
        public unsafe System.Drawing.Bitmap OffsetFilterAntiAliasFast(System.Drawing.Bitmap sourceBitmap)
        {
            System.Drawing.Bitmap bRes = new System.Drawing.Bitmap(destWidth, destHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            System.Drawing.Imaging.BitmapData targetData = bRes.LockBits(new System.Drawing.Rectangle(0, 0, bRes.Width, bRes.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData sourceData = sourceBitmap.LockBits(new System.Drawing.Rectangle(0, 0, sourceBitmap.Width, sourceBitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            int sourceScanlineOffset = sourceData.Stride;
            int targetScanlineOffset = targetData.Stride;

            IntPtr sourcePtr = sourceData.Scan0;
            IntPtr targetPtr = targetData.Scan0;

            // Pins the coordinate buffers so they can be read through pointers that advance once
            // per destination pixel.
            fixed (double* bufX = fpX, bufY = fpY)
            {
                double* pInBufX = bufX, pInBufY = bufY;

                unsafe
                {
                    byte* targetScanLine = (byte*)(void*)targetPtr;
                    byte* sourceScanLine = (byte*)(void*)sourcePtr;

                    int targetOffset = targetData.Stride - bRes.Width * 3;
                    int targetWidth = bRes.Width;
                    int targetHeight = bRes.Height;
                    int sourceWidth = bRes.Width;
                    int sourceHeight = bRes.Height;

                    double xOrig, yOrig, xFract, yFract, xFract1, yFract1;
                    int xLow, xHigh, yLow, yHigh;
                    byte colorU, colorL;
                    for (int targetY = 0; targetY < targetHeight; ++targetY)
                    {
                        for (int targetX = 0; targetX < targetWidth; ++targetX)
                        {
                            xOrig = *pInBufX;
                            yOrig = *pInBufY;

                            xLow = (int)Math.Floor(xOrig);
                            yLow = (int)Math.Floor(yOrig);
                            xHigh = xLow + 1;
                            yHigh = yLow + 1;
                            xFract = xOrig - xLow;
                            yFract = yOrig - yLow;
                            xFract1 = 1.0 - xFract;
                            yFract1 = 1.0 - yFract;

                            // Same four-neighbour rule as OffsetFilterAntiAlias; -1 entries from
                            // ProjectiveFast floor to -1 and fail here.
                            if (yLow >= 0 && yHigh < sourceImageHeight && xLow >= 0 && xHigh < sourceImageWidth)
                            {
                                //blue
                                colorU = (byte)(xFract1 * sourceScanLine[yLow * sourceScanlineOffset + xLow * 3] + xFract * sourceScanLine[yLow * sourceScanlineOffset + xHigh * 3]);
                                colorL = (byte)(xFract1 * sourceScanLine[yHigh * sourceScanlineOffset + xLow * 3] + xFract * sourceScanLine[yHigh * sourceScanlineOffset + 3 * xHigh]);
                                // Target bytes are addressed from the start of the bitmap by
                                // targetX * 3 + targetY * stride, so targetScanLine itself never
                                // moves.
                                targetScanLine[targetX * 3 + targetY * targetScanlineOffset] = (byte)(yFract1 * colorU + yFract * colorL);
                                //green
                                colorU = (byte)(xFract1 * sourceScanLine[yLow * sourceScanlineOffset + xLow * 3 + 1] + xFract * sourceScanLine[yLow * sourceScanlineOffset + xHigh * 3 + 1]);
                                colorL = (byte)(xFract1 * sourceScanLine[yHigh * sourceScanlineOffset + xLow * 3 + 1] + xFract * sourceScanLine[yHigh * sourceScanlineOffset + 3 * xHigh + 1]);
                                targetScanLine[targetX * 3 + targetY * targetScanlineOffset + 1] = (byte)(yFract1 * colorU + yFract * colorL);
                                //red
                                colorU = (byte)(xFract1 * sourceScanLine[yLow * sourceScanlineOffset + xLow * 3 + 2] + xFract * sourceScanLine[yLow * sourceScanlineOffset + xHigh * 3 + 2]);
                                colorL = (byte)(xFract1 * sourceScanLine[yHigh * sourceScanlineOffset + xLow * 3 + 2] + xFract * sourceScanLine[yHigh * sourceScanlineOffset + 3 * xHigh + 2]);
                                targetScanLine[targetX * 3 + targetY * targetScanlineOffset + 2] = (byte)(yFract1 * colorU + yFract * colorL);
                            }
                            // Advanced whether or not the pixel was written, which keeps the
                            // buffer position in step with (targetX, targetY).
                            pInBufX++;
                            pInBufY++;
                        }
                    }
                }
            }
            bRes.UnlockBits(targetData);
            sourceBitmap.UnlockBits(sourceData);
            return bRes;
        }


         /// <summary>
         /// IFilter entry point. It records the source size first, because liesInImage and the
         /// bounds tests read it, then builds the coordinate buffers and resamples with bilinear
         /// smoothing. The output is DestWidth by DestHeight, not the input's size.
         /// </summary>
         public System.Drawing.Bitmap Apply(System.Drawing.Bitmap srcImg)
                {
                    sourceImageWidth = srcImg.Width;
                    sourceImageHeight = srcImg.Height;
                    return (ProjectiveFast(srcImg, true));
                }
    }
}
