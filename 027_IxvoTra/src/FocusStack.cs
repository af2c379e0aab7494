/*
 * Focus-stacks a set of photos taken around a shared center. Doit loads JPEGs from a folder when
 * no FocusImageList is held yet. It then sets each image's center from a supplied point, from a
 * bright spot near the image middle, or from the largest dark blob, and calls DoStacking.
 * DoStacking builds a sharpness map per image (the local mean of squared deviation from a 9x9
 * local mean), has FocusImageList score concentric rings on it and then assemble the stacked
 * result. The images field persists between Doit calls until SetFolderPath clears it, and
 * intermediate images go to the debug form when one exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ImageProcessing;
using ElbeRen;
using ElbeRen.Geometry;
using ElbeRen.MathsAndStats;
using GuiTools;
using GuiTools.OverlayObjects;
using Interfaces;


namespace IxvoTra
{
    public class FocusStack
    {
        /// <summary>
        /// Chooses how Doit locates each image's center when no centroid is supplied.
        /// </summary>
        public enum CenterSearchTypes {BrightSpot,BlackRing};

        /// <summary>
        /// Shared drawing resources for the ring-number labels, which are centered on their
        /// position both ways.
        /// </summary>
        private static readonly Brush IdTextBrushNew = Brushes.LightGreen;
        private static readonly Font IdTextFont = new Font("Arial", 10f);
        private static readonly StringFormat IdStrFormat = new StringFormat(StringFormatFlags.NoClip) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };


        /// <summary>
        /// Integer factor for working on reduced images: values above 1 turn on subsampling and
        /// cropping, and centers found on reduced images are multiplied by it to get back to
        /// full-resolution pixels.
        /// </summary>
        public int SubsampleFactor = 2;

        /// <summary>
        /// Box filter of kernelSize x kernelSize equal weights summing to 1, so convolving with it
        /// gives the local mean; with 9 each weight is 1/81.
        /// </summary>
        private FloatImage meanKernel;
        private readonly int kernelSize = 9;
        /// <summary>
        /// Marker in the file names of stacked outputs; GetImagePaths drops any path containing it
        /// so results are not fed back in as sources.
        /// </summary>
        private readonly String stackedImagePostFix = " FocusStacked";

        
		private String imagePath= "D:\\Projects\\Meldatro\\StackingSamplesPhotos\\462w1";

        private FocusImageList images = null;
        /// <summary>
        /// FFT backend handed to every Conv2.FftCompute call in DoStacking.
        /// </summary>
        private readonly IConv tempIconv = new FFTWSharp.Fftw();
        private ImbadaImageForm debugForm = null;
        /// <summary>
        /// Gates the overlay building and debug views in DoStacking; the parameterless constructor
        /// leaves it true.
        /// </summary>
        private bool showDebugForm = true;

        public delegate void ProcessFinished(String aMessage);
        public const String HotPixelImage = "hotPixelImage.png";
        
        /// <summary>
        /// Invoked with "StackingFinished" at the end of Doit; while it is null no notification is
        /// sent.
        /// </summary>
        private ProcessFinished focusStakingFinishedCallback;

        /// <summary>
        /// Builds the mean kernel and always opens the debug form, keeping showDebugForm at its
        /// default of true.
        /// </summary>
        public FocusStack() 
        {
            meanKernel = new FloatImage(kernelSize, kernelSize, 1);
            meanKernel.SetValue(1f/(kernelSize*kernelSize));
            if (debugForm == null)
            {
                debugForm = new ImbadaImageForm() { TitleName = "Debug Form" };
            }
            debugForm.Show();
        }

        /// <summary>
        /// Same kernel setup, but the debug form is created and shown only on request; otherwise it
        /// is closed if present and set to null, which makes ShowDebugImage and
        /// AddOverlaysDebugImage do nothing.
        /// </summary>
        public FocusStack(bool aShowDebugForm)
        {
            showDebugForm = aShowDebugForm;
            meanKernel = new FloatImage(kernelSize, kernelSize, 1);
            meanKernel.SetValue(1f / (kernelSize * kernelSize));
            if (showDebugForm)
            {
                if (debugForm == null)
                {
                    debugForm = new ImbadaImageForm() { TitleName = "Debug Form" };
                }
                debugForm.Show();
            }
            else
            {
                if (debugForm != null) 
                {
                    debugForm.Close();
                }
                debugForm = null;
            }
        }

		public ImbadaImageForm DebugForm 
		{
			get { return debugForm; }
		}

		/// <summary>
		/// Lists only the .jpg files directly in the folder, skipping earlier stacked outputs;
		/// subfolders are not searched.
		/// </summary>
		private List<String> GetImagePaths(String aImagePath)
		{
			var imageFilePaths = new List<String>();
			foreach (var imageFilePath in Directory.GetFiles(aImagePath, "*.jpg"))
			{
                if (!imageFilePath.Contains(stackedImagePostFix))
                {
                    imageFilePaths.Add(imageFilePath);
                }
			}
			return imageFilePaths;
		}

        public FocusImageList Images {
            get{return images;}
            set{images=value;}
        }
        /// <summary>
        /// Runs the whole pipeline in order, because DoStacking reads the per-image centers and the
        /// list center set here. numOfRings fixes the ring count unless stackFromHome is set; in
        /// that case the count comes from the list's RadiusDeltaArray. ringwidth is copied to
        /// RadiusDelta on every call, including for a list assigned through Images.
        /// </summary>
        public void Doit
            (Size searchWindowSize, 
            bool useGlobalCenter, 
            CenterSearchTypes aCenterSearchType, 
            Vector2D? centroid = null, 
            int numOfRings = 17, 
            int ringwidth = 100, 
            Rectangle? boundingBox = null, 
            bool useProvidedCentroid = false,
            bool stackFromHome = false)
        {
            // Images are loaded from disk only when no list is held, so a list set through Images
            // or left by an earlier run is reused as it is.
            if (images == null && Directory.Exists(imagePath))
            {
                var imageFn = GetImagePaths(imagePath);
                if (!stackFromHome)
                {
                    images = new FocusImageList()
                    {
                        MaxBinIndex = numOfRings
                    };
                }
                else
                {
                    images = new FocusImageList();
                    // MaxBinIndex is the highest ring index, so an array of 12 radii gives bins 0
                    // to 11.
                    images.MaxBinIndex = images.RadiusDeltaArray.Length - 1;
                }
                foreach (var imageFile in imageFn)
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "Image: " + imageFile);
                    // A second guard beside GetImagePaths: file names beginning with FocusStacked
                    // are skipped too.
                    if (Path.GetFileNameWithoutExtension(imageFile).StartsWith("FocusStacked"))
                        continue;
                    images.AddFocusImage(new Bitmap(imageFile));
                }
            }
            images.RadiusDelta = ringwidth;
            images.StackFromHome = stackFromHome;

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "Starting focus Stacking on: " + images);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "searchWindowSize: " + searchWindowSize + 
                " useGlobalCenter: " + useGlobalCenter + 
                " aCenterSearchType: " + aCenterSearchType + 
                " numOfRings: " + numOfRings);

            // A supplied center and box are applied to every image only when the point, the box
            // and the flag are all given; otherwise centers are searched per image.
            if (centroid.HasValue && boundingBox.HasValue && useProvidedCentroid)
            {
                foreach (FocusImage image in images.Images)
                {
                    image.Center = centroid.Value;
                    image.BoundingBox = boundingBox.Value;
                }
            }
            else if (aCenterSearchType == CenterSearchTypes.BrightSpot)
            {
                FindCentersBrightSpot(images, searchWindowSize);
            }
            else
            {
                FindCentersBlackRing(images);
            }

            // The first image's center becomes the list's center, which DoStacking uses for its
            // overlays and the final center mark.
            images.Center = images.Images[0].Center;
            DoStacking(images, useGlobalCenter);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "DoStacking finished: " + images);
            if (focusStakingFinishedCallback != null)
            {
                focusStakingFinishedCallback("StackingFinished");
            }
        }

        /// <summary>
        /// Finds each image's center as the centroid of the largest dark region, searched on a
        /// subsampled grayscale copy; the center and the bounding box are both scaled back to full
        /// resolution.
        /// </summary>
        public void FindCentersBlackRing(FocusImageList aFocusImageList)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "FindCenters Started");
            var shrink = new BinaryShrinkMainlyBlackFast();
            var grow = new BinaryGrowMainlyBlackFast();
            var threshhold = new ImageProcessing.ColorFilter.ThreshHoldFilter();
            var subsampler = new ImageProcessing.Other.SubSample();

            foreach (FocusImage image in aFocusImageList.Images)
            {
                var tempBitmap = image.Image;
                if (SubsampleFactor > 1)
                {
                    tempBitmap = subsampler.Apply(tempBitmap);
                }
                using (Bitmap grayImage = ImageProcessing.ColorFilter.BitmapConverter.ConvertToGrayScale(tempBitmap))
                {
                    Blob aBlob = null;
                    int thresh = 0;
                    do
                    {
                        // The threshold starts at 30 and drops by 5 per failed attempt (30, 25,
                        // 20, ...), so the strictest dark cutoff is tried first and then loosened
                        // until a blob survives cleanup.
                        threshhold.ThreshHold = (byte)(30 - 5 * thresh);
                        using (var threshholdImage = threshhold.Apply(grayImage))
                        {
                            // Two shrink passes followed by two grow passes remove small specks
                            // while restoring the size of larger regions, so the largest blob is
                            // the main dark area rather than noise.
                            Bitmap cleanImage = shrink.Apply(threshholdImage);
                            cleanImage = shrink.Apply(cleanImage);
                            cleanImage = grow.Apply(cleanImage);
                            cleanImage = grow.Apply(cleanImage);

                            // When no region survives, the largest blob is null, and the loop
                            // repeats with a looser threshold.
                            aBlob = new BlobImage(cleanImage, null).GetLargestBlob();
                            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE,
                                "Thresh: " + (30 - 5 * thresh) + " aBlob: " + (aBlob == null ? "null" : "" + aBlob));
                            thresh++;
                        }
                    } while (aBlob == null);
                    Blob.ComputeCentroids(aBlob);

                    var centroid = new Vector2D(
                            (float)aBlob.GetBlobProperty(Blob.BlobProperties.CentroidX),
                            (float)aBlob.GetBlobProperty(Blob.BlobProperties.CentroidY)
                        );
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "centroid: " + centroid);
                    // Example: a centroid of (600, 400) found with SubsampleFactor 2 becomes
                    // (1200, 800) in full-resolution pixels; the bounding box is scaled the same
                    // way.
                    image.Center = centroid * SubsampleFactor;
                    image.BoundingBox = new Rectangle(
                        aBlob.BoundingBox.Location.X * SubsampleFactor,
                        aBlob.BoundingBox.Location.Y * SubsampleFactor,
                        aBlob.BoundingBox.Width * SubsampleFactor,
                        aBlob.BoundingBox.Height * SubsampleFactor);
                    // Releases the blob and forces a collection before the next image, since each
                    // iteration allocates several bitmaps.
                    aBlob.Dispose();
                    aBlob = null;
                    GC.Collect();
                }
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "FindCenters Finished: " + aFocusImageList);
        }

        /// <summary>
        /// Finds each image's center as the centroid of the brightest blob inside a
        /// searchWindowSize window centered on the image. Unlike the black-ring search, it works at
        /// full resolution and sets no bounding box.
        /// </summary>
        public void FindCentersBrightSpot(FocusImageList aFocusImageList, Size searchWindowSize)
        {
            var shrink = new BinaryShrinkMainlyBlackFast();
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "FindCenters Started");
            foreach (FocusImage image in aFocusImageList.Images)
            {
                var tempBitmap = image.Image;
                int width = tempBitmap.Width;
                int height = tempBitmap.Height;

                var searchWindowCenter = new Vector2D(width * 0.5f, height * 0.5f);
                // Top-left corner of the window in image pixels; for example, a 400x400 window on
                // a 3000x2000 image starts at (1300, 800).
                var rectLocation = new Point(
                                    (int)(searchWindowCenter.X - searchWindowSize.Width * 0.5),
                                    (int)(searchWindowCenter.Y - searchWindowSize.Height * 0.5)
                                    );

				// The window is copied as 24-bit RGB and must lie inside the image bounds.
				using (var croppedImage = tempBitmap.Clone(new Rectangle(rectLocation, searchWindowSize), PixelFormat.Format24bppRgb))
				{
					var grayCroppedImage = ImageProcessing.ColorFilter.BitmapConverter.ConvertToGrayScale(croppedImage);
					var squaredFloatImage = new FloatImage(grayCroppedImage);
					var stats = squaredFloatImage.GetStats();

					Blob aBlob = null;
					int thresh = 1;
					do
					{
						// Keeps pixels above the window maximum minus 5/255 times the attempt
						// number, so the first pass uses max - 5/255 and each later pass widens
						// the band until a blob survives two shrinks.
						Bitmap thresholdImage = FloatImage.GreaterThanThresholdImage(squaredFloatImage, stats.Max - ((5f * thresh) / 255f));
						thresh++;
						thresholdImage = shrink.Apply(thresholdImage);
						thresholdImage = shrink.Apply(thresholdImage);
						aBlob = new BlobImage((Bitmap)thresholdImage.Clone(), grayCroppedImage).GetLargestBlob();
					} while (aBlob == null);

					Blob.ComputeCentroids(aBlob);
					var centroidCroppedImage = new Vector2D(
							(float)aBlob.GetBlobProperty(Blob.BlobProperties.CentroidX),
							(float)aBlob.GetBlobProperty(Blob.BlobProperties.CentroidY)
						);

					// Adds the window offset so the centroid is in full-image coordinates;
					// continuing the example, a centroid of (200, 210) becomes (1500, 1010).
					image.Center = centroidCroppedImage + (Vector2D)rectLocation;
				}
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "FindCenters Finished: " + aFocusImageList);
        }

        /// <summary>
        /// For each image, this optionally crops and subsamples, converts to gray float and
        /// subtracts a 9x9 local mean. It then squares the result, masks hot pixels and averages
        /// again with the same kernel, which gives a local variance map where sharper areas score
        /// higher. Each map is scored by ring; after all images are done, FocusImageList assembles
        /// and center-marks the stacked image, which is returned. Centers must already be set.
        /// </summary>
        private unsafe Bitmap DoStacking(FocusImageList fImages, bool useGlobalCenter)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "DoStacking Started");
            List<IOverlayObj> debugOverlays = null;

            var subsampler = new ImageProcessing.Other.SubSample();

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "Subsampling: "+SubsampleFactor);
            // Size of the first image: the crop is clipped to it, and the hot-pixel file must
            // match it exactly.
            var sz = fImages.Images[0].Image.Size;
            
            bool useCropRect = true;

            var cropRect = Rectangle.Empty;
            if (useCropRect && SubsampleFactor > 1)
            {
                // Crops to the area covered by all images, with a 10-pixel margin, clipped to the
                // image bounds. This keeps the FFT work small. The images are cropped only when
                // they are subsampled, so otherwise the rectangle stays empty and moves nothing.
                cropRect = fImages.GetMinSupportAll();
                cropRect.Inflate(10, 10);
                cropRect.Intersect(new Rectangle(new Point(0,0),sz));
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "cropRect: " + cropRect);
            }

            FloatImage hotPixelImage = null;
            // The hot-pixel mask name is relative, so the file is looked up in the process's
            // working directory.
            if (File.Exists(HotPixelImage))
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "Loading: hotPixelImage.png");
                using (Bitmap ahotPixelImage = new Bitmap(HotPixelImage))
                {
                    if (ahotPixelImage.Size == sz)
                    {
                        var hotPixelImage8 = ImageProcessing.ColorFilter.BitmapConverter.Convert32bppTo8b(ahotPixelImage);
                        // The mask is cropped and subsampled exactly like the source images so
                        // that its pixels line up with the sharpness maps.
                        if (SubsampleFactor > 1)
                        {
                            if (useCropRect)
                            {
                                hotPixelImage8 = hotPixelImage8.Clone(cropRect, hotPixelImage8.PixelFormat);
                            }
                            hotPixelImage8 = subsampler.Apply(hotPixelImage8);
                        }
                        hotPixelImage = new FloatImage(hotPixelImage8);
                        hotPixelImage8.Dispose();
                        hotPixelImage8 = null;
                    }
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Hot pixel image is of wrong size");
                    }
                }
            }

            for (int i = 0; i < fImages.Images.Count; i++)
            {
                var image = fImages.Images[i];
                var tempBitmap = image.Image;
                if (SubsampleFactor > 1)
                {
                    if (useCropRect)
                    {
                        tempBitmap = tempBitmap.Clone(cropRect, tempBitmap.PixelFormat);
                    }
                    tempBitmap = subsampler.Apply(tempBitmap);
                }
                if (showDebugForm)
                {
                    // Ring overlays: with even spacing, ring j is drawn from RadiusDelta times j;
                    // from home, one circle is drawn per entry of RadiusDeltaArray.
                    if (!images.StackFromHome)
                    {
                        debugOverlays = new List<IOverlayObj>();
                        for (int j = 0; j < fImages.MaxBinIndex + 1; j++)
                        {
                            // Maps the list center into the cropped, reduced image; for example,
                            // center (1000, 800) with crop origin (200, 100) and factor 2 becomes
                            // (400, 350).
                            var center = (PointF)((fImages.Center - (Vector2D)cropRect.Location) / SubsampleFactor);
                            var radiusDelta = fImages.RadiusDelta / SubsampleFactor;

                            debugOverlays.Add(new OverlayObjCircle(center, radiusDelta * j * 2) { Scaled = true });

                            // The label sits half a ring step past ring j's radius, between it and
                            // the next ring; with a step of 50, ring 3's label is 175 pixels right
                            // of the center.
                            var strPos = new PointF(center.X + radiusDelta * j + radiusDelta / 2, center.Y);
                            var strOverLay = new OverlayObjString
                            {
                                Text = j.ToString(),
                                TextBrush = IdTextBrushNew,
                                TextFont = IdTextFont,
                                Location = strPos,
                                StrFormat = IdStrFormat
                            };
                            debugOverlays.Add(strOverLay);
                        }

                        ShowDebugImage(tempBitmap, "SourceImage[" + i + "]");
                        AddOverlaysDebugImage(debugOverlays);
                    }
                    else
                    {
                        debugOverlays = new List<IOverlayObj>();
                        for (int j = 0; j < fImages.RadiusDeltaArray.Length; j++)
                        {
                            var center = (PointF)((fImages.Center - (Vector2D)cropRect.Location) / SubsampleFactor);
                            var radiusDelta = fImages.RadiusDeltaArray[j] / SubsampleFactor;

                            debugOverlays.Add(new OverlayObjCircle(center, radiusDelta * 2) { Scaled = true });

                            var strPos = new PointF(center.X + radiusDelta, center.Y);
                            var strOverLay = new OverlayObjString
                            {
                                Text = j.ToString(),
                                TextBrush = IdTextBrushNew,
                                TextFont = IdTextFont,
                                Location = strPos,
                                StrFormat = IdStrFormat
                            };
                            debugOverlays.Add(strOverLay);
                        }

                        ShowDebugImage(tempBitmap, "SourceImage[" + i + "]");
                        AddOverlaysDebugImage(debugOverlays);
                    }
                }

                FloatImage grayFloatImage;
                using (Bitmap grayImage = ImageProcessing.ColorFilter.BitmapConverter.ConvertToGrayScale(tempBitmap))
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "Converted to Gray");
                    grayFloatImage = new FloatImage(grayImage);
                }
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "Converted to float");
                ShowDebugImage(ImageHelper.GetBitmapScaled(grayFloatImage), "Gray[" + i + "]");
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "displayed");

                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "FFTW convImage started: grayFloatImage: " + grayFloatImage+ "* meanKernel: " + meanKernel);
                // Local mean of the gray image, computed by FFT convolution with the box kernel.
                var meanImage2 = Conv2.FftCompute(grayFloatImage, meanKernel, tempIconv);
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "FFTW convImage finished");
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "meanImage2[" + i + "]: " + meanImage2.GetStats());
                ShowDebugImage(ImageHelper.GetBitmapScaled(meanImage2), "MeanImage2[" + i + "]");
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "displayed");

                fixed (float* meanImage2ImageData = meanImage2.ImageData)
                fixed (float* grayFloatImageImageData = grayFloatImage.ImageData)
                {
                    // Walks both buffers in step and overwrites the mean image with the squared
                    // difference (gray - mean)^2; for example, gray 0.6 against mean 0.4 leaves
                    // 0.04.
                    float* aMeanImage2Ptr = meanImage2ImageData;
                    float* aGrayFloatImagePtr = grayFloatImageImageData;
                    int count = meanImage2.ImageData.Length;
                    int pixelIndex = 0;
                    while (pixelIndex < count)
                    {
                        *aMeanImage2Ptr = *aGrayFloatImagePtr - *aMeanImage2Ptr;
                        *aMeanImage2Ptr = *aMeanImage2Ptr *= *aMeanImage2Ptr;
                        // increment the pixel index
                        pixelIndex++;
                        // increment pointer to next value
                        aMeanImage2Ptr++;
                        aGrayFloatImagePtr++;
                    }
                }

                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "finished squared diffs");
                ShowDebugImage(ImageHelper.GetBitmapScaled(meanImage2), "squared[" + i + "]");
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "displayed");


                if (hotPixelImage != null)
                {
                    // The mask is applied only if its size matches this map, which holds when both
                    // went through the same crop and subsample.
                    if (meanImage2.Width == hotPixelImage.Width && meanImage2.Height == hotPixelImage.Height)
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "Removing hot pixel");
                        meanImage2 = meanImage2.RemoveMask(hotPixelImage);
                    }
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ERROR, "Hot pixel image if of wrong size");
                    }
                }

                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "convolving: meanImage2: " + meanImage2 + "*meanKernel: " + meanKernel);
                // A second box averaging turns the squared differences into the local variance
                // used as the sharpness measure.
                FloatImage meanSquare = Conv2.FftCompute(meanImage2,meanKernel, tempIconv);
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "convolved");

                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "finished");
                if (showDebugForm)
                {
                    ShowDebugImage(ImageHelper.GetBitmapScaled(meanSquare), "meanSquare[" + i + "]");
                    AddOverlaysDebugImage(debugOverlays);
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "displayed");
                }
                // Scores this image's rings with either the evenly spaced layout or the from-home
                // layout, passing the crop and subsample factor along with the map.
                if (!images.StackFromHome)
                {
                    FocusImageList.MeasureFocusRing(meanSquare, image, useGlobalCenter, SubsampleFactor, cropRect);
                }
                else
                {
                    FocusImageList.MeasureFocusRingFromHome(meanSquare, image, useGlobalCenter, SubsampleFactor, cropRect);
                }
                // Forces a collection after each image, since each pass allocates several float
                // images.
                GC.Collect();
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "FocusImageList: " + fImages);
            // The stacked image is built only after every image has been measured, and its center
            // mark uses full-resolution coordinates.
            FocusImageList.AssembleFocusImage(fImages, useGlobalCenter, SubsampleFactor);
            FocusImageList.AddCenterMark(fImages.StackedImage, fImages.Center);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "AssempleFocusImage finished");
            // Final debug view: the stacked image with the ring layout and each source image's
            // center.
            if (showDebugForm)
            {
                List<IOverlayObj> tempoverlays = new List<IOverlayObj>();
                if (!images.StackFromHome)
                {
                    for (int j = 0; j < fImages.MaxBinIndex + 1; j++)
                    {
                        // The stacked image is full resolution, so these overlays use the list
                        // center and radii without crop offset or scaling.
                        var center = (PointF)(fImages.Center);
                        var radiusDelta = fImages.RadiusDelta / 1;

                        tempoverlays.Add(new OverlayObjCircle(center, radiusDelta * j * 2) { Scaled = true });

                        var strPos = new PointF(center.X + radiusDelta * j + radiusDelta / 2, center.Y);
                        var strOverLay = new OverlayObjString
                        {
                            Text = j.ToString(),
                            TextBrush = IdTextBrushNew,
                            TextFont = IdTextFont,
                            Location = strPos,
                            StrFormat = IdStrFormat
                        };
                        tempoverlays.Add(strOverLay);
                    }
                }
                else
                {
                    for (int j = 0; j < fImages.RadiusDeltaArray.Length; j++)
                    {
                        var center = (PointF)(fImages.Center);
                        var radiusDelta = fImages.RadiusDeltaArray[j] / 1;

                        tempoverlays.Add(new OverlayObjCircle(center, radiusDelta * 2) { Scaled = true });

                        var strPos = new PointF(center.X + radiusDelta, center.Y);
                        var strOverLay = new OverlayObjString
                        {
                            Text = j.ToString(),
                            TextBrush = IdTextBrushNew,
                            TextFont = IdTextFont,
                            Location = strPos,
                            StrFormat = IdStrFormat
                        };
                        tempoverlays.Add(strOverLay);
                    }
                }

                // Small fixed-size circles mark each source image's own center for comparison with
                // the list center.
                for (int i = 0; i < fImages.Images.Count; i++)
                {
                    var center = (PointF)fImages.Images[i].Center;

                    tempoverlays.Add(new OverlayObjCircle(center, 5) { Scaled = false });
                }

                ShowDebugImage(fImages.StackedImage, "Stacked image");
                AddOverlaysDebugImage(tempoverlays);
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.NOTICE, "displayed");
            }
            return fImages.StackedImage;
        }
        
        /// <summary>
        /// Adds a view named by the title, activates it and shows a clone of the bitmap; does
        /// nothing without a debug form.
        /// </summary>
        private void ShowDebugImage(Bitmap aBitmap, String aTile)
        {
            if (debugForm != null)
            {
                debugForm.AddImageControl(aTile);
                debugForm.SetImageContainerActive(aTile);
                debugForm.Image = (Bitmap)aBitmap.Clone();
            }
        }

        /// <summary>
        /// Overlays go onto whichever view is active, so this call must follow the ShowDebugImage
        /// call they belong to.
        /// </summary>
        private void AddOverlaysDebugImage(List<IOverlayObj> anOverlayObjs)
        {
            if (debugForm != null)
            {
                debugForm.ActiveImbadaImageControl.AddOverlayObjects(anOverlayObjs);
                debugForm.ActiveImbadaImageControl.UpdateScale();
            }
        }

        /// <summary>
        /// Clearing images forces the next Doit to reload from the new folder.
        /// </summary>
        public void SetFolderPath(String selectedPath)
        {
            images = null;
            imagePath=selectedPath;
        }
        /// <summary>
        /// Replaces any earlier callback; passing null turns the notification off.
        /// </summary>
        public void SetFocusStackingFinishedCallback(ProcessFinished aFocusStakingFinishedCallback)
        {
            focusStakingFinishedCallback = aFocusStakingFinishedCallback;
        }
    }
}
