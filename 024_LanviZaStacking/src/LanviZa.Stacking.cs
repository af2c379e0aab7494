/*
 * Builds one focus-stacked JPEG from the .jpg images in a folder, using a single shared instance
 * that is created on first use. StackImages runs DoStack on a worker task under a lock. DoStack
 * loads clones of the images and locates a center in each, by dark ring or bright spot. DoStacking
 * then measures per-pixel sharpness as a local variance computed with FFT convolution, and hands
 * those maps to FocusImageList to assemble the result. The cancellation token is checked between
 * steps, and each check that sees cancellation logs a warning and returns null or false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ImageProcessing;
using ImageProcessing.ColorFilter;
using ImageProcessing.Other;
using ElbeRen;
using ElbeRen.Geometry;
using ElbeRen.MathsAndStats;
using LanviZa.Interfaces.FocusStack;
using LanviZa.Log;
using LanviZa.Resources.Log;

namespace LanviZa.Stacking
{
	/// <summary>
	/// Created as a singleton since it using FFTW, and this is not thread safe and also needs alot of RAM
	/// </summary>
	public class FocusRingStack : IFocusStack
	{
		/// <summary>
		/// Created on first read of Instance; every caller then shares this one object and its FFT
		/// convolver.
		/// </summary>
		private static IFocusStack _Instance;
		/// <summary>
		/// Box filter of kernelSize x kernelSize taps, each 1/(kernelSize^2); with 9 that is 1/81 ≈
		/// 0.0123, so convolving with it gives the local mean.
		/// </summary>
		private FloatImage meanKernel;
		/// <summary>
		/// Any found path containing this text, leading space included, is left out of stacking;
		/// the output name "images FocusStacked.jpg" matches it, so an earlier result is not
		/// restacked.
		/// </summary>
		private string stackedImagePostFix = " FocusStacked";
		/// <summary>
		/// Coordinates found on subsampled images are multiplied by this to map them to full-image
		/// pixels; values above 1 also turn on subsampling and cropping in DoStacking.
		/// </summary>
		public int SubsampleFactor = 2;
		/// <summary>
		/// Read only in the constructor, so changing it afterwards does not resize meanKernel.
		/// </summary>
		private int kernelSize = 9;
		/// <summary>
		/// Convolution backend handed to every Conv2.FftCompute call; it is shared across calls,
		/// which is why DoStack runs under stackingSyncLock.
		/// </summary>
		private global::Interfaces.IConv tempIconv = new FFTWSharp.Fftw();
		/// <summary>
		/// Held around DoStack so that concurrent StackImages calls stack one at a time.
		/// </summary>
		private readonly object stackingSyncLock = new object();

		private FocusRingStack()
		{
			this.meanKernel = new FloatImage(kernelSize, kernelSize, 1);
			meanKernel.SetValue((float)(1.0 / (kernelSize * kernelSize)));
		}

		public static IFocusStack Instance
		{
			get
			{
				// Double-checked locking: the outer test skips the lock once the instance exists,
				// and the inner test stops two threads that both saw null from building two
				// instances.
				if (_Instance == null)
				{
					lock (instanceSyncLock)
					{
						if (_Instance == null)
						{
							_Instance = new FocusRingStack();
						}
					}
				}

				return _Instance;
			}
		}

		/// <summary>
		/// Returns true only when a stacked bitmap was produced and saved. Cancellation, or a null
		/// result from DoStack (missing folder or cancellation), gives false. cassetteNumber and
		/// wellNumber appear only in log text.
		/// </summary>
		public async Task<bool> StackImages(string imagesFolder, int cassetteNumber, int wellNumber, CancellationTokenSource cancelToken)
		{
			bool result = false;
			MessageLog.Instance.LogMessage(GetType(), MessageType.Information, string.Format("Started stacking images for Cassette: {0} Well: {1} in folder: {2}", cassetteNumber, wellNumber, imagesFolder), "StackImages");

			// An already cancelled token returns false before any worker task is started.
			if (cancelToken != null && cancelToken.IsCancellationRequested)
			{
				MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.StackImages cancelled", "StackImages");
				return result;
			}

			result = await Task<bool>.Factory.StartNew(() =>
			{
				if (cancelToken != null && cancelToken.IsCancellationRequested)
				{
					MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.StackImages cancelled", "StackImages");
					return false;
				}

				Bitmap tempBitmap;
				lock (stackingSyncLock)
				{
					// The window size is only read by the BrightSpot search, so with BlackRing
					// chosen here it has no effect; useGlobalCenter false is passed on to focus
					// measurement and assembly.
					tempBitmap = DoStack(new Size(1000, 600), false, CenterSearchTypes.BlackRing, imagesFolder, cassetteNumber, wellNumber, cancelToken);
				}
				if (tempBitmap == null)
				{
					return false;
				}

				if (cancelToken != null && cancelToken.IsCancellationRequested)
				{
					MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.StackImages cancelled", "StackImages");
					return false;
				}

				// Written into the source folder; the name contains " FocusStacked", which keeps
				// it out of GetImagePaths on later runs, and FileMode.Create overwrites an earlier
				// result.
				using (FileStream fs = new FileStream(string.Format(@"{0}\images FocusStacked.jpg", imagesFolder), FileMode.Create))
				{
					tempBitmap.Save(fs, ImageFormat.Jpeg);
				}

				return true;
			});

			MessageLog.Instance.LogMessage(GetType(), MessageType.Information, string.Format("Finished stacking images for Cassette: {0} Well: {1} in folder: {2}", cassetteNumber, wellNumber, imagesFolder), "StackImages");

			return result;
		}

		/// <summary>
		/// Returns null when cancelled or when imagePath is not an existing folder; otherwise it
		/// returns the bitmap from DoStacking. It needs at least one loaded image, since the first
		/// image's center becomes the list center.
		/// </summary>
		private Bitmap DoStack(Size searchWindowSize, bool useGlobalCenter, CenterSearchTypes aCenterSearchType, string imagePath, int cassetteNumber, int wellNumber, CancellationTokenSource cancelToken)
		{
			if (cancelToken != null && cancelToken.IsCancellationRequested)
			{
				MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.DoStack cancelled", "DoStack");
				return null;
			}

			Bitmap result = null;
			using (var tempFocusImageList = new FocusImageList())
			{
				// load the images (and make clones of them) 
				if (System.IO.Directory.Exists(imagePath))
				{
					MessageLog.Instance.LogMessage(GetType(), MessageType.Information, string.Format("Reading images to stack for Cassette: {0} Well: {1} from folder: {2}", cassetteNumber, wellNumber, imagePath), "DoStack");
					foreach (string tempFileName in GetImagePaths(imagePath, cassetteNumber, wellNumber))
					{
						if (cancelToken != null && cancelToken.IsCancellationRequested)
						{
							MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.DoStack cancelled", "DoStack");
							return null;
						}

						// A second filter on top of GetImagePaths: file names that start with
						// FocusStacked, without a leading space, are skipped as well.
						if (!Path.GetFileNameWithoutExtension(tempFileName).StartsWith("FocusStacked"))
						{
							// The clone is what gets kept. The file is read through the framework's
							// file API (GDI+ opening the path itself misses Mono's path mapping), and
							// its handle is released once read.
							using (Bitmap tempBitmap = new Bitmap(new MemoryStream(File.ReadAllBytes(tempFileName))))
							{
								tempFocusImageList.AddFocusImage((Bitmap)tempBitmap.Clone());
							}
						}
					}
					MessageLog.Instance.LogMessage(GetType(), MessageType.Information, string.Format("Finished reading images to stack for Cassette: {0} Well: {1} from folder: {2}", cassetteNumber, wellNumber, imagePath), "DoStack");

					if (cancelToken != null && cancelToken.IsCancellationRequested)
					{
						MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.DoStack cancelled", "DoStack");
						return null;
					}

					if (aCenterSearchType == CenterSearchTypes.BrightSpot)
					{
						this.FindCentersBrightSpot(tempFocusImageList, searchWindowSize, cancelToken);
					}
					else
					{
						this.FindCentersBlackRing(tempFocusImageList, cancelToken);
					}

					// The first image's center becomes the common center that AddCenterMark later
					// draws.
					tempFocusImageList.Center = tempFocusImageList.Images[0].Center;

					if (cancelToken != null && cancelToken.IsCancellationRequested)
					{
						MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.DoStack cancelled", "DoStack");
						return null;
					}

					result = DoStacking(tempFocusImageList, useGlobalCenter, cassetteNumber, wellNumber, cancelToken);

				}
			}
			return result;

		}

		/// <summary>
		/// For each image, thresholds a grayscale copy (subsampled when SubsampleFactor is above
		/// 1), cleans it with two shrink and two grow passes, and takes the largest blob. That
		/// blob's centroid and bounding box, scaled by SubsampleFactor, become the image's Center
		/// and BoundingBox.
		/// </summary>
		private void FindCentersBlackRing(FocusImageList aFocusImageList, CancellationTokenSource cancelToken)
		{
			if (cancelToken != null && cancelToken.IsCancellationRequested)
			{
				MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.FindCentersBlackRing cancelled", "FindCentersBlackRing");
				return;
			}

			BinaryShrinkMainlyBlackFast shrink_BinaryFilter = new BinaryShrinkMainlyBlackFast();
			BinaryGrowMainlyBlackFast grow_BinaryFilter = new BinaryGrowMainlyBlackFast();
			ThreshHoldFilter reverseFilterAplha = new ThreshHoldFilter();
			SubSample subSample = new SubSample();
			foreach (FocusImage tempFImage in aFocusImageList.Images)
			{
				if (cancelToken != null && cancelToken.IsCancellationRequested)
				{
					MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.FindCentersBlackRing cancelled", "FindCentersBlackRing");
					return;
				}

				Bitmap tempWorkingBitmap = tempFImage.Image;
				if (this.SubsampleFactor > 1)
				{
					tempWorkingBitmap = subSample.Apply(tempWorkingBitmap);
				}

				using (Bitmap BlackNeutralGray = BitmapConverter.ConvertToGrayScale(tempWorkingBitmap))
				{
					Blob tempBlob = null;
					int ThresholdChange = 0;
					do
					{
						if (cancelToken != null && cancelToken.IsCancellationRequested)
						{
							MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.FindCentersBlackRing cancelled", "FindCentersBlackRing");
							return;
						}

						// The threshold starts at 30 and drops by 5 on each pass that finds no
						// blob (30, 25, 20, ...); the loop repeats until GetLargestBlob returns a
						// blob.
						reverseFilterAplha.ThreshHold = (byte)(30 - (5 * ThresholdChange));
						using (Bitmap aBlackNeutralGrayReverseBitmap = reverseFilterAplha.Apply(BlackNeutralGray))
						{
							// Both shrink passes run before both grow passes, so the blob search
							// sees the grown form of an already shrunk mask rather than the raw
							// threshold result.
							Bitmap shrinkedBitmap = shrink_BinaryFilter.Apply(aBlackNeutralGrayReverseBitmap);
							shrinkedBitmap = shrink_BinaryFilter.Apply(shrinkedBitmap);

							Bitmap growBitmap = grow_BinaryFilter.Apply(shrinkedBitmap);
							growBitmap = grow_BinaryFilter.Apply(growBitmap);

							tempBlob = new BlobImage(growBitmap).GetLargestBlob();

							ThresholdChange++;
						}
					} while (tempBlob == null);

					Blob.ComputeCentroids(tempBlob);
					Vector2D tempCenter = new Vector2D((float)tempBlob.GetBlobProperty(Blob.BlobProperties.CentroidX), (float)tempBlob.GetBlobProperty(Blob.BlobProperties.CentroidY));
					// Example: a centroid at (250.5, 180) with SubsampleFactor 2 becomes (501,
					// 360) in full-image pixels.
					tempFImage.Center = tempCenter * SubsampleFactor;


					// Location and size are both scaled: a box of (100, 80, 300, 200) with factor
					// 2 becomes (200, 160, 600, 400).
					tempFImage.BoundingBox = new Rectangle(tempBlob.BoundingBox.Location.X * SubsampleFactor,
																								 tempBlob.BoundingBox.Location.Y * SubsampleFactor,
																								 tempBlob.BoundingBox.Width * SubsampleFactor,
																								 tempBlob.BoundingBox.Height * SubsampleFactor);
					tempBlob.Dispose();
					tempBlob = null;
					GC.Collect();
				}
			}
		}

		/// <summary>
		/// Looks for the brightest region inside a window of searchWindowSize centered on each
		/// image, and stores that region's centroid in full-image coordinates.
		/// </summary>
		private void FindCentersBrightSpot(FocusImageList aFocusImageList, Size searchWindowSize, CancellationTokenSource cancelToken)
		{
			if (cancelToken != null && cancelToken.IsCancellationRequested)
			{
				MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.FindCentersBrightSpot cancelled", "FindCentersBrightSpot");
				return;
			}


			BinaryShrinkMainlyBlackFast shrink_BinaryFilter = new BinaryShrinkMainlyBlackFast();

			foreach (FocusImage tempFImage in aFocusImageList.Images)
			{
				if (cancelToken != null && cancelToken.IsCancellationRequested)
				{
					MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.FindCentersBrightSpot cancelled", "FindCentersBrightSpot");
					return;
				}


				Bitmap tempBitmap = tempFImage.Image;
				int bmWidth = tempBitmap.Width;
				int bmHeight = tempBitmap.Height;
				Vector2D bmCenter = new Vector2D(bmWidth * 0.5f, bmHeight * 0.5f);
				// Example: a 2000x1500 image with a 1000x600 window gives location (500, 450). The
				// image must be at least the window size, because Clone needs the rectangle inside
				// the bitmap.
				Point searchWindowLocation = new Point((int)(bmCenter.X - searchWindowSize.Width * 0.5), (int)(bmCenter.Y - searchWindowSize.Height * 0.5));
				Bitmap SearchWindowRGB = tempBitmap.Clone(new Rectangle(searchWindowLocation, searchWindowSize), PixelFormat.Format24bppRgb);

				Bitmap SearchWindowGrey = BitmapConverter.ConvertToGrayScale(SearchWindowRGB);
				FloatImage SearchWindowFloat = new FloatImage(SearchWindowGrey);
				FloatImage.Stats tempStats = SearchWindowFloat.GetStats();
				Blob tempBlob = null;
				float ThresholdChange = 1;
				do
				{
					if (cancelToken != null && cancelToken.IsCancellationRequested)
					{
						MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.FindCentersBrightSpot cancelled", "FindCentersBrightSpot");
						return;
					}


					// The threshold sits just below the window maximum and is lowered by 5/255 on
					// each pass (Max - 5/255, then Max - 10/255, and so on), so the first pass
					// keeps only the very brightest pixels.
					Bitmap thresholdBitmap = FloatImage.GreaterThanThresholdImage(SearchWindowFloat, tempStats.Max - 5 / 255f * ThresholdChange);
					ThresholdChange++;

					Bitmap OpenBitmap = shrink_BinaryFilter.Apply(thresholdBitmap);
					OpenBitmap = shrink_BinaryFilter.Apply(OpenBitmap);

					tempBlob = new BlobImage((Bitmap)OpenBitmap.Clone(), SearchWindowGrey).GetLargestBlob();


				} while (tempBlob == null);

				Blob.ComputeCentroids(tempBlob);
				Vector2D tempCenter = new Vector2D((float)tempBlob.GetBlobProperty(Blob.BlobProperties.CentroidX), (float)tempBlob.GetBlobProperty(Blob.BlobProperties.CentroidY));
				// The centroid is relative to the window, so adding the window location moves it
				// into image coordinates: (40, 30) in the window above becomes (540, 480).
				tempFImage.Center = tempCenter + (Vector2D)searchWindowLocation;
			}
		}

		/// <summary>
		/// For each image, builds a sharpness map as a local variance: mean-filter the gray image,
		/// square each pixel's difference from that mean, then mean-filter again. Each map goes to
		/// MeasureFocusRingFromHome. AssembleFocusImage then builds fImages.StackedImage, which is
		/// returned once the center mark is added.
		/// </summary>
		private Bitmap DoStacking(FocusImageList fImages, bool useGlobalCenter, int cassetteNumber, int wellNumber, CancellationTokenSource cancelToken)
		{
			if (cancelToken != null && cancelToken.IsCancellationRequested)
			{
				MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.DoStacking cancelled", "DoStacking");
				return null;
			}

			SubSample subSampler = new SubSample();
			System.Drawing.Size bmSize = fImages.Images[0].Image.Size;
			bool cropBeforeMeasureFocusRing = true;
			Rectangle CropBeforeMeasureRect = Rectangle.Empty;
			if (cropBeforeMeasureFocusRing)
			{
				// The crop covers the area returned by GetMinSupportAll, grown 10 pixels on every
				// side and clipped to the image: (100, 50, 400, 300) becomes (90, 40, 420, 320),
				// and any part reaching past the edge is cut off.
				CropBeforeMeasureRect = fImages.GetMinSupportAll();
				CropBeforeMeasureRect.Inflate(10, 10);
				CropBeforeMeasureRect.Intersect(new Rectangle(new Point(0, 0), bmSize));
			}

			for (int p = 0; p < fImages.Images.Count; p++)
			{

				if (cancelToken != null && cancelToken.IsCancellationRequested)
				{
					MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.DoStacking cancelled", "DoStacking");
					return null;
				}


				FocusImage tempFocusImage = fImages.Images[p];
				Bitmap tempBitmap = tempFocusImage.Image;
				// Cropping and subsampling happen only when SubsampleFactor is above 1; otherwise
				// the full original bitmap is measured, and CropBeforeMeasureRect is still passed
				// on.
				if (this.SubsampleFactor > 1)
				{
					if (cropBeforeMeasureFocusRing)
					{
						tempBitmap = tempBitmap.Clone(CropBeforeMeasureRect, tempBitmap.PixelFormat);
					}

					tempBitmap = subSampler.Apply(tempBitmap);
				}

				FloatImage floatImg;
				using (Bitmap grayImg = BitmapConverter.ConvertToGrayScale(tempBitmap))
				{
					floatImg = new FloatImage(grayImg);
				}
				FloatImage conv1 = Conv2.FftCompute(floatImg, this.meanKernel, this.tempIconv);
				if (cancelToken != null && cancelToken.IsCancellationRequested)
				{
					MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.DoStacking cancelled", "DoStacking");
					return null;
				}

				unsafe
				{
					// fixed pins both arrays so the raw pointers stay valid during the walk. The
					// loop runs over conv1's length, so it relies on the convolution returning as
					// many elements as floatImg.
					fixed (float* convPointer = conv1.ImageData)
					fixed (float* floatImgPointer = floatImg.ImageData)
					{
						float* convPointerMoving = convPointer;
						float* floatImgMoving = floatImgPointer;

						int totalLoops = conv1.ImageData.Length;
						for (int i = 0; i < totalLoops; i++)
						{
							*convPointerMoving = *floatImgMoving - *convPointerMoving; // now containing the difference
							*convPointerMoving = (*convPointerMoving) * (*convPointerMoving);   // now containing the difference ^ 2

							convPointerMoving++;
							floatImgMoving++;
						}
					}
				}

				if (cancelToken != null && cancelToken.IsCancellationRequested)
				{
					MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.DoStacking cancelled", "DoStacking");
					return null;
				}

				// Averaging the squared deviations over the same 9x9 window turns them into a
				// local variance, and regions with more pixel-to-pixel change score higher.
				FloatImage conv2 = Conv2.FftCompute(conv1, this.meanKernel, this.tempIconv);
				if (cancelToken != null && cancelToken.IsCancellationRequested)
				{
					MessageLog.Instance.LogMessage(GetType(), MessageType.Warning, "FocusRingStack.DoStacking cancelled", "DoStacking");
					return null;
				}

				FocusImageList.MeasureFocusRingFromHome(conv2, tempFocusImage, useGlobalCenter, this.SubsampleFactor, CropBeforeMeasureRect, cancelToken);

				// Forces a collection after each image, so this pass's large bitmaps and float
				// buffers are reclaimed before the next image is processed.
				GC.Collect();

			}

			FocusImageList.AssembleFocusImage(fImages, useGlobalCenter, this.SubsampleFactor, cancelToken);
			FocusImageList.AddCenterMark(fImages.StackedImage, fImages.Center, cancelToken);

			MessageLog.Instance.LogMessage(GetType(), MessageType.Debug, string.Format("Stacking Result Cassette Number: {0} Well Number: {1}  -  {2}", cassetteNumber, wellNumber, fImages.ToString()), "DoStacking");
			return fImages.StackedImage;
		}


		/// <summary>
		/// Lists *.jpg files in the folder itself, not in subfolders, and drops any whose full path
		/// contains stackedImagePostFix. The check covers the folder part too, so a folder path
		/// containing it yields no files.
		/// </summary>
		private List<string> GetImagePaths(string imagePath, int cassetteNumber, int wellNumber)
		{
			List<string> result = new List<string>();
			string[] foundFiles = System.IO.Directory.GetFiles(imagePath, "*.jpg");
			foreach (string foundFile in foundFiles)
			{
				if (!foundFile.Contains(stackedImagePostFix))
				{
					MessageLog.Instance.LogMessage(GetType(), MessageType.Information, string.Format("Found image to stack for Cassette: {0} Well: {1} from folder: {2}  -  Image: {3}", cassetteNumber, wellNumber, imagePath, foundFile), "GetImagePaths");
					result.Add(foundFile);
				}
			}

			return result;
		}

		#region Singleton stuff
		/// <summary>
		/// The static initializer runs before Instance is first read, so this lock object exists
		/// for the double-checked locking above.
		/// </summary>
		private static object instanceSyncLock = new object();
		#endregion

	}
}
