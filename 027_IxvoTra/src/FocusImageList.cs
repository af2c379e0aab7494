/*
 * Builds one composite image from several pictures of the same scene by splitting the frame into
 * concentric rings around a center and, for each ring, taking the pixels of whichever picture has
 * the highest focus metric there. Each picture is added with per-ring arrays sized from
 * MaxBinIndex. MeasureFocusRing or MeasureFocusRingFromHome then fills those arrays from a float
 * focus-measure image, and AssembleFocusImage reads them to choose a winner per ring and writes
 * the result into StackedImage. Rings are either equal bands RadiusDelta wide or bands bounded by
 * the RadiusDeltaArray values, the latter when StackFromHome is set. The static methods read
 * Center, RadiusDelta, MaxBinIndex, RadiusDeltaArray and StackFromHome through each image's
 * ParentList, so these must be set before measuring and kept unchanged until assembly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ElbeRen;
using ElbeRen.Geometry;

namespace IxvoTra
{
    /// <summary>
    /// Contains an array of FocusImages taken from different locations
    /// and implements methods for maximum focus ring extraction and
    /// everywhere focused image extraction
    /// </summary>
    public class FocusImageList
    {
        #region data
        //The images.
        private List<FocusImage> images = new List<FocusImage>();

        //The center of the image
        private Vector2D center = Vector2D.Empty;
        /// <summary>Center of the image</summary>
        public Vector2D Center
        {
            get { return center; }
            set { center = value; }
        }

        //How far you go out in runup
        public int RadiusDelta = 100;
        /// <summary>
        /// Ascending outer radii, in full-resolution pixels, of the rings used when StackFromHome
        /// is set; a distance past the last value falls into the last ring. Its length must not
        /// exceed MaxBinIndex + 1, because the per-image arrays are sized from MaxBinIndex while
        /// the from-home code indexes them up to RadiusDeltaArray.Length - 1; here both give ten
        /// rings.
        /// </summary>
        public int[] RadiusDeltaArray = new[] { 250, 350, 450, 550,800,1050,1150,1250,1350,1650 };
        //Image slice order
        public int[] SliceImage = new[] { 2, 1, 0 };

        //The index of the last 100 pixel band, with the first 100 pixels as band 0.
        public int MaxBinIndex = 9;

        //Whether to assemble from the mean focus of the rings given by RadiusDeltaArray.
        public bool StackFromHome;
        /// <summary>
        /// Returns the list itself, not a copy, so images added through it directly get neither the
        /// per-ring arrays nor the ParentList link that the measuring and assembling methods depend
        /// on.
        /// </summary>
        public List<FocusImage> Images
        {
            get { return images; }
        }

        //The image created by piecing together the FocusImages
        //with some sort of thickness parameter.
        public Bitmap StackedImage;

        //The index of the image that contains the maximum focus in
        //each of the radial direction
        private int[] BestCircleIndex;

        //The maximum of the focus metric at each of the radial position
        private float[] MaxFocusValue;

        #endregion

        #region default methods
        /// <summary>
        /// Creates a new FocusImage from anImage and aCenter  and adds it to the array of FocusImages
        /// </summary>
        public void AddFocusImage(Bitmap anImage, Vector2D aCenter)
        {
            // The three per-ring arrays are sized MaxBinIndex + 1 at the moment of adding, so
            // raising MaxBinIndex afterwards leaves images already in the list with arrays of the
            // old length.
            FocusImage newFocusImage = new FocusImage(anImage, aCenter) { FocusMaxBins= new float[MaxBinIndex + 1], RingPointCount = new float[MaxBinIndex + 1], RingPointFocusValue = new float[MaxBinIndex + 1]  };
            // The measuring methods are static and reach the ring settings and the shared center
            // only through this back-reference.
            newFocusImage.ParentList = this;
            images.Add(newFocusImage);
        }

        /// <summary>
        /// Adds a new focus image to the array given just the bitmap. Center is determined later.
        /// </summary>
        public FocusImage AddFocusImage(Bitmap anImage)
        {
            // A null bitmap leaves the list unchanged and returns null after raising an error
            // message, so callers must check the result.
            if (anImage == null)
            {
                //Log out an error and return.
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.error, "AddFocusImage(anImage == null) the image supplied does not exist");
                return null;
            }
            else
            {
                // Same setup as the other overload, but the image's own Center is left for later;
                // it must be set before any call that passes useGloableCenter as false.
                FocusImage newFocusImage = new FocusImage(anImage) { FocusMaxBins = new float[MaxBinIndex + 1], RingPointCount = new float[MaxBinIndex + 1], RingPointFocusValue = new float[MaxBinIndex + 1] };
                newFocusImage.ParentList = this;
                images.Add(newFocusImage);
                return newFocusImage;
            }
        }

        #endregion
        #region focus image calculation methods


        /// <summary>
        /// Measure and adds the focus metric to each FocusImage bin
        /// </summary>
        public unsafe static void MeasureFocusRing(FloatImage aFocusMeasureImage, FocusImage aFocusimage, bool useGloableCenter, int aSubSampleFactor, Rectangle aCropRect)
        {
            // Walks every interior pixel of the focus-measure image, converts its distance from
            // the ring center into a band index by dividing by RadiusDelta, and keeps the largest
            // focus value seen in each band in FocusMaxBins. The bins are not reset here, so
            // repeated calls on the same image keep the running maximum across calls.
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.message, "Starting max focus ring");
            // Pinning both arrays keeps the raw pointers valid during the loop; imageIter walks
            // ImageData row by row, one float per pixel, with no row padding.
            fixed (float* thePtrFocusMeasureImage = aFocusMeasureImage.ImageData, thePtrFocusBin = aFocusimage.FocusMaxBins )
            {
                float* imageIter = thePtrFocusMeasureImage, binFocusMetricIter = thePtrFocusBin;
                int width = aFocusMeasureImage.Width, height = aFocusMeasureImage.Height;
                // RadiusDelta is in full-resolution pixels, so it is divided by the sub-sample
                // factor to get band width in measure-image pixels, e.g. 100 / 4 = 25 using
                // integer division.
                int br_d = aFocusimage.ParentList.RadiusDelta / aSubSampleFactor;
                int br_maxind = aFocusimage.ParentList.MaxBinIndex;
                float fbin, center_x, center_y;
                // Multiplying by this reciprocal in the inner loop replaces a division per pixel.
                float br_invd = 1.0f / br_d;
                if (useGloableCenter)
                {
                    // Maps the shared center into measure-image coordinates: subtract the crop
                    // origin, then divide by the sub-sample factor, e.g. center x 1000, crop x
                    // 200, factor 4 gives 200.
                    center_x =
                        (float)(aFocusimage.ParentList.Center.X - aCropRect.Location.X) /aSubSampleFactor;
                    center_y =    
                         (float)(aFocusimage.ParentList.Center.Y - aCropRect.Location.Y)/ aSubSampleFactor;
  
                    
                }
                else
                {
                    // Same mapping, but from this image's own center.
                    center_x =
                        (float) (aFocusimage.Center.X - aCropRect.Location.X)/ aSubSampleFactor;
                    center_y =
                        (float) (aFocusimage.Center.Y - aCropRect.Location.Y)/ aSubSampleFactor;

                }
                // A 10-pixel border on every side is ignored; with width 100 only columns 10
                // through 90 inclusive are measured, and likewise for rows.
                bool bSkipBadRegion = true;
                bool isBadRegion = false;
                int paddBadRegionWidth = 10;
                int paddBadRegionLeft = paddBadRegionWidth;
                int paddBadRegionRight = width - paddBadRegionWidth;
                int paddBadRegionTop = paddBadRegionWidth;
                int paddBadRegionBottom = height - paddBadRegionWidth;

                int br = 0;
                //Iterate over the total image. Very fast because the image are small
                for (int row = 0; row < height; row++)
                {
                    // The squared vertical distance is the same for a whole row, so it is computed
                    // once per row.
                    fbin = (center_y - row) * (center_y - row);
                    for (int col = 0; col < width; col++, imageIter++)
                    {
                            if (bSkipBadRegion)
                            {
                                if (col < paddBadRegionLeft || col > paddBadRegionRight || row < paddBadRegionTop || row > paddBadRegionBottom)
                                {
                                    isBadRegion = true;
                                }
                                else
                                {
                                    isBadRegion = false;
                                }

                            }
                            if (!isBadRegion)
                            {
                                // Example: center (50, 50), pixel (80, 90), band width 25:
                                // distance sqrt(900 + 1600) = 50, times 1/25 gives 2.0, floor
                                // gives band 2.
                                br =(int)Math.Floor(((float) Math.Sqrt((center_x - col)*(center_x - col) + fbin))*br_invd);

                                // Distances beyond the last band are all counted in band
                                // MaxBinIndex, so the outer corners share the outermost ring.
                                br = br > br_maxind ? br_maxind : br; ;

                                // Bins start at zero, so a value only registers if it is greater
                                // than zero and greater than every earlier value in that band.
                                if (binFocusMetricIter[br] < *imageIter)
                                {
                                    binFocusMetricIter[br] = *imageIter;
                                }
                            }
                        
                    }
                }
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.message, "Finished max focus ring");
        }

        /// <summary>
        /// Measure and sums the focus metric to each FocusImage bin
        /// </summary>
        public unsafe static void MeasureFocusRingFromHome(FloatImage aFocusMeasureImage, FocusImage aFocusimage, bool useGloableCenter, int aSubSampleFactor, Rectangle aCropRect)
        {
            // Uses the same pixel walk as MeasureFocusRing, but band boundaries come from
            // RadiusDeltaArray in full-resolution units. Besides the per-band maximum, it
            // accumulates a pixel count and a value sum per band so AssembleFocusImage can compare
            // mean focus. None of the three arrays is reset, so repeated calls add to earlier
            // totals.
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.message, "Starting max focus ring from home");
            fixed (float* thePtrFocusMeasureImage = aFocusMeasureImage.ImageData, thePtrFocusBin = aFocusimage.FocusMaxBins)
            {
                float* imageIter = thePtrFocusMeasureImage, binFocusMetricIter = thePtrFocusBin;
                int width = aFocusMeasureImage.Width, height = aFocusMeasureImage.Height;
                // Index of the last band; used both as the default for distances past every
                // boundary and as the upper clamp.
                int br_maxind = aFocusimage.ParentList.RadiusDeltaArray.Length-1;
                float center_x, center_y;
                if (useGloableCenter)
                {

                    center_x =
                        (float)(aFocusimage.ParentList.Center.X - aCropRect.Location.X) / aSubSampleFactor;
                    center_y =
                         (float)(aFocusimage.ParentList.Center.Y - aCropRect.Location.Y) / aSubSampleFactor;


                }
                else
                {
                    center_x =
                        (float)(aFocusimage.Center.X - aCropRect.Location.X) / aSubSampleFactor;
                    center_y =
                        (float)(aFocusimage.Center.Y - aCropRect.Location.Y) / aSubSampleFactor;

                }
                // Same 10-pixel border exclusion as in MeasureFocusRing.
                bool bSkipBadRegion = true;
                bool isBadRegion = false;
                int paddBadRegionWidth = 10;
                int paddBadRegionLeft = paddBadRegionWidth;
                int paddBadRegionRight = width - paddBadRegionWidth;
                int paddBadRegionTop = paddBadRegionWidth;
                int paddBadRegionBottom = height - paddBadRegionWidth;

                float fbin;
                int br =0;
                //Iterate over the total image. Very fast because the image are small
                for (int row = 0; row < height; row++)
                {
                    // Squared vertical distance, computed once per row.
                    fbin = (center_y - row) * (center_y - row);
                    for (int col = 0; col < width; col++, imageIter++)
                    {
                            if (bSkipBadRegion)
                            {
                                if (col < paddBadRegionLeft || col > paddBadRegionRight || row < paddBadRegionTop || row > paddBadRegionBottom)
                                {
                                    isBadRegion = true;
                                }
                                else
                                {
                                    isBadRegion = false;
                                }

                            }
                            if (!isBadRegion)
                            {
                                // Scales the measure-image distance back to full-resolution pixels
                                // to compare with RadiusDeltaArray, then truncates, e.g. 70.6 with
                                // factor 4 gives 282.
                                int dst = (int)((float)Math.Sqrt((center_x - col) * (center_x - col) + fbin) * aSubSampleFactor);
                                // Linear search for the first boundary at or above the distance:
                                // 282 gives index 1 (350), exactly 250 gives index 0, anything
                                // past 1650 keeps the last index.
                                br = br_maxind;
                                for (int i = 0;i<aFocusimage.ParentList.RadiusDeltaArray.Length;i++ )
                                {
                                    if (aFocusimage.ParentList.RadiusDeltaArray[i] >= dst)
                                    {
                                        br = i;
                                        break;
                                    }
                                }


                                br = br > br_maxind ? br_maxind : br; 

                                // do sum at ring and count the number of pixels
                                aFocusimage.RingPointCount[br]++;
                                // Sum and count together give the band's mean focus, which
                                // AssembleFocusImage computes as sum divided by count.
                                aFocusimage.RingPointFocusValue[br] += *imageIter;
                               
                                // The maximum is tracked too, though the from-home path of
                                // AssembleFocusImage ranks by the mean.
                                if (binFocusMetricIter[br] < *imageIter)
                                {
                                    binFocusMetricIter[br] = *imageIter;
                                }
                            }
                    }
                }
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.message, "Finished max focus ring from home");
        }


        /// <summary>
        /// Draws bright cross. Uncalibrated
        /// </summary>
        public unsafe static void AddCenterMark(Bitmap aBitmap, Vector2D aCenter)
        {
            // Draws a cross of two crossing bars, each 29 pixels long and 5 thick, centered on
            // aCenter. The center is first pulled inward so a full arm fits.
            int width = aBitmap.Width;
            int height = aBitmap.Height;

            int center_x = (int)aCenter.X;
            int center_y = (int)aCenter.Y;

            //From outside
            int radius = 14;
            //From center
            int lineWidth = 2;

            //Force in range
            center_x = Math.Min(center_x, width - radius - 1);
            // Clamps the center so a 14-pixel arm stays inside, e.g. width 100 restricts x to 15
            // through 85.
            center_x = Math.Max(center_x, (radius + 1));
            center_y = Math.Min(center_y, height - radius - 1);
            center_y = Math.Max(center_y, (radius + 1));


            //Lock 24bit bitmap
            System.Drawing.Imaging.BitmapData bitmapData = aBitmap.LockBits(
                new Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            //Iterators
            unsafe
            {
                // The locked data is laid out 24 bits per pixel, three bytes per pixel in blue,
                // green, red order, with each row Stride bytes apart.
                byte* rgbIter = (byte*)bitmapData.Scan0.ToPointer();
                int step = bitmapData.Stride;
                // Two bytes are taken off the buffer length so that writing index, index + 1 and
                // index + 2 never passes the end; Math.Abs covers a negative stride.
                int maxIndex = Math.Abs(step * height) - 2;//It increases with three
                // vertIndex steps col along x and row along y, giving a 29 by 5 horizontal bar;
                // horIndex swaps the two roles, giving the 5 by 29 vertical bar.
                for (int row = -lineWidth; row <= lineWidth; row++)
                {
                    for (int col = -radius; col <= radius; col++)
                    {
                        int vertIndex = center_x * 3 + center_y * step + col * 3 + row * step;
                        int horIndex = center_x * 3 + center_y * step + col * step + row * 3;
                        // This compares the linear byte index with the buffer size, which keeps
                        // every write inside the locked memory.
                        if (vertIndex >= 0 && vertIndex < maxIndex)
                        {
                            // Bytes are blue, green, red, so setting the first to 255 and the
                            // others to 0 makes the cross pure blue.
                            rgbIter[vertIndex + 2] = 0;
                            rgbIter[vertIndex + 1] = 0;
                            rgbIter[vertIndex] = 255;
                        }
                        if (horIndex >= 0 && horIndex < maxIndex)
                        {
                            rgbIter[horIndex + 2] = 0;
                            rgbIter[horIndex + 1] = 0;
                            rgbIter[horIndex] = 255;
                        }
                    }
                }

            }

            // Unlocking copies the written bytes back into the bitmap.
            aBitmap.UnlockBits(bitmapData);

        }

        /// <summary>
        /// Returns the support of all of the FocusImages' bounding boxes
        /// </summary>
        public Rectangle GetMinSupportAll()
        {
            // Unions the bounding boxes of all images, skipping empty ones. The first non-empty
            // box seeds the result, so an empty start rectangle at the origin is never merged in.
            // With no non-empty boxes the result is an empty Rectangle. Example: (0,0,10,10) and
            // (5,5,10,10) give (0,0,15,15).
            int numImages = Images.Count;
            Rectangle minSupport = new Rectangle();
            bool first = true;
            for (int imageIndex = 0; imageIndex < numImages; imageIndex++)
            {
                FocusImage tempImage = Images[imageIndex];
                if (!tempImage.BoundingBox.IsEmpty)
                {
                    if (first)
                    {
                        minSupport = tempImage.BoundingBox;
                        first = false;
                    }
                    else
                    {
                        minSupport = Rectangle.Union(minSupport, tempImage.BoundingBox);
                    }
                }
            }


            return minSupport;
        }



        /// <summary>
        /// Creates a new Bitmap made of the highest FocusImage bin pixels
        /// </summary>
        public unsafe static void AssembleFocusImage(FocusImageList aFocusimages, bool useGloableCenter, int subSampleFactor  )

        {

            // Works in two phases. It first picks the best image for every ring and stores the
            // picks in BestCircleIndex and MaxFocusValue. It then builds a 24-bit bitmap by
            // copying each pixel from the image that won that pixel's ring, and publishes it as
            // StackedImage. All images are assumed to share the first image's size. With the
            // global center the canvas matches that size; otherwise it is enlarged so every image
            // can be shifted to line up its center.
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.message, "Starting AssembleFocusImage");
            int numImages = aFocusimages.Images.Count;
            int numDisBins = aFocusimages.MaxBinIndex + 1;
            // from home mode, get sum/number of pixel for each ring.
            if (aFocusimages.StackFromHome)
            {
                // In from-home mode the ring count comes from the boundary array rather than
                // MaxBinIndex.
                numDisBins = aFocusimages.RadiusDeltaArray.Length;
            }


            //First off we should determine which image will provide the best focus at a given radial postion
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.message, "Starting highest focus value for each circle");
            // All three arrays start at zero. An image wins a ring only by strictly beating both
            // zero and every earlier image, so ties go to the earlier image and a ring where every
            // value is zero goes to image 0.
            int[] trackBestCircleIndex = new int[numDisBins];
            float[] trackMaxFocusValue = new float[numDisBins];
            float[] trackMaxFocusMean = new float[numDisBins];

            // Find which image has the highest focus metric for each ring position
            if (!aFocusimages.StackFromHome)
            {
                for (int imageInd = 0; imageInd < numImages; imageInd++)
                {
                    FocusImage tempImage = aFocusimages.Images[imageInd];
                    for (int peakInd = 0; peakInd < numDisBins; peakInd++)
                    {
                        // Example: ring 2 values 0.4, 0.7, 0.7 for images 0, 1, 2 give
                        // trackBestCircleIndex[2] = 1.
                        if (tempImage.FocusMaxBins[peakInd] > trackMaxFocusValue[peakInd])
                        {
                            trackMaxFocusValue[peakInd] = tempImage.FocusMaxBins[peakInd];
                            trackBestCircleIndex[peakInd] = imageInd;
                        }
                    }
                }
            }
            else
            {
                    for (int imageInd = 0; imageInd < numImages; imageInd++)
                    {
                        FocusImage tempImage = aFocusimages.Images[imageInd];
                        for (int peakInd = 0; peakInd < numDisBins; peakInd++)
                        {
                            // A ring with no counted pixels yields 0 / 0 = NaN, and NaN never
                            // compares greater, so that image cannot win that ring.
                            float testMean = tempImage.RingPointFocusValue[peakInd] / tempImage.RingPointCount[peakInd];
                            if (testMean > trackMaxFocusMean[peakInd])
                            {
                                trackMaxFocusMean[peakInd] = testMean;
                                trackBestCircleIndex[peakInd] = imageInd;
                            }
                        }
                    }
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.message, "Finished highest focus value for each circle");
            // In from-home mode MaxFocusValue stays all zeros, since only means were tracked.
            aFocusimages.BestCircleIndex = trackBestCircleIndex;
            aFocusimages.MaxFocusValue = trackMaxFocusValue;
            //We want the maximum height and width of the image.
            int tWidth = aFocusimages.Images[0].Image.Width;
            int tHeight = aFocusimages.Images[0].Image.Height;
            Bitmap tStackedImage = null;
            Vector2D origin = Vector2D.Empty;
            int width, height;
            if (useGloableCenter)
            {
                // With a shared center all images are already aligned, so the canvas is the same
                // size as the inputs.
                width = aFocusimages.Images[0].Image.Width;
                height = aFocusimages.Images[0].Image.Height;
                tStackedImage = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            }
            else
            {
                //Determine how to translate the offset better
                float maxCol = Single.MinValue;
                // Tracks the smallest and largest center coordinates over all images; their spread
                // is how far the images are offset from each other.
                float maxRow = Single.MinValue;
                float minCol = Single.MaxValue;
                float minRow = Single.MaxValue;

                //Determine the extents of the images we have
                for (int i = 0; i < numImages; i++)
                {
                    FocusImage tempImage = aFocusimages.Images[i];
                    float tMax_col = tempImage.Center.X;
                    float tMax_row = tempImage.Center.Y;

                    if (tMax_col > maxCol)
                    {
                        maxCol = tMax_col;
                    }
                    if (tMax_row > maxRow)
                    {
                        maxRow = tMax_row;
                    }
                    if (tMax_col < minCol)
                    {
                        minCol = tMax_col;
                    }
                    if (tMax_row < minRow)
                    {
                        minRow = tMax_row;
                    }


                }
                // Every image is shifted so its center lands on this point, e.g. centers at x 100
                // and 130 give origin x 130, and the first image moves right by 30.
                origin = new Vector2D(maxCol, maxRow);


                // The canvas grows by the spread of the centers, e.g. width 640 with centers at x
                // 100 to 130 gives 670.
                int tWide = (int)Math.Ceiling(tWidth + (maxCol - minCol));
                int tHigh = (int)Math.Ceiling(tHeight + (maxRow - minRow));

                width = tWide;
                height = tHigh;

                tStackedImage = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            }
            //Lock it for fast iteration.
            System.Drawing.Imaging.BitmapData stackedImageData = tStackedImage.LockBits(
                new Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            IntPtr scan0 = stackedImageData.Scan0;
            byte* stackedIter = (byte*)scan0.ToPointer();

            //Lock the inout ones for fast iteration
            byte*[] rgbIters = new byte*[numImages];
            // All inputs are locked read-only at once, and each gets its own byte pointer into its
            // pixel data.
            System.Drawing.Imaging.BitmapData[] rgbData = new System.Drawing.Imaging.BitmapData[numImages];

            for (int imageInd = 0; imageInd < numImages; imageInd++)
            {
                FocusImage tempImage = aFocusimages.Images[imageInd];
                rgbData[imageInd] = tempImage.Image.LockBits(new Rectangle(0, 0, tWidth, tHeight),
                                System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                // Each pointer is then advanced in step with the loops below so it always sits on
                // the current input pixel.
                rgbIters[imageInd] = (byte*)((rgbData[imageInd].Scan0.ToPointer()));
            }


            //Iterate
            int skip_in = rgbData[0].Stride - tWidth * 3;
            // Stride rounds each row up to a multiple of 4 bytes; these are the leftover bytes to
            // jump at a row end, e.g. width 101 gives 303 data bytes, stride 304 and a skip of 1.
            // skip_in is taken from the first image alone.
            int skip_out = stackedImageData.Stride - width * 3;
            int radius_delta = aFocusimages.RadiusDelta;
            int max_index = aFocusimages.MaxBinIndex;

            //Center of the rings
            float center_x = (float)aFocusimages.Center.X;
            // In global mode the ring center is the list's Center, in input pixel coordinates;
            // per-image mode replaces it with each image's own center.
            float center_y = (float)aFocusimages.Center.Y;
            float radius;

            int trackCircleInd = 0;
            if (useGloableCenter)
            {
                // In global mode canvas and inputs have the same size, so one pass walks them
                // together pixel by pixel.
                for (int row = 0; row < height; row++)
                {
                    float dis_mid_row = (center_y - row) * (center_y - row);
                    for (int col = 0; col < width; col++)
                    {
                        float dis_mid_col = (center_x - col) * (center_x - col);
                        radius = (float)Math.Sqrt(dis_mid_row + dis_mid_col);
                        int focusInd = 0;
                        if (!aFocusimages.StackFromHome)
                        {
                            // Integer band from the full-resolution radius, e.g. radius 437 with
                            // delta 100 gives ring 4, clamped to MaxBinIndex.
                            trackCircleInd = (int)radius / radius_delta;
                            trackCircleInd = trackCircleInd > max_index ? max_index : trackCircleInd;

                            focusInd = trackBestCircleIndex[trackCircleInd];
                        }
                        else
                        {
                            // Same boundary search as MeasureFocusRingFromHome, here on the
                            // unrounded radius, followed by a clamp to MaxBinIndex.
                            trackCircleInd = aFocusimages.RadiusDeltaArray.Length - 1;
                            for (int i = 0; i < aFocusimages.RadiusDeltaArray.Length; i++)
                            {
                                if (aFocusimages.RadiusDeltaArray[i] >= radius)
                                {
                                    trackCircleInd = i;
                                    break;
                                }
                            }
                            trackCircleInd = trackCircleInd > max_index ? max_index : trackCircleInd;
                            focusInd = trackBestCircleIndex[trackCircleInd];
                        }

                        //Paste in the uppermost color
                        byte* rgbIter = (rgbIters[focusInd]);
                        // Copies the three colour bytes of the winning image's pixel to the
                        // canvas.
                        stackedIter[0] = *rgbIter++;
                        stackedIter[1] = *rgbIter++;
                        stackedIter[2] = *rgbIter;

                        //Move up the color iterators
                        for (int colITer = 0; colITer < rgbIters.Length; colITer++)
                        {
                            rgbIters[colITer] += 3;
                        }

                        stackedIter += 3;

                    }
                    // Skips row padding on the canvas and on each input so the next row starts at
                    // the right byte.
                    stackedIter += skip_out;
                    for (int colITer = 0; colITer < rgbIters.Length; colITer++)
                    {
                        rgbIters[colITer] += skip_in;
                    }
                }
            }
            else
            {
                // recalculate the center coord
                float thisRow = (float)Math.Round(origin.X);
                // thisRow holds the rounded origin x and thisCol the rounded y; they are the
                // column and row targets on the canvas.
                float thisCol = (float)Math.Round(origin.Y);

                int offsetCol =0;
                int offsetRow =0;
                // Each image is walked over its own pixels with rings measured from its own
                // center. A pixel is written only where that image won the ring, so later images
                // overwrite earlier ones wherever both write to the same canvas spot.
                for (int imageInd = 0; imageInd < numImages; imageInd++)
                {
                    FocusImage tempImage = aFocusimages.Images[imageInd];
                    
                    center_x = (float)(Math.Round(tempImage.Center.X));
                    center_y = (float)(Math.Round(tempImage.Center.Y));
                    // Shift from image to canvas, e.g. origin x 130 and center x 100 give
                    // offsetCol 30, so image column 0 lands on canvas column 30.
                    offsetCol = (int)Math.Floor(thisRow - center_x) ;
                  offsetRow =   (int)Math.Floor(thisCol - center_y);

                    // The canvas pointer is reset for each image and never advanced, because every
                    // write address is computed from the offsets.
                    stackedIter = (byte*)scan0.ToPointer();
                    for (int row = 0; row < tHeight; row++)
                    {
                        float dis_mid_row = (center_y - row) * (center_y - row);
                        // The column offset restarts at the left edge on every row.
                        offsetCol = (int)Math.Floor(thisRow - center_x );

                        // Rows that would fall outside the canvas are clamped to its first or last
                        // row.
                        if (offsetRow >= height)
                        {
                            offsetRow = height - 1;
                        }
                        else
                        {
                            if (offsetRow < 0)
                            {
                                offsetRow = 0;
                            }
                        }

                        for (int col = 0; col < tWidth; col++)
                        {
                            float dis_mid_col = (center_x - col) * (center_x - col);

                            radius = (float)Math.Sqrt(dis_mid_row + dis_mid_col);
                            int focusInd=0;
                            if (!aFocusimages.StackFromHome)
                            {
                                trackCircleInd = (int)radius / radius_delta;
                                trackCircleInd = trackCircleInd > max_index ? max_index : trackCircleInd;
                            }
                            else
                            {
                                trackCircleInd = aFocusimages.RadiusDeltaArray.Length - 1;
                                for (int i = 0; i < aFocusimages.RadiusDeltaArray.Length; i++)
                                {
                                    if (aFocusimages.RadiusDeltaArray[i] >= radius)
                                    {
                                        trackCircleInd = i;
                                        break;
                                    }
                                }
                                trackCircleInd = trackCircleInd > max_index ? max_index : trackCircleInd;
                            }

                            focusInd = trackBestCircleIndex[trackCircleInd];

                            // Canvas pixels that no image writes keep their existing contents.
                            if (focusInd == imageInd)
                            {
                                //Adjust the path iterator
                                if (offsetCol >= width)
                                {
                                    offsetCol = width - 1;
                                }
                                else
                                {
                                    if (offsetCol < 0)
                                    {
                                        offsetCol = 0;
                                    }
                                }

                                //Paste in the uppermost color
                                byte* rgbIter = (rgbIters[focusInd]);

                                // Canvas address is start + row × stride + column × 3.
                                byte* stackedIterToStore = stackedIter + offsetRow * stackedImageData.Stride + offsetCol * 3;
                                *stackedIterToStore = *rgbIter;
                                stackedIterToStore[1] = rgbIter[1];
                                stackedIterToStore[2] = rgbIter[2];
                            }

                            //Move up the color iterator of this image
                            rgbIters[imageInd] += 3;

                            // The column offset advances for every input column, written or not,
                            // to stay aligned with col.
                            offsetCol ++;

                        }
                        // Skips input row padding; only this image's pointer moves in per-image
                        // mode.
                        rgbIters[imageInd] += skip_in;
                        // The next input row lands on the next canvas row.
                        offsetRow ++;
                    }
                    
                }
            }
            //UNlock it
            tStackedImage.UnlockBits(stackedImageData);
            // Inputs are unlocked only after the canvas, once no pointer into them is still used.
            for (int imageInd = 0; imageInd < numImages; imageInd++)
            {
                aFocusimages.Images[imageInd].Image.UnlockBits(rgbData[imageInd]);
            }


            // Publishes the composite on the list; the caller reads it from StackedImage.
            aFocusimages.StackedImage = tStackedImage;
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.message, "Finished AssembleFocusImage");


        }

        public override string ToString()
        {
            // Builds a multi-line summary: one line per image, then the ring settings. The ring
            // picks and composite size appear only after AssembleFocusImage has set them.
            string returnStr = Environment.NewLine;
            if (images != null)
            {
                foreach (FocusImage image in images)
                {
                    returnStr += " " + image + Environment.NewLine;
                }
            }
            else
            {
                returnStr += " no images";
            }
            returnStr += " MaxBinIndex: " + MaxBinIndex;
            returnStr += " RadiusDelta: " + RadiusDelta;
            if (BestCircleIndex != null)
            {
                returnStr += " BestCircleIndex: " + BestCircleIndex.ToNiceIndexedString();
            }
            if (MaxFocusValue != null)
            {
                returnStr += " MaxFocusValue: " + MaxFocusValue.ToNiceIndexedString();
            }
            if (StackedImage != null)
            {
                returnStr += " StackedImage: [" + StackedImage.Width + "x" + StackedImage.Height + "]";
            }
            // An empty center is reported as "empty" rather than printed as coordinates.
            if (!Vector2D.IsEmpty(Center))
            {
                returnStr += " Center: " + Center;
            }
            else returnStr += " Center: empty";

            return returnStr;
        }
        #endregion
    }
}
