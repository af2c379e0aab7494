/*
 * Detects motion by keeping a slowly adapting background of per-pixel bytes looked up from 24-bit
 * RGB colours and marking pixels whose current value differs from it by at least a threshold. The
 * first ProcessFrame after construction or Reset fills the background and allocates buffers and
 * the output bitmap. Later calls fill currentFrame, move the background toward it every
 * MaxFrameCounter frames, and write 255 or 0 per pixel into one reused bitmap. When MaskIndexRGB
 * is set, only the pixels it lists are processed, with MaskIndex giving each one's place in the
 * output.
 */
using System .Drawing .Imaging ;
using System.Drawing;

namespace ImageProcessing{
    /// <summary>
    /// This detects motion by comparing differences in the hue values to
    /// the background image;
    /// </summary>
    public class MotionDetectionHue {
        //Lookup table.
        byte [] rgbLookUp;
        //background and current frame, gray scale working images.
        byte [] backgroundData; 
        /// <summary>
        /// One byte per processed pixel, in raster order or in MaskIndexRGB order; only filled from
        /// the second frame on, so until then it holds zeros.
        /// </summary>
        byte [] currentFrame;
        //store the detection image temporarily
        Bitmap threshHoldImage;
        //working mask image. need to be of the same size as incoming images.
        Bitmap mask;
        

        /// <summary>
        /// Indexed by red + green*256 + blue*65536, so it needs 16,777,216 entries, one per 24-bit
        /// colour.
        /// </summary>
        public byte[] RgbLookUp
        {
          get { return rgbLookUp; }
          set { rgbLookUp = value; }
        }

        /// <summary>
        /// Frames since the last background update; set back to 0 when it reaches maxFrameCounter.
        /// </summary>
        int frameCounter=0;
        /// <summary>
        /// Byte offsets into the locked 24bpp frame data, one per processed pixel; when set, its
        /// length fixes how many pixels are processed.
        /// </summary>
        private int[] maskIndexRGB=null;
        /// <summary>
        /// Byte offsets into the 8-bit output bitmap, paired by position with MaskIndexRGB, so it
        /// needs at least as many entries.
        /// </summary>
        private int[] maskIndex;

        public int[] MaskIndexRGB
        {
            get { return maskIndexRGB; }
            set { maskIndexRGB = value; }
        }

        public int[] MaskIndex
        {
            get { return maskIndex; }
            set { maskIndex = value; }
        }

        public byte[] BackgroundImage
        {
            get { return backgroundData; }
        }

        public byte[] CurrentFrame
        { 
          get { return currentFrame; }
          set { currentFrame = value; }
        }

        public int MaxFrameCounter
        { 
          get { return maxFrameCounter; }
          set { maxFrameCounter = value; }
        }

        /// <summary>
        /// A pixel is marked when the absolute difference reaches this value; with 10, a change
        /// from 40 to 50 is marked but a change to 49 is not.
        /// </summary>
        public int HueDifferenceThreshold
        { 
          get { return hueDifferenceThreshold; }
          set { hueDifferenceThreshold = value; }
        }

        private int maxFrameCounter = 3;
        private int hueDifferenceThreshold = 10; //arbitrary chosen

        public MotionDetectionHue(byte[] anRgbLookUp) {
		  rgbLookUp = anRgbLookUp ;
          Reset(); //start things up
        }

        /// <summary>
        /// Clearing backgroundData makes the next ProcessFrame treat its frame as a new first
        /// frame, reallocating buffers and the output bitmap for that frame's size.
        /// </summary>
        public void Reset(){
            backgroundData = null;
			currentFrame = null;
			frameCounter =0;
        }
        /// <summary>
        /// Dimensions come from threshHoldImage, so this fails until ProcessFrame has run once.
        /// </summary>
        public Bitmap GetBackGroundImage(){
			Bitmap resultImage = ImageHelper.CreateGrayscaleImage(threshHoldImage.Width, threshHoldImage.Height); 
			if (maskIndex != null)
			{
				ImageHelper.DataArrayToBitamp (resultImage, threshHoldImage.Width, threshHoldImage.Height, backgroundData, maskIndex, maskIndexRGB);
			}
			else 
			{
				ImageHelper.DataArrayToBitamp (resultImage, threshHoldImage.Width, threshHoldImage.Height, backgroundData);
			}
			return resultImage;
        }

        /// <summary>
        /// Renders the absolute per-pixel difference between currentFrame and the background,
        /// masked the same way as GetBackGroundImage.
        /// </summary>
        public Bitmap GetDifferenceImage(){
			Bitmap resultImage = ImageHelper.CreateGrayscaleImage(threshHoldImage.Width, threshHoldImage.Height); 
			if (maskIndex != null)
			{
				ImageHelper.DataArrayToBitamp(resultImage, threshHoldImage.Width, threshHoldImage.Height, ImageHelper.AbsDataArrayMinusDataArrayFast(currentFrame,backgroundData), maskIndex, maskIndexRGB);
			}
			else
			{
				ImageHelper.DataArrayToBitamp(resultImage, threshHoldImage.Width, threshHoldImage.Height, ImageHelper.AbsDataArrayMinusDataArrayFast(currentFrame,backgroundData));
			}
			return resultImage;
        }
          
		public unsafe Bitmap ProcessFrame(Bitmap currentImage)
        {
			int width = currentImage.Width;
			int height = currentImage.Height;
			// Number of pixels handled: the mask length when a mask is set, otherwise width times
			// height.
			int length;
			if (maskIndexRGB != null)
			{
				length = maskIndexRGB.Length;
			}
			else
			{
				length = width * height ;
			}        
			int difference;
			int difference_qt;
			// First frame only: buffers are sized from this frame, so later frames and masks must
			// keep that size; the bitmap returned here has not been written yet.
			if (backgroundData == null)
			{
				backgroundData = new byte[length] ;
				currentFrame = new byte[length] ;
				threshHoldImage = new Bitmap(width,height,PixelFormat.Format8bppIndexed);
				BitmapData data = currentImage.LockBits(new Rectangle(0,0,width,height),ImageLockMode.ReadOnly,PixelFormat.Format24bppRgb);
					PreprocessInputImage(data,width,height,backgroundData); // initialise the background.
				currentImage.UnlockBits(data); 
				return threshHoldImage;
			}

			BitmapData currentData = currentImage.LockBits(new Rectangle(0,0,width,height),ImageLockMode.ReadOnly,PixelFormat.Format24bppRgb);
				PreprocessInputImage(currentData,width,height,currentFrame);
				// With maxFrameCounter 3, the background is updated on every third frame after the
				// first.
				if (++frameCounter == maxFrameCounter)
				{ //update the background
					frameCounter = 0 ; 
					fixed(byte* currentFramePtr= currentFrame, backgroundImagePtr = backgroundData)
					{
						byte* currentByte = currentFramePtr;
						byte* backgroundByte = backgroundImagePtr;
						for (int i=0; i< length; ++i)
						{
							// The background moves toward the current value by a sixteenth of the
							// gap, but at least 1: current 100 and background 60 give 40/16 = 2,
							// so 62, while a gap of 5 gives a step of 1.
							difference = *currentByte - *backgroundByte ;
							if(difference > 0 ){
								difference_qt = difference / 16 ;
								*backgroundByte +=(byte)( difference_qt > 1 ? difference_qt : 1 );
							}
							else if (difference < 0){
								// Negative steps are added as bytes and wrap, so adding (byte)-2,
								// which is 254, lowers the background by 2; a step never exceeds
								// the gap, so it cannot pass the current value.
								difference_qt = difference / 16 ;
								*backgroundByte +=(byte)( difference_qt < -1 ? difference_qt : -1 );
							}
							++currentByte ;
							++backgroundByte  ;
						}

					}
				}//end of background update
			currentImage.UnlockBits(currentData);
			BitmapData differenceImageData;
            differenceImageData = threshHoldImage.LockBits(new Rectangle(0,0,width,height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
				byte* bitmapDataPtr = (byte*)differenceImageData.Scan0.ToPointer() ;
				// Masked output writes only the pixels listed in MaskIndex; all others keep what
				// earlier frames wrote into this reused bitmap.
				if(maskIndexRGB != null)
				{
					fixed(int* maskPtr = maskIndex)
					{
						fixed(byte* currentFramePtr = currentFrame,backgroundImagePtr = backgroundData )
						{
							int* indexPtr = maskPtr ;
							byte* currentBytePtr = currentFramePtr;
							byte* backgroundBytePtr = backgroundImagePtr;
							for (int i=0; i<length ;++i)
							{
								difference = (*currentBytePtr - *backgroundBytePtr) ; 
								// 255 when |current - background| >= threshold, otherwise 0.
								bitmapDataPtr[(*indexPtr)] = (difference >= hueDifferenceThreshold || -difference >= hueDifferenceThreshold )  ? (byte)255  : (byte)0;
								++indexPtr ;
								++backgroundBytePtr ;
								++currentBytePtr  ;
							}

						}
					}
				}
				else //this is unmasked evry pixel of the image
				{ 
					int stride = differenceImageData.Stride;
					// Row padding of the 8-bit output; j walks the unpadded buffers while the
					// pointer skips the padding.
					int offset = stride - width;
					int j=0;
					for (int row = 0; row < height; ++row)
					{
						for (int col = 0; col < width; ++col)
						{
							difference = (currentFrame[j] - backgroundData[j]) ; 
							*bitmapDataPtr = (difference >= hueDifferenceThreshold || -difference >= hueDifferenceThreshold )  ? (byte)255  : (byte)0 ;
							++j;
							++bitmapDataPtr;
						}
						bitmapDataPtr += offset;
					}
				}
            threshHoldImage.UnlockBits(differenceImageData);
            return threshHoldImage ;
        }

		/// <summary>
		/// Fills buf with one lookup-table byte per pixel from locked 24bpp data, taken either at
		/// the MaskIndexRGB offsets or over every pixel in raster order.
		/// </summary>
		private unsafe void PreprocessInputImage(BitmapData data, int width, int height, byte[] buf)
		{
			byte * currentBytePtr = (byte *)data.Scan0.ToPointer();
			if (maskIndexRGB != null) 
			{
				fixed(byte* lutPtr= rgbLookUp, buffer=buf )
				{
					fixed(int* mskPtr=maskIndexRGB)
					{
						byte* lut = lutPtr ;
						int* indexPtr = mskPtr ;
						byte* buf_3 = buffer ;
						int length = maskIndexRGB.Length ;
						// Pixels are stored blue, green, red, so offset+2 is red, +1 green and +0
						// blue, which forms the same table index as the unmasked path.
						for(int i=0; i< length; ++i)
						{
							*buf_3 = lut[currentBytePtr[((*indexPtr)+2)] + (currentBytePtr[((*indexPtr)+1)] << 8) + (currentBytePtr[(*indexPtr)] << 16)] ;
							++indexPtr ;
							buf_3 += 1 ;
						}
					}
				}
			}
			else
			{	
				int stride = data.Stride;
				// Padding at each row end of the 24bpp data; e.g. width 10 puts 30 pixel bytes in
				// a 32-byte stride, so 2 are skipped.
				int offset = stride - width * 3;
				int nextPixel = 0;
				for (int row = 0; row < height; ++row)
				{
					for (int col = 0; col < width; ++col)
					{
						buf[nextPixel] = rgbLookUp[*(currentBytePtr+2) + *(currentBytePtr + 1) * 256 + *(currentBytePtr) * 65536];
						++nextPixel;
						currentBytePtr += 3;
					}
					currentBytePtr += offset;
				}
			}
		}
    }
}
