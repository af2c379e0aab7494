/*
 * Builds an all-in-focus image from a stack of bitmaps: it splits each image into concentric rings
 * around a centre and takes every ring from the image that is sharpest there. AddFocusImage adds
 * bitmaps, sizes each image's ring arrays from MaxBinIndex and links each image back to the list.
 * A caller then runs MeasureFocusRingFromHome (or MeasureFocusRing) once per image over a float
 * focus-measure map, filling that image's per-ring maximum, count and sum;
 * MeasureFocusRingFromHome also rewrites the shared RadiusDeltaArray. AssembleFocusImage then
 * compares per-ring means across images and copies pixels into StackedImage, either around the
 * list's Center or by aligning each image's own centre.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using ElbeRen;
using ElbeRen.Geometry;
using LanviZa.Log;
using LanviZa.Resources.Log;
using Point = System.Drawing.Point;
using CommonExtensions = ElbeRen.CommonExtensions;

namespace LanviZa.Stacking
{
    public class FocusImageList : IDisposable
    {
        private List<FocusImage> images = new List<FocusImage>();

        /// <summary>
        /// Ring width in full-resolution pixels, used only by MeasureFocusRing, which divides it by
        /// the subsample factor: 100 at factor 2 gives 50-pixel rings.
        /// </summary>
        public int RadiusDelta = 100;
        /// <summary>
        /// Outer ring radii, searched in order for the first one that reaches a pixel's distance.
        /// MeasureFocusRingFromHome replaces these defaults with evenly spaced radii.
        /// </summary>
        public int[] RadiusDeltaArray = new[] { 250, 350, 450, 550, 800, 1050, 1150, 1250, 1350, 1650 };
        public int[] SliceImage = new[] { 2, 1, 0 };

        /// <summary>
        /// Evaluates to 11, because static fields are initialised before instance fields and
        /// totalRings is already 12 by then. Every per-ring array therefore has 12 slots.
        /// </summary>
        public int MaxBinIndex = totalRings - 1;

        private static int splitCount = 10; //these include the 0'th bin image
        /// <summary>
        /// Two rings beyond the ten that span half the crop width reach further toward the corners;
        /// anything further out falls into the last bin.
        /// </summary>
        private static int totalRings = splitCount + 2; //these include the 0'th bin image

        Vector2D center = Vector2D.Empty;


        /// <summary>
        /// Shared centre in full-resolution image coordinates, used whenever useGloableCenter is
        /// true.
        /// </summary>
        public Vector2D Center
        {
            get { return center; }
            set { center = value; }
        }

        /// <summary>
        /// Assigned only when AssembleFocusImage runs to the end without cancellation.
        /// </summary>
        public Bitmap StackedImage;


        public List<FocusImage> Images
        {
            get { return images; }
        }

        /// <summary>
        /// used to store which image holds the maximum for each individual radius
        /// </summary>
        private int[] BestCircleIndex;

        /// <summary>
        /// used to hold the maximum value at each radius among the images
        /// </summary>
        private float[] MaxFocusValue;

        public FocusImageList()
        {
        }

        /// <summary>
        /// Stores the given centre on the new entry, which is used when images are stacked around
        /// their own centres rather than the list's.
        /// </summary>
        public void AddFocusImage(Bitmap anImage, Vector2D aCenter)
        {
            FocusImage anImg = new FocusImage(anImage, aCenter);

            // Each of the three per-ring arrays gets MaxBinIndex + 1 zeroed slots, so measurement
            // starts from empty bins.
            anImg.FocusMaxBins = new float[MaxBinIndex + 1];

            anImg.RingPointCount = new float[MaxBinIndex + 1];

            anImg.RingPointFocusValue = new float[MaxBinIndex + 1];

            anImg.ParentList = this;
            images.Add(anImg);
        }

        /// <summary>
        /// Returns null and adds nothing when the bitmap is null. Otherwise it returns the new
        /// entry so the caller can set its centre later.
        /// </summary>
        public FocusImage AddFocusImage(Bitmap anImage)
        {
            if (anImage == null)
            {
                return null;
            }
            FocusImage anImg = new FocusImage(anImage);
            anImg.FocusMaxBins = new float[MaxBinIndex + 1];
            anImg.RingPointCount = new float[MaxBinIndex + 1];
            anImg.RingPointFocusValue = new float[MaxBinIndex + 1];
            anImg.ParentList = this;
            images.Add(anImg);
            return anImg;
        }

        /// <summary>
        /// Records, for each ring, the largest focus value in the map, with ring = floor(distance /
        /// ring width) and both measured in subsampled pixels. Example: RadiusDelta 100 at
        /// subsample 2 gives 50-pixel rings, so a pixel 130 from the centre lands in bin 2, and
        /// anything past the eleventh ring is clamped into bin 11. Bins are only ever raised, so
        /// repeated calls on the same image accumulate maxima.
        /// </summary>
        public static unsafe void MeasureFocusRing(FloatImage aFocusMeasureImage, FocusImage aFocusimage,
            bool useGloableCenter, int aSubSampleFactor, Rectangle aCropRect)
        {
            // Pinning both arrays lets the loops walk the map with one pointer, one float per
            // pixel in row-major order.
            fixed (float* srcPtrInit = aFocusMeasureImage.ImageData, dstPtrInit = aFocusimage.FocusMaxBins)
            {
                float* srcPtr = srcPtrInit;
                float* dstPtr = dstPtrInit;

                int width = aFocusMeasureImage.Width;
                int height = aFocusMeasureImage.Height;

                int minWidth = aFocusimage.ParentList.RadiusDelta / aSubSampleFactor;
                int maxBinIndex = aFocusimage.ParentList.MaxBinIndex;

                float dySquared;
                float centerX;
                float centerY;

                // Multiplying by this reciprocal replaces a division for every pixel.
                float minWidthFactor = 1.0f / minWidth;


                if (useGloableCenter)
                {
                    // Both centre coordinates are shifted into the cropped, subsampled image.
                    centerX = (aFocusimage.ParentList.Center.X - aCropRect.Location.X) / aSubSampleFactor;
                    centerY = (aFocusimage.ParentList.Center.Y - aCropRect.Location.Y) / aSubSampleFactor;
                }
                else
                {
                    // The image's own centre, mapped the same way into the cropped, subsampled
                    // map.
                    centerX = (aFocusimage.Center.X - aCropRect.Location.X) / aSubSampleFactor;
                    centerY = (aFocusimage.Center.Y - aCropRect.Location.Y) / aSubSampleFactor;
                }

                bool useBounding = true;
                bool checkBounding = false;

                // Pixels within 10 of the map edge are skipped. Because the test uses maxX = width
                // - 10 with a strict comparison, column width - 10 is still measured.
                int borderPixels = 10;

                int minX = borderPixels;
                int maxX = width - borderPixels;

                int minY = borderPixels;
                int maxY = height - borderPixels;

                int index = 0;

                for (int y = 0; y < height; y++)
                {
                    dySquared = ((centerY - y) * (centerY - y));

                    for (int x = 0; x < width; x++)
                    {
                        // useBounding is always true here, so checkBounding is recomputed for
                        // every pixel.
                        if (useBounding)
                        {
                            if ((x < minX) || (x > maxX) || (y < minY) || (y > maxY))
                            {
                                checkBounding = true;
                            }
                            else
                            {
                                checkBounding = false;
                            }
                        }

                        if (checkBounding == false)
                        {
                            //distance between pixel and center
                            index = (int)Math.Floor((float)Math.Sqrt((centerX - x) * (centerX - x) + dySquared) * minWidthFactor);

                            // Distances beyond the last ring all fall into the outermost bin.
                            index = index > maxBinIndex ? maxBinIndex : index;


                            if (dstPtr[index] < *srcPtr)
                            {
                                dstPtr[index] = *srcPtr;
                            }
                        }
                        // The source pointer advances for every pixel, skipped or not, so it stays
                        // in step with x and y.
                        srcPtr++;
                    }
                }
            }
        }


        /// <summary>
        /// Works like MeasureFocusRing, but ring radii come from the crop width and distances are
        /// scaled back to full-resolution pixels. It also counts pixels and sums focus values per
        /// ring, which AssembleFocusImage needs for ring means. Cancellation is checked before
        /// starting, per row and per pixel, and simply returns, leaving this image's bins partly
        /// filled.
        /// </summary>
        public static unsafe void MeasureFocusRingFromHome(FloatImage aFocusMeasureImage, FocusImage aFocusimage,
            bool useGloableCenter, int aSubSampleFactor, Rectangle aCropRect, System.Threading.CancellationTokenSource cancelToken)
        {
            if (cancelToken != null && cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                    "FocusImageList.MeasureFocusRingFromHome cancelled", "MeasureFocusRingFromHome");
                return;
            }

            fixed (float* srcPtrInit = aFocusMeasureImage.ImageData, dstPtrInit = aFocusimage.FocusMaxBins)
            {
                float* srcPtr = srcPtrInit;
                float* dstPtr = dstPtrInit;

                int width = aFocusMeasureImage.Width;
                int height = aFocusMeasureImage.Height;

                // Ten rings span half the crop width, so a 1000-pixel-wide crop gives a ring
                // radius of 50.
                float delta = ((float) aCropRect.Width/2)/splitCount; //radius of a single ring

                List<int> rArray = new List<int>();

                //evenly spaced rings
                for (int i = 1; i <= totalRings; i++)
                {
                    // Radii are truncated to int: a delta of 50 gives 50, 100, ..., 600 for the 12
                    // rings.
                    rArray.Add((int)(delta*i));
                }


                // Written into the shared list, so every call replaces the radii seen by all
                // images and by AssembleFocusImage; the crop width of the last call decides them.
                aFocusimage.ParentList.RadiusDeltaArray = rArray.ToArray();
                // 11 for the 12 computed radii.
                int maxBinIndex = aFocusimage.ParentList.RadiusDeltaArray.Length - 1;

                float dySquared;
                float centerX;
                float centerY;


                if (useGloableCenter)
                {
                    centerX = (aFocusimage.ParentList.Center.X - aCropRect.Location.X) / aSubSampleFactor;
                    centerY = (aFocusimage.ParentList.Center.Y - aCropRect.Location.Y) / aSubSampleFactor;
                }
                else
                {
                    centerX = (aFocusimage.Center.X - aCropRect.Location.X) / aSubSampleFactor;
                    centerY = (aFocusimage.Center.Y - aCropRect.Location.Y) / aSubSampleFactor;
                }

                bool useBounding = true;
                bool checkBounding = false;

                int borderPixels = 10;

                int minX = borderPixels;
                int maxX = width - borderPixels;

                int minY = borderPixels;
                int maxY = height - borderPixels;

                int index = 0;

                for (int y = 0; y < height; y++)
                {
                    if (cancelToken != null && cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                            "FocusImageList.MeasureFocusRingFromHome cancelled", "MeasureFocusRingFromHome");
                        return;
                    }

                    dySquared = ((centerY - y)*(centerY - y));

                    for (int x = 0; x < width; x++)
                    {
                        if (cancelToken != null && cancelToken.IsCancellationRequested)
                        {
                            MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                                "FocusImageList.MeasureFocusRingFromHome cancelled", "MeasureFocusRingFromHome");
                            return;
                        }

                        if (useBounding)
                        {
                            if ((x < minX) || (x > maxX) || (y < minY) || (y > maxY))
                            {
                                checkBounding = true;
                            }
                            else
                            {
                                checkBounding = false;
                            }
                        }

                        // The pixel's distance in subsampled pixels is multiplied by the subsample
                        // factor and truncated, so it matches the full-resolution radii. Example:
                        // 60 subsampled pixels at factor 2 is 120, and radii 50, 100, 150 pick bin
                        // 2.
                        if (checkBounding == false)
                        {
                            //distance between pixel and center
                            int distance = (int)((float)Math.Sqrt((centerX - x)*(centerX - x) + dySquared) * aSubSampleFactor);

                            index = maxBinIndex;
                            for (int j = 0;
                                j < aFocusimage.ParentList.RadiusDeltaArray.Length;
                                j++)
                            {
                                // First ring whose outer radius reaches the distance; when none
                                // does, index stays at the outermost bin.
                                if (aFocusimage.ParentList.RadiusDeltaArray[j] >= distance)
                                {
                                    index = j;
                                    break;
                                }
                            }

                            index = index > maxBinIndex ? maxBinIndex : index;

                            // Count and sum let AssembleFocusImage rank images by mean focus per
                            // ring rather than by a single peak value.
                            aFocusimage.RingPointCount[index]++;
                            aFocusimage.RingPointFocusValue[index] += *srcPtr;

                            if (dstPtr[index] < *srcPtr)
                            {
                                dstPtr[index] = *srcPtr;
                            }
                        }

                        srcPtr++;
                    }
                }
            }
        }

        /// <summary>
        /// Draws a cross 29 pixels long and 5 pixels thick on the bitmap at the given centre,
        /// locking it as 24bpp. The cross is moved inward if needed so both arms stay inside the
        /// image.
        /// </summary>
        public unsafe static void AddCenterMark(Bitmap aBitmap, Vector2D aCenter, System.Threading.CancellationTokenSource cancelToken)
        {
            if (cancelToken != null && cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                    "FocusImageList.AddCenterMark cancelled", "AddCenterMark");
                return;
            }

            int width = aBitmap.Width;
            int height = aBitmap.Height;

            // Truncates the centre to whole pixels.
            int X = (int)aCenter.X;
            int Y = (int)aCenter.Y;

            int distanceToMark = 14;
            int LineThicknessOnEachSide = 2; //draws a line of this thickness in each direction e.g. -2,-1,0,1,2

            //keep the cross hairs inside the image, so that no array out of bounds is hit
            X = Math.Min(X, width - distanceToMark - 1);
            // Example: a width of 100 clamps X into 15..85, so the centre and its 14-pixel arms on
            // each side fit inside the image.
            X = Math.Max(X, distanceToMark + 1);

            Y = Math.Min(Y, height - distanceToMark - 1);
            Y = Math.Max(Y, distanceToMark + 1);

            // Read and write: only the cross is drawn, the rest of the image must stay as it is.
            BitmapData data = aBitmap.LockBits(
               new Rectangle(0, 0, width, height),
               ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            byte* dstPtr;
            dstPtr = (byte*)data.Scan0.ToPointer();

            int stride = data.Stride;

            // Minus 2 so that writing bytes offset+0 to offset+2 stays inside the locked buffer;
            // Abs keeps the bound positive if the stride is negative.
            int ImagetotalBytes = Math.Abs(stride * height) - 2;

            // a runs across the line thickness, and y runs along the arm length.
            for (int a = -LineThicknessOnEachSide; a <= LineThicknessOnEachSide; a++)
            {
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                        "FocusImageList.AddCenterMark cancelled", "AddCenterMark");
                    // Bits are unlocked before each early return so the bitmap can be locked
                    // again.
                    aBitmap.UnlockBits(data);
                    return;
                }

                for (int y = -distanceToMark; y <= distanceToMark; y++)
                {
                    if (cancelToken != null && cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                            "FocusImageList.AddCenterMark cancelled", "AddCenterMark");
                        aBitmap.UnlockBits(data);
                        return;
                    }

                    // For yes, y steps along a row and a steps across rows, which gives the
                    // horizontal arm; xes swaps these roles and gives the vertical arm.
                    int yes = (X * 3) + (Y * stride) + (y * 3) + (a * stride);
                    int xes = (X * 3) + (Y * stride) + (y * stride) + (a * 3);

                    if ((yes >= 0) && (yes < ImagetotalBytes))
                    {
                        // GDI+ stores 24bpp pixels as blue, green, red, so these writes paint the
                        // pixel pure blue.
                        dstPtr[yes + 2] = 0;
                        dstPtr[yes + 1] = 0;
                        dstPtr[yes + 0] = 255;
                    }

                    if ((xes >= 0) && (xes < ImagetotalBytes))
                    {
                        dstPtr[xes + 2] = 0;
                        dstPtr[xes + 1] = 0;
                        dstPtr[xes + 0] = 255;
                    }
                }
            }

            aBitmap.UnlockBits(data);
        }

        /// <summary>
        /// Union of every image's non-empty BoundingBox. The first non-empty box seeds the result,
        /// so the initial empty Rectangle never stretches the union to the origin. Returns an empty
        /// Rectangle when no image has a box.
        /// </summary>
        public Rectangle GetMinSupportAll()
        {
            int count = Images.Count;
            Rectangle r = new Rectangle();
            bool fresh = true;
            for (int i = 0; i < count; i++)
            {
                FocusImage anImage = Images[i];
                if (anImage.BoundingBox.IsEmpty != true)
                {
                    if (fresh == true)
                    {
                        r = anImage.BoundingBox;
                        fresh = false;
                    }
                    else
                    {
                        r = Rectangle.Union(r, anImage.BoundingBox);
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Cleanup for a cancelled assembly. It unlocks and disposes the half-built stacked bitmap
        /// and unlocks each source that was locked; null entries are ones the locking loop never
        /// reached.
        /// </summary>
        private static void ReleaseAssemblyBitmaps(Bitmap aStacked, BitmapData aStackedData,
            FocusImageList aFocusimages, BitmapData[] aSourceData)
        {
            aStacked.UnlockBits(aStackedData);
            aStacked.Dispose();
            for (int i = 0; i < aSourceData.Length; i++)
            {
                if (aSourceData[i] != null)
                {
                    aFocusimages.Images[i].Image.UnlockBits(aSourceData[i]);
                }
            }
        }

        /// <summary>
        /// For every ring, picks the image with the highest mean focus, then copies each pixel from
        /// the image chosen for that pixel's ring into a new 24bpp bitmap stored in StackedImage.
        /// It reads the first image, so the list must hold at least one image, and all images are
        /// read at the first one's size. Each image needs RingPointCount and RingPointFocusValue
        /// filled by MeasureFocusRingFromHome. Each cancellation point returns without setting
        /// StackedImage and releases any locks taken so far.
        /// </summary>
        public unsafe static void AssembleFocusImage(FocusImageList aFocusimages, bool useGloableCenter, 
            int subSampleFactor, System.Threading.CancellationTokenSource cancelToken)
        {
            if (cancelToken != null && cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                    "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                return;
            }

            int count = aFocusimages.Images.Count;
            int focusSize = aFocusimages.MaxBinIndex + 1;

            // The ring count follows RadiusDeltaArray, which MeasureFocusRingFromHome set to 12
            // radii; this replaces the value just computed from MaxBinIndex.
            focusSize = aFocusimages.RadiusDeltaArray.Length;

            int[] bestCircleIndex = new int[focusSize];
            float[] maxFocusValue = new float[focusSize];
            float[] maxBinValue = new float[focusSize];

            int imageWidth;
            int imageHeight;
            int newImageWidth;
            int newImageHeight;
            Bitmap stackedImage;

            //find the image with the best mean focus value for each ring
            for (int nthImage = 0; nthImage < count; nthImage++)
            {
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                        "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                    return;
                }

                FocusImage anImage = aFocusimages.Images[nthImage];

                //go along all the rings
                for (int i = 0; i < focusSize; i++)
                {
                    if (cancelToken != null && cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                            "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                        return;
                    }

                    // Mean focus of ring i in this image.
                    float curValue = anImage.RingPointFocusValue[i]/anImage.RingPointCount[i];

                    // maxBinValue starts at 0, so only a positive mean can win, and a ring that no
                    // image wins stays with image 0. Ties keep the earlier image.
                    if (curValue > maxBinValue[i])
                    {
                        maxBinValue[i] = curValue;
                        bestCircleIndex[i] = nthImage;
                    }
                }
            }

            if (cancelToken != null && cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                    "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                return;
            }

            // Kept on the list so that ToString can report them.
            aFocusimages.BestCircleIndex = bestCircleIndex;
            aFocusimages.MaxFocusValue = maxFocusValue;

            // Every source is locked and read using the first image's width and height.
            imageWidth = aFocusimages.Images[0].Image.Width;
            imageHeight = aFocusimages.Images[0].Image.Height;

            stackedImage = null;

            Vector2D stackCenter = Vector2D.Empty;
            //create the stacked image
            if (useGloableCenter)
            {
                // Around a shared centre, the output keeps the source size.
                newImageWidth = aFocusimages.Images[0].Image.Width;
                newImageHeight = aFocusimages.Images[0].Image.Height;
                stackedImage = new Bitmap(newImageWidth, newImageHeight, PixelFormat.Format24bppRgb);
            }
            else
            {
                // Bounding box of all image centres; its spread widens the canvas so each image
                // can be shifted until its centre sits on stackCenter.
                float maxX = float.MinValue;
                float maxY = float.MinValue;
                float minX = float.MaxValue;
                float minY = float.MaxValue;

                for (int i = 0; i < count; i++)
                {
                    FocusImage anImage = aFocusimages.Images[i];
                    float x = anImage.Center.X;
                    float y = anImage.Center.Y;
                    if (x > maxX)
                    {
                        maxX = x;
                    }
                    if (y > maxY)
                    {
                        maxY = y;
                    }
                    if (x < minX)
                    {
                        minX = x;
                    }
                    if (y < minY)
                    {
                        minY = y;
                    }
                }

                // Each image is shifted right and down by stackCenter minus its own centre, which
                // is never negative. Example: centres (100, 50) and (104, 48) give a canvas 4
                // wider and 2 taller; the first image starts at x 4, y 0 and the second at x 0, y
                // 2.
                stackCenter = new Vector2D(maxX, maxY);

                newImageWidth = (int)Math.Ceiling((float)(imageWidth + (maxX - minX)));
                newImageHeight = (int)Math.Ceiling((float)(imageHeight + (maxY - minY)));

                stackedImage = new Bitmap(newImageWidth, newImageHeight, PixelFormat.Format24bppRgb);
            }

            if (cancelToken != null && cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                    "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                return;
            }


            // Read and write, so that canvas pixels no image covers keep the new bitmap's black.
            BitmapData dstData = stackedImage.LockBits(
                new Rectangle(0, 0, newImageWidth, newImageHeight),
                ImageLockMode.ReadWrite, stackedImage.PixelFormat);

            IntPtr Scan0 = dstData.Scan0;

            byte* dstPtr = (byte*)Scan0.ToPointer();

            // One read pointer per source. In the shared-centre loop they all advance together, so
            // each points at the same pixel position.
            byte*[] imgPtr = new byte*[count];
            BitmapData[] BitmapDataArray = new BitmapData[count];

            if (cancelToken != null && cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                    "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                ReleaseAssemblyBitmaps(stackedImage, dstData, aFocusimages, BitmapDataArray);
                return;
            }
            //lock all the source images for reading
            for (int i = 0; i < count; i++)
            {
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                        "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                    ReleaseAssemblyBitmaps(stackedImage, dstData, aFocusimages, BitmapDataArray);
                    return;
                }

                FocusImage image = aFocusimages.Images[i];
                // Each source is locked read-only as 24bpp, so it reads as 3 bytes per pixel
                // whatever its stored format.
                BitmapDataArray[i] =
                    image.Image.LockBits(new Rectangle(0, 0, imageWidth, imageHeight),
                        ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                imgPtr[i] = (byte*)BitmapDataArray[i].Scan0.ToPointer();
            }

            // Row padding in bytes. The first image's stride is used for every source, which holds
            // when all sources share size and format.
            int srcOffset = BitmapDataArray[0].Stride - (imageWidth * 3);
            int dstStride = dstData.Stride;
            int dstOffset = dstStride - (newImageWidth*3);

            int maxBinIndex = aFocusimages.MaxBinIndex;


            // The shared centre is used directly in full-resolution pixels because the output has
            // the source size.
            float px = aFocusimages.Center.X;
            float py = aFocusimages.Center.Y;

            int index = 0;
            if (useGloableCenter)
            {
                for (int y = 0; y < newImageHeight; ++y)
                {
                    if (cancelToken != null && cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                            "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                        ReleaseAssemblyBitmaps(stackedImage, dstData, aFocusimages, BitmapDataArray);
                        return;
                    }

                    // Squared vertical distance, computed once per row.
                    float pc = ((py - y)*(py - y));

                    for (int x = 0; x < newImageWidth; ++x)
                    {
                        if (cancelToken != null && cancelToken.IsCancellationRequested)
                        {
                            MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                                "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                            ReleaseAssemblyBitmaps(stackedImage, dstData, aFocusimages, BitmapDataArray);
                            return;
                        }

                        // Same ring search as MeasureFocusRingFromHome but on the untruncated
                        // float distance; pixels beyond the last radius use the outermost ring.
                        float dc = (float) Math.Sqrt(((px - x)*(px - x)) + (pc));
                        index = aFocusimages.RadiusDeltaArray.Length - 1;

                        for (int j = 0;
                            j < aFocusimages.RadiusDeltaArray.Length;
                            j++)
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                                    "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                                ReleaseAssemblyBitmaps(stackedImage, dstData, aFocusimages, BitmapDataArray);
                                return;
                            }

                            if (aFocusimages.RadiusDeltaArray[j] >= dc)
                            {
                                index = j;
                                break;
                            }
                        }

                        index = index > maxBinIndex ? maxBinIndex : index;

                        // Copies the blue, green and red bytes from the winning image at the same
                        // position.
                        int k = bestCircleIndex[index];

                        byte* temp = imgPtr[k];

                        dstPtr[0] = temp[0];
                        dstPtr[1] = temp[1];
                        dstPtr[2] = temp[2];

                        // Every source pointer moves on by one pixel, not just the one that was
                        // read, so all stay aligned with x.
                        for (int c = 0; c < imgPtr.Length; ++c)
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                                    "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                                ReleaseAssemblyBitmaps(stackedImage, dstData, aFocusimages, BitmapDataArray);
                                return;
                            }

                            imgPtr[c] += 3;
                        }
                        // advance destination pixel pointer
                        dstPtr += 3;
                    }

                    // Skips the destination row's padding, then each source's padding.
                    dstPtr += dstOffset;

                    for (int f = 0; f < imgPtr.Length; ++f)
                    {
                        if (cancelToken != null && cancelToken.IsCancellationRequested)
                        {
                            MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                                "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                            ReleaseAssemblyBitmaps(stackedImage, dstData, aFocusimages, BitmapDataArray);
                            return;
                        }

                        imgPtr[f] += srcOffset;
                    }
                }
            }
            else
            {
                // Rounded so each image's shift is a whole number of pixels.
                float px2 = (float)Math.Round(stackCenter.X);
                float py2 = (float)Math.Round(stackCenter.Y);
                int startX = 0;
                int dstX = 0;
                int dstY = 0;
                for (int c = 0; c < count; c++)
                {
                    if (cancelToken != null && cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                            "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                        ReleaseAssemblyBitmaps(stackedImage, dstData, aFocusimages, BitmapDataArray);
                        return;
                    }

                    FocusImage anImage = aFocusimages.Images[c];
                    // Each pixel of image c is placed at its own position plus the shift from the
                    // image's centre to stackCenter.
                    px = (float)Math.Round(anImage.Center.X);
                    py = (float)Math.Round(anImage.Center.Y);
                    startX = (int)Math.Floor(px2 - px);
                    dstY = (int)Math.Floor(py2 - py);
                    // Reset to the canvas start for each image; target positions are computed from
                    // dstX and dstY rather than by advancing dstPtr.
                    dstPtr = (byte*)Scan0.ToPointer();

                    for (int y = 0; y < imageHeight; ++y)
                    {
                        if (cancelToken != null && cancelToken.IsCancellationRequested)
                        {
                            MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                                "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                            ReleaseAssemblyBitmaps(stackedImage, dstData, aFocusimages, BitmapDataArray);
                            return;
                        }

                        // Ring distance is measured from this image's own centre, not from the
                        // stack centre.
                        float pc = ((py - y)*(py - y));

                        dstX = startX;

                        // Rows outside the canvas are clamped onto the first or last canvas row
                        // rather than skipped.
                        if (dstY >= newImageHeight)
                        {
                            dstY = newImageHeight - 1;
                        }
                        else
                        {
                            if (dstY < 0)
                            {
                                dstY = 0;
                            }
                        }

                        for (int x = 0; x < imageWidth; ++x)
                        {
                            if (cancelToken != null && cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                                    "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                                ReleaseAssemblyBitmaps(stackedImage, dstData, aFocusimages, BitmapDataArray);
                                return;
                            }

                            float dc = (float)Math.Sqrt(((px - x) * (px - x)) + (pc));
                            index = aFocusimages.RadiusDeltaArray.Length - 1;

                            for (int j = 0; j < aFocusimages.RadiusDeltaArray.Length; j++)
                            {
                                if (cancelToken != null && cancelToken.IsCancellationRequested)
                                {
                                    MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                                        "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                                    ReleaseAssemblyBitmaps(stackedImage, dstData, aFocusimages, BitmapDataArray);
                                    return;
                                }

                                if (aFocusimages.RadiusDeltaArray[j] >= dc)
                                {
                                    index = j;
                                    break;
                                }
                            }

                            index = index > maxBinIndex ? maxBinIndex : index;

                            int k = bestCircleIndex[index];
                            // Only pixels whose ring chose image c are copied, so each canvas
                            // pixel is written by the image that won its ring.
                            if (k == c)
                            {

                                // Columns are clamped onto the canvas edges the same way as rows.
                                if (dstX >= newImageWidth)
                                {
                                    dstX = newImageWidth - 1;
                                }
                                else
                                {
                                    if (dstX < 0)
                                    {
                                        dstX = 0;
                                    }
                                }
                                byte* pSrcPtr = imgPtr[k];
                                byte* pDstPtr = dstPtr + (dstY*dstStride) + (dstX * 3);

                                pDstPtr[0] = pSrcPtr[0];
                                pDstPtr[1] = pSrcPtr[1];
                                pDstPtr[2] = pSrcPtr[2];
                            }
                            // Only image c's read pointer moves here, because this pass walks only
                            // that image.
                            imgPtr[c] += 3;
                            //increment the destination pointer
                            dstX++;
                        }
                        imgPtr[c] += srcOffset;

                        dstY++;
                    }
                }
            }

            // The result is unlocked before the sources. If cancellation hits during the source
            // unlocks, the remaining sources are still unlocked and the finished bitmap is
            // disposed instead of stored.
            stackedImage.UnlockBits(dstData);
            for (int j = 0; j < count; ++j)
            {
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(typeof (FocusImageList), MessageType.Trace,
                        "FocusImageList.AssembleFocusImage cancelled", "AssembleFocusImage");
                    for (; j < count; ++j)
                    {
                        aFocusimages.Images[j].Image.UnlockBits(BitmapDataArray[j]);
                    }
                    stackedImage.Dispose();
                    return;
                }
                aFocusimages.Images[j].Image.UnlockBits(BitmapDataArray[j]);
            }

            aFocusimages.StackedImage = stackedImage;
        }

        /// <summary>
        /// Starts with a newline and writes one line per image, then the list's settings and
        /// whichever results exist so far.
        /// </summary>
        public override string ToString()
        {
            string result = Environment.NewLine;
            if (images != null)
            {
                foreach (FocusImage fi in images)
                {
                    result += " " + fi + Environment.NewLine;
                }
            }
            else
            {
                result += " no images";
            }
            result += " MaxBinIndex: " + MaxBinIndex;
            result += " RadiusDelta: " + RadiusDelta;
            if (BestCircleIndex != null)
            {
                result += " BestCircleIndex: " + BestCircleIndex.ToNiceIndexedString();
            }
            if (MaxFocusValue != null)
            {
                result += " MaxFocusValue: " + MaxFocusValue.ToNiceIndexedString();
            }
            if (StackedImage != null)
            {
                result += " StackedImage: [" + StackedImage.Width + "x" + StackedImage.Height + "]";
            }
            if (!Vector2D.IsEmpty(Center))
            {
                result += " Center: " + Center;
            }
            else
            {
                result += " Center: empty";
            }
            return result;
        }


        #region IDisposable Members

        /// <summary>
        /// Disposes each source bitmap and empties the list; walking backwards keeps Remove from
        /// shifting entries not yet visited.
        /// </summary>
        public void Dispose()
        {
            if (Images != null)
            {
                for (int i = Images.Count - 1; i >= 0; i--)
                {
                    FocusImage curFocusImage = Images[i];
                    if (curFocusImage.Image != null)
                    {
                        curFocusImage.Image.Dispose();
                    }
                    Images.Remove(curFocusImage);
                }
            }
        }

        #endregion
    }
}
