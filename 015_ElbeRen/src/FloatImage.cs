/*
 * Holds an image as one flat float array of interleaved channels, row after row, and offers
 * conversions, arithmetic, resizing, thresholding and convolution on it. Bitmaps of 8-bit indexed
 * or 24-bit RGB format are read through LockBits into floats scaled to 0..1, and single-channel
 * results can be turned back into 8-bit bitmaps by thresholding. Width, height and channels
 * together must match the array length, because every pointer loop and index calculation relies on
 * that product. Most operations build and return a new image; SetValue, AbsEachValue, MultiplySelf
 * and Insert change this one in place. Many paths handle a single channel only.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Interfaces;
using System.Drawing; // for Bitmap
using System.Drawing.Imaging;  // for BitmapData, PixelFormat, ImageLockMode 
using ElbeRen.ColorSpace;
using System.Management;
using System.ServiceProcess;
using ElbeRen.MathsAndStats;

namespace ElbeRen
{
/// <summary>
/// Marked unsafe so that the many loops can pin the float arrays with fixed and walk them with
/// pointers.
/// </summary>
public unsafe class FloatImage : IFloatImage
{
    /// <summary>
    /// Pixel values in row-major order with channels interleaved, so one row takes width * channels
    /// floats with no padding.
    /// </summary>
    private float[] imageData;
    private int width;
    private int height;
    /// <summary>
    /// Number of floats per pixel; the bitmap constructor sets 3 for 24-bit RGB and 1 for 8-bit
    /// indexed.
    /// </summary>
    private int channels;


    /// <summary>
    /// The new array is zero-filled by the runtime, which ZeroPad and ConvolveWith rely on as their
    /// starting value.
    /// </summary>
    public FloatImage(int width, int height, int channels)
    {
        this.width = width;
        this.height = height;
        this.channels = channels;
        imageData = new float[width * channels * height];
    }

    /// <summary>
    /// The given array is stored as it is, not copied, so later writes through this image and
    /// through the caller's array change the same data. Channels is fixed at 1 and the array length
    /// is not checked against width * height.
    /// </summary>
    public FloatImage(int width, int height, float[] anImageData)
    {
        this.width = width;
        this.height = height;
        this.channels = 1;
        this.imageData = anImageData;
    }


    /// <summary>
    /// Only Format24bppRgb and Format8bppIndexed are accepted; any other pixel format throws before
    /// any pixel is read.
    /// </summary>
    public FloatImage(Bitmap anImage)
    {
        width = anImage.Width;
        height = anImage.Height;
        if (anImage.PixelFormat == PixelFormat.Format24bppRgb)
            channels = 3;
        else if (anImage.PixelFormat == PixelFormat.Format8bppIndexed)
            channels = 1;
        else
            throw new ArgumentException("Not defined for: " + anImage.PixelFormat);

        imageData = Image2FloatArray(anImage);
    }

    /// <summary>
    /// Returns a new zero-filled image of the given size; nothing from the current image is copied.
    /// </summary>
    public IFloatImage From(int aWidth, int aHeight, int aChannels)
    {
        FloatImage newFloatImage = new FloatImage(aWidth, aHeight, aChannels);
        return newFloatImage;
    }

    /// <summary>
    /// Builds an empty complex matrix of the given size and does not touch this image's data.
    /// </summary>
    public global::Interfaces.IComplexMatrixFloat GetNewComplexMatrixFloat(int aWidth, int aHeight)
    {
        return new ComplexMatrixFloat(aWidth, aHeight);
    }

    #region Properties

    /// <summary>
    /// The setters change the fields alone and never resize imageData, so after setting Width,
    /// Height or Channels the caller must also supply an array of length Width * Height * Channels
    /// or the indexers and loops will read the wrong places.
    /// </summary>
    public float[] ImageData { get { return imageData; } set { imageData = value; } }
    public int Width { get { return width; } set { width = value; } }
    public int Height { get { return height; } set { height = value; } }
    public int Channels { get { return channels; } set { channels = value; } }

    /// <summary>
    /// Reads or writes one channel of one pixel through Coord2Ind; the array bounds check is the
    /// only check on the coordinates.
    /// </summary>
    public float this[int x, int y, int channel]
    {
        get { return imageData[Coord2Ind(x, y, channel)]; }
        set { imageData[Coord2Ind(x, y, channel)] = value; }
    }

    /// <summary>
    /// Offset of a channel value in the flat array: for width 4 and 3 channels, (x 2, y 1, channel
    /// 1) gives 1 * 12 + 2 * 3 + 1 = 19.
    /// </summary>
    public int Coord2Ind(int x, int y, int channel)
    {
        return y * (width * channels) + x * channels + channel;
    }

    /// <summary>
    /// Direct access into the flat array, for callers that have already worked out the offset.
    /// </summary>
    public float this[int anIndex]
    {
        get { return imageData[anIndex]; }
        set { imageData[anIndex] = value; }
    }

    /// <summary>
    /// Number of floats in one row; width 4 with 3 channels gives 12.
    /// </summary>
    public int DataWidth
    {
        get { return width * channels; }
    }
    #endregion

    #region Min Max
    public class Stats
    {
        public float Min = 0;
        public float Max = 0;

        public override string ToString()
        {
            string str;
            str = "Min: " + Min + " Max: " + Max;
            return str;
        }
    }

    /// <summary>
    /// Minimum and maximum over every value in the array, with all channels mixed together.
    /// </summary>
    public Stats GetStats()
    {
        float min, max;
        GetMinMax(imageData, out min, out max);

        return new Stats() { Min = min, Max = max };
    }


    /// <summary>
    /// Starts min at float.MaxValue and max at float.MinValue, so an empty array returns those two
    /// values unchanged. A NaN never passes either comparison and so never becomes min or max.
    /// </summary>
    public static void GetMinMax(float[] data, out float min, out float max)
    {
        int dataLength = data.Length;
        min = float.MaxValue;
        max = float.MinValue;
        fixed (float* pdata = data)
        {
            float* I = pdata;
            for (int q = 0; q < dataLength; q++, I++)
            {
                if (*I < min) min = *I;
                if (*I > max) max = *I;
            }
        }
    }
    #endregion

    /// <summary>
    /// Copies a single-channel image into the real part of a new matrix of the same size in the
    /// same row-major order, leaving the imaginary part as the new matrix holds it. Three channels
    /// throw; any other channel count returns the matrix without copying.
    /// </summary>
    public ComplexMatrixFloat toComplexMatrixFloat()
    {
        int ofWidth = width;
        int ofHeight = height;

        ComplexMatrixFloat result = new ComplexMatrixFloat(ofWidth, ofHeight);
        if (channels == 1)
        {
            fixed (float* first = imageData)
            {
                fixed (float* firstReal = result.dataRe)
                {
                    float* I = first;
                    float* R = firstReal;
                    for (int y = 0; y < ofHeight; y++)
                    {
                        for (int x = 0; x < ofWidth; x++, R++, I++)
                        {
                            *R = *I;
                        }
                    }
                }
            }
        }
        else if (channels == 3)
            throw new ArgumentException("Not implemented for 3 channel floatImage");

        return result;
    }

    /// <summary>
    /// Same copy as toComplexMatrixFloat, but each float is widened to double in the real part of
    /// the result.
    /// </summary>
    public ComplexMatrix toComplexMatrix()
    {
        int ofWidth = width;
        int ofHeight = height;

        ComplexMatrix result = new ComplexMatrix(ofWidth, ofHeight);
        if (channels == 1)
        {
            fixed (float* first = imageData)
            {
                fixed (double* firstReal = result.dataRe)
                {
                    float* I = first;
                    double* R = firstReal;
                    for (int y = 0; y < ofHeight; y++)
                    {
                        for (int x = 0; x < ofWidth; x++, R++, I++)
                        {
                            *R = *I;
                        }
                    }
                }
            }
        }
        else if (channels == 3)
            throw new ArgumentException("Not implemented for 3 channel floatImage");

        return result;
    }
    #region conversion from bitmap to floatArray with right scaling
    /// <summary>
    /// Convert image to array of floats.
    /// </summary>
    /// <param name="image">this is the image to convert to an array of floats.</param>
    /// 
    /// <returns>Converted image as an array of floats.</returns>
    private static float[] Image2FloatArray(Bitmap image)
    {
        int width = image.Width;
        int height = image.Height;
        float[] dstImage = null;
        // For indexed images the raw index byte is scaled, not the colour the palette maps it to.
        if (image.PixelFormat == PixelFormat.Format8bppIndexed)
        {
            dstImage = new float[width * height];

            // lock image
            BitmapData srcData = image.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format8bppIndexed);

            int stride = srcData.Stride;
            // Bytes at the end of each bitmap row that hold no pixel: width 5 with a stride of 8
            // gives 3 bytes that are jumped over after each row.
            int offset = stride - width;
            int k = 0;
            unsafe
            {
                fixed (float* pDstImage = dstImage)
                {
                    float* dst = pDstImage;
                    byte* src = (byte*)srcData.Scan0.ToPointer();
                    // Maps bytes 0..255 to 0..1, so 255 becomes 1.0 and 128 becomes about 0.502.
                    float scale = 1f / 255f;

                    // for each line
                    for (int y = 0; y < height; ++y)
                    {
                        // for each pixel
                        for (int x = 0; x < width; ++x, ++k)
                        {
                            *dst = (*src) * scale;
                            ++src; ++dst;
                        }
                        src += offset;
                    }
                }
            }
            // The locked bits must be unlocked before the bitmap is used again.
            image.UnlockBits(srcData);
        }
        else if (image.PixelFormat == PixelFormat.Format24bppRgb)
        {
            // Three floats per pixel, kept in the byte order GDI+ stores Format24bppRgb in memory,
            // which is blue, green, red; channel 0 therefore holds blue.
            dstImage = new float[width * height * 3];

            BitmapData srcData = image.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format24bppRgb);

            int stride = srcData.Stride;
            // Each row holds width * 3 bytes of pixels; width 5 gives 15 bytes, so a stride of 16
            // leaves 1 padding byte to skip.
            int offset = stride - width * 3;
            int k = 0;
            unsafe
            {
                fixed (float* pDstImage = dstImage)
                {
                    float* dst = pDstImage;
                    byte* src = (byte*)srcData.Scan0.ToPointer();
                    float scale = 1f / 255f;

                    // for each line
                    for (int y = 0; y < height; ++y)
                    {
                        // for each pixel
                        for (int x = 0; x < width; ++x, k += 3)
                        {
                            *(dst + 2) = *(src + 2) * scale;
                            *(dst + 1) = *(src + 1) * scale;
                            *(dst) = *(src) * scale;
                            // Both pointers move by one whole pixel of three values, keeping
                            // destination channel order equal to the source byte order.
                            dst += 3;
                            src += 3;
                        }
                        src += offset;
                    }
                }
            }
            image.UnlockBits(srcData);
        }
        return dstImage;
    }
    #endregion

    #region save to textFile
    /// <summary>
    /// Joins the first maxLength values into one comma-separated string with a trailing comma; 0
    /// means the whole array, and a value larger than the array length throws when the index runs
    /// past the end.
    /// </summary>
    private string Data2Ascii(int maxLength)
    {
        if (maxLength == 0)
            maxLength = imageData.Length;

        string textLine = "";
        for (int i = 0; i < maxLength; i++)
        {
            float num = imageData[i];
            // Each value is turned into text with the default float-to-string conversion of the
            // running culture.
            textLine += num + ",";
        }
        return textLine;
    }

    /// <summary>
    /// Writes the text from Data2Ascii to the file, creating it or overwriting an existing one, and
    /// closes the writer through using.
    /// </summary>
    public void SaveDataToTextFile(string aFileName, int maxLength)
    {
        string asciiContent = Data2Ascii(maxLength);
        using (StreamWriter file = new StreamWriter(aFileName)) file.Write(asciiContent);
    }
    #endregion

    #region static conversion from FloatImage to bitmap..
    /// <summary>
    /// Makes a black-and-white 8-bit bitmap in which a value strictly above thresh becomes 255 and
    /// anything else 0; with thresh 0.5, a value of 0.5 gives 0 and 0.51 gives 255.
    /// </summary>
    public static Bitmap GreaterThanThresholdImage(FloatImage aFloatImage, float thresh)
    {
        int imageWidth = aFloatImage.Width;
        int imageHeight = aFloatImage.Height;
        Bitmap newDstImage = null;
        float[] dstImage = aFloatImage.ImageData;

        if (aFloatImage.Channels == 1)
        {
            newDstImage = new Bitmap(imageWidth, imageHeight, PixelFormat.Format8bppIndexed);

            // The bitmap is locked WriteOnly and its buffer is written through the pointer. The
            // stride offset is skipped so that the padding bytes are not written over.
            BitmapData dstData = newDstImage.LockBits(
                new Rectangle(0, 0, imageWidth, imageHeight),
                ImageLockMode.WriteOnly,
                PixelFormat.Format8bppIndexed);

            int strideDst = dstData.Stride;
            // The bitmap row is stride bytes long but only imageWidth of them are written, so the
            // pointer jumps the rest to reach the next row.
            int offsetDst = strideDst - imageWidth;
            int k = 0;
            unsafe
            {
                fixed (float* pDstImage = dstImage)
                {
                    float* dst = pDstImage;
                    byte* src = (byte*)dstData.Scan0.ToPointer();
                    // for each line
                    for (int y = 0; y < imageHeight; ++y)
                    {
                        // for each pixel
                        for (int x = 0; x < imageWidth; ++x, ++k)
                        {
                            *(src) = *dst > thresh ? (byte)255 : (byte)0;
                            ++src; ++dst;
                        }
                        src += offsetDst;
                    }
                }
            }
            newDstImage.UnlockBits(dstData);
        }
        // For images with other than one channel no bitmap is made and null is returned.
        return newDstImage;
    }

    /// <summary>
    /// Marks with 255 only values strictly between the two limits; both limits are excluded, so
    /// with 0.2 and 0.8 the values 0.2 and 0.8 both give 0. Returns null for images with other than
    /// one channel.
    /// </summary>
    public static Bitmap InBetweenValuesImage(FloatImage aFloatImage, float minThresh, float maxThresh)
    {
        int imageWidth = aFloatImage.Width;
        int imageHeight = aFloatImage.Height;
        Bitmap newDstImage = null;
        float[] dstImage = aFloatImage.ImageData;

        if (aFloatImage.Channels == 1)
        {
            newDstImage = new Bitmap(imageWidth, imageHeight, PixelFormat.Format8bppIndexed);

            BitmapData dstData = newDstImage.LockBits(
                new Rectangle(0, 0, imageWidth, imageHeight),
                ImageLockMode.WriteOnly,
                PixelFormat.Format8bppIndexed);

            int strideDst = dstData.Stride;
            int offsetDst = strideDst - imageWidth;
            int k = 0;
            unsafe
            {
                fixed (float* pDstImage = dstImage)
                {
                    float* dst = pDstImage;
                    byte* src = (byte*)dstData.Scan0.ToPointer();

                    // for each line
                    for (int y = 0; y < imageHeight; ++y)
                    {
                        // for each pixel
                        for (int x = 0; x < imageWidth; ++x, ++k)
                        {
                            *(src) = (*dst > minThresh && *dst < maxThresh) ? (byte)255 : (byte)0;
                            ++src; ++dst;
                        }
                        src += offsetDst;
                    }
                }
            }
            newDstImage.UnlockBits(dstData);
        }
        return newDstImage;
    }
    #endregion

    #region convert image to floatImages of different color space
    /// <summary>
    /// Builds a single-channel image whose value at each pixel is whatever RGB2Hfast returns for
    /// that pixel, converted to float; only 24-bit RGB bitmaps are accepted.
    /// </summary>
    public static FloatImage HueFromImage(Bitmap srcImg)
    {
        if (srcImg.PixelFormat != PixelFormat.Format24bppRgb)
            throw new ArgumentException("Bitmap has the wrong pixel format. Required: PixelFormat.Format24bppRgb, supplied: " + srcImg.PixelFormat);

        int width = srcImg.Width;
        int height = srcImg.Height;
        BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);


        ElbeRen.ColorSpace.ColorConverter convertor = ElbeRen.ColorSpace.ColorConverter.GetColorConverter();
        FloatImage outImage = new FloatImage(width, height, 1);

        // Padding bytes at the end of each source row, skipped so that each new row starts at the
        // right pixel.
        int offsetSrc = srcData.Stride - width * 3;
        float[] dstImage = outImage.ImageData;
        double hue;
        unsafe
        {
            byte* src = (byte*)srcData.Scan0.ToPointer();
            fixed (float* pDstImage = dstImage)
            {
                float* dst = pDstImage;
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        // Memory holds blue, green, red, so the bytes are passed in reverse to
                        // give the converter red, green, blue.
                        hue = convertor.RGB2Hfast(*(src + 2), *(src + 1), *src);
                        *dst = (float)hue;
                        src += 3; ++dst;
                    }
                    src += offsetSrc;
                }
            }
        }
        srcImg.UnlockBits(srcData);
        return outImage;
    }

    /// <summary>
    /// Same walk as HueFromImage, but each pixel gets the value RGB2Sfast returns.
    /// </summary>
    public static FloatImage SatFromImage(Bitmap srcImg)
    {
        if (srcImg.PixelFormat != PixelFormat.Format24bppRgb)
            throw new ArgumentException("Bitmap has the wrong pixel format. Required: PixelFormat.Format24bppRgb, supplied: " + srcImg.PixelFormat);

        int width = srcImg.Width;
        int height = srcImg.Height;
        BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);


        ElbeRen.ColorSpace.ColorConverter convertor = ElbeRen.ColorSpace.ColorConverter.GetColorConverter();
        FloatImage outImage = new FloatImage(width, height, 1);

        int offsetSrc = srcData.Stride - width * 3;
        float[] dstImage = outImage.ImageData;
        double sat;
        unsafe
        {
            byte* src = (byte*)srcData.Scan0.ToPointer();
            fixed (float* pDstImage = dstImage)
            {
                float* dst = pDstImage;
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        sat = convertor.RGB2Sfast(*(src + 2), *(src + 1), *src);
                        *dst = (float)sat;
                        src += 3; ++dst;
                    }
                    src += offsetSrc;
                }
            }
        }
        srcImg.UnlockBits(srcData);
        return outImage;
    }

    /// <summary>
    /// Same walk as HueFromImage, but uses the static RGB2V, so no converter object is fetched.
    /// </summary>
    public static FloatImage ValFromImage(Bitmap srcImg)
    {
        if (srcImg.PixelFormat != PixelFormat.Format24bppRgb)
            throw new ArgumentException("Bitmap has the wrong pixel format. Required: PixelFormat.Format24bppRgb, supplied: " + srcImg.PixelFormat);

        int width = srcImg.Width;
        int height = srcImg.Height;
        BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

        FloatImage outImage = new FloatImage(width, height, 1);

        int offsetSrc = srcData.Stride - width * 3;
        float[] dstImage = outImage.ImageData;
        double val;
        unsafe
        {
            byte* src = (byte*)srcData.Scan0.ToPointer();
            fixed (float* pDstImage = dstImage)
            {
                float* dst = pDstImage;
                for (int y = 0; y < height; ++y)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        // Bytes are passed as red, green, blue by reading the blue-green-red
                        // memory layout backwards.
                        val = ElbeRen.ColorSpace.ColorConverter.RGB2V(*(src + 2), *(src + 1), *src);
                        *dst = (float)val;
                        src += 3; ++dst;
                    }
                    src += offsetSrc;
                }
            }
        }
        srcImg.UnlockBits(srcData);
        return outImage;
    }
    #endregion

    #region changing size
    /// <summary>
    /// Places this image inside a larger zero-filled one. When the extra space is odd the larger
    /// share goes before the image: widening 5 to 8 gives 3 extra, Ceiling(1.5) = 2, so columns 0
    /// and 1 are zero, 2 to 6 hold the image and 7 is zero.
    /// </summary>
    public IFloatImage ZeroPad(int aWidth, int aHeight)
    {
        if (channels != 1)
            throw new ArgumentException("Only implmeneted for 1 channel");

        FloatImage b = new FloatImage(aWidth, aHeight, channels);
        int xtra_wide = aWidth - width;
        int xtra_heig = aHeight - height;
        // The target is expected to be at least as large as this image; Insert does no bounds
        // checks of its own.
        int xstart = (int)Math.Ceiling(xtra_wide * 0.5);
        int ystart = (int)Math.Ceiling(xtra_heig * 0.5);
        b.Insert(this, xstart, ystart);
        return b;
    }


    /// <summary>
    /// Undoes ZeroPad by cutting the centre back out with the same rounding, so 8 columns cut to 5
    /// start at column Ceiling(1.5) = 2, where ZeroPad placed them.
    /// </summary>
    public IFloatImage UnZeroPad(int aWidth, int aHeight)
    {
        if (channels != 1)
            throw new ArgumentException("Only implmeneted for 1 channel");

        FloatImage b = new FloatImage(aWidth, aHeight, 1);
        int xtra_wide = (Width - aWidth);
        int xtra_heig = (Height - aHeight);
        int xstart = (int)Math.Ceiling(xtra_wide * 0.5);
        int ystart = (int)Math.Ceiling(xtra_heig * 0.5);
        this.CutOut(b, xstart, ystart);
        return b;
    }

    /// <summary>
    /// Swaps the four quadrants of a single-channel image diagonally into a new image: top-left
    /// with bottom-right and top-right with bottom-left. For width 8 and height 6, startX is 4 and
    /// startY is 3, so pixel (0,0) moves to (4,3) and (4,3) moves to (0,0).
    /// </summary>
    public IFloatImage RemoveFFTShift()
    {
        var width = this.Width;
        var height = this.Height;
        var startX = (int)Math.Floor(width * 0.5);
        var startY = (int)Math.Floor(height * 0.5);

        var output = new FloatImage(width, height, 1);

        unsafe
        {
            fixed (float* pSrc = this.imageData, pDst = output.imageData)
            {
                var src = pSrc;
                var dst = pDst;

                for (int x = 0; x <= startX - 1; x++)
                {
                    for (int y = 0; y <= startY - 1; y++)
                    {
                        // Indices are worked out with this image's Coord2Ind, which fits the
                        // output as well because both images have the same width.
                        var src1 = Coord2Ind(x + startX, y + startY, 0);
                        var src2 = Coord2Ind(x, y, 0);
                        var src3 = Coord2Ind(x + startX, y, 0);
                        var src4 = Coord2Ind(x, y + startY, 0);


                        dst[src1] = src[src2];
                        dst[src2] = src[src1];
                        dst[src3] = src[src4];
                        dst[src4] = src[src3];
                    }
                }
            }
        }

        return output;

    }


    #endregion

    #region changing size
    /// <summary>
    /// Copies a window the size of b, starting at (startx, starty) in this image, into b. Offsets
    /// count one float per pixel, so this is only right for single-channel images, as UnZeroPad
    /// checks before calling.
    /// </summary>
    private void CutOut(FloatImage b, int startx, int starty)
    {
        int imH = b.width;
        int imV = b.height;
        int startLooper = width - b.width;

        fixed (float* firstDst = b.imageData, firstSrc = imageData)
        {

            float* pdst = firstDst;
            float* psrc = firstSrc;
            // Moves the source pointer to the window's top-left corner: row starty, column startx.
            psrc += (width * starty) + startx;

            for (int y = 0; y < imV; y++)
            {
                for (int x = 0; x < imH; x++, psrc++, pdst++)
                {
                    *pdst = *psrc;
                }
                // After b.width values the pointer is at the end of the window's row, and skipping
                // width - b.width lands on the window's left edge one row down; width 8 with
                // b.width 5 skips 3.
                psrc += startLooper;
            }
        }
    }


    /// <summary>
    /// Writes all of b into this image with b's top-left at (startx, starty), overwriting what is
    /// there. There is no bounds check, so b must fit inside this image at that offset; both images
    /// are treated as single-channel.
    /// </summary>
    public void Insert(FloatImage b, int startx, int starty)
    {
        if (channels != 1)
            throw new ArgumentException("Only implmeneted for 1 channel");

        int imH = b.width;
        int imV = b.height;
        // Floats to jump in the destination after each copied row to reach the same column on the
        // next row.
        int startLooper = width - b.width;

        fixed (float* firstDst = imageData, firstSrc = b.imageData)
        {

            float* pdst = firstDst;
            float* psrc = firstSrc;
            // Points at the destination pixel that receives b's top-left value.
            pdst += (width * starty) + startx;

            for (int y = 0; y < imV; y++)
            {
                for (int x = 0; x < imH; x++, psrc++, pdst++)
                {
                    *pdst = *psrc;
                }
                pdst += startLooper;
            }
        }
    }

    #endregion


    #region Per value operations
    /// <summary>
    /// Sets every value of every channel to aValue in place.
    /// </summary>
    public void SetValue(float aValue)
    {
        int numElements = imageData.Length;
        fixed (float* firstDst = imageData)
        {
            float* pdst = firstDst;
            for (int n = 0; n < numElements; n++, pdst++)
            {
                *pdst = aValue;
            }
        }
    }

    /// <summary>
    /// Replaces each value by its absolute value in place.
    /// </summary>
    public void AbsEachValue()
    {
        int numElements = imageData.Length;
        fixed (float* first = imageData)
        {
            float* p = first;
            for (int n = 0; n < numElements; n++, p++)
            {
                *p = (*p > 0) ? *p : -(*p);
            }
        }
    }

    /// <summary>
    /// Returns a copy of this image in which each value becomes 0 where the mask value at the same
    /// index is greater than 0, and stays unchanged otherwise. The mask must hold at least as many
    /// values as this image.
    /// </summary>
    public FloatImage RemoveMask(FloatImage aMask)
    {
        FloatImage c = new FloatImage(this.Width, this.Height, this.Channels);
        int numElements = imageData.Length;
        fixed (float* firstDst = c.imageData, firstSrc = imageData, firstMask = aMask.imageData)
        {
            float* pdst = firstDst;
            float* psrc = firstSrc;
            float* pmask = firstMask;
            for (int n = 0; n < numElements; n++, pdst++, psrc++, pmask++)
            {
                *pdst = (*pmask > 0) ? 0 : *psrc;
            }
        }
        return c;
    }

    /// <summary>
    /// Scales this image in place; Multiply gives the same result as a new image.
    /// </summary>
    public void MultiplySelf(float b)
    {
        int numElements = imageData.Length;
        fixed (float* first = imageData)
        {
            float* p = first;
            for (int n = 0; n < numElements; n++, p++)
            {
                *p = (*p) * b;
            }
        }
    }

    /// <summary>
    /// Returns a new image with each value scaled by b, leaving this one unchanged.
    /// </summary>
    public IFloatImage Multiply(float b)
    {
        FloatImage c = new FloatImage(this.Width, this.Height, this.Channels);
        int numElements = imageData.Length;
        fixed (float* firstSrc = imageData, firstDest = c.imageData)
        {
            float* psrc = firstSrc;
            float* pdest = firstDest;
            for (int n = 0; n < numElements; n++, psrc++, pdest++)
            {
                *pdest = (*psrc) * b;
            }
        }
        return c;
    }

    /// <summary>
    /// Returns a new image holding the square of each value; negative values become positive.
    /// </summary>
    public FloatImage SquareEachValue()
    {
        FloatImage a = new FloatImage(this.Width, this.Height, this.Channels);
        int numElements = imageData.Length;
        fixed (float* pFFirst = a.imageData, psrc = imageData)
        {
            float* dst = pFFirst;
            float* src = psrc;
            for (int n = 0; n < numElements; n++, dst++, src++)
            {
                *dst = (*src) * (*src);
            }
        }
        return a;
    }

    /// <summary>
    /// The image operators work value by value over a's length and give a result shaped like a, so
    /// b must hold at least as many values as a.
    /// </summary>
    public static FloatImage operator +(FloatImage a, FloatImage b)
    {
        FloatImage c = new FloatImage(a.Width, a.Height, a.Channels);
        int numElements = a.imageData.Length;
        fixed (float* firstDst = c.imageData, firstA = a.imageData, firstB = b.imageData)
        {
            float* dst = firstDst;
            float* pa = firstA;
            float* pb = firstB;

            for (int n = 0; n < numElements; n++, dst++, pa++, pb++)
            {
                *dst = *pa + *pb;
            }
        }
        return c;
    }

    public static FloatImage operator +(FloatImage a, float b)
    {
        FloatImage c = new FloatImage(a.Width, a.Height, a.Channels);
        int numElements = a.imageData.Length;
        fixed (float* firstDst = c.imageData, firstA = a.imageData)
        {
            float* dst = firstDst;
            float* pa = firstA;

            for (int n = 0; n < numElements; n++, dst++, pa++)
            {
                *dst = *pa + b;
            }
        }
        return c;
    }

    public static FloatImage operator -(FloatImage a, FloatImage b)
    {
        FloatImage c = new FloatImage(a.Width, a.Height, a.Channels);
        int numElements = a.imageData.Length;
        fixed (float* firstDst = c.imageData, firstA = a.imageData, firstB = b.imageData)
        {
            float* dst = firstDst;
            float* pa = firstA;
            float* pb = firstB;

            for (int n = 0; n < numElements; n++, dst++, pa++, pb++)
            {
                *dst = *pa - *pb;
            }
        }
        return c;
    }

    public static FloatImage operator -(FloatImage a, float b)
    {
        FloatImage c = new FloatImage(a.Width, a.Height, a.Channels);
        int numElements = a.imageData.Length;
        fixed (float* firstDst = c.imageData, firstA = a.imageData)
        {
            float* dst = firstDst;
            float* pa = firstA;

            for (int n = 0; n < numElements; n++, dst++, pa++)
            {
                *dst = *pa - b;
            }
        }
        return c;
    }

    /// <summary>
    /// Negates each value into a new image.
    /// </summary>
    public static FloatImage operator -(FloatImage a)
    {
        FloatImage c = new FloatImage(a.Width, a.Height, a.Channels);
        int numElements = a.imageData.Length;
        fixed (float* firstDst = c.imageData, firstA = a.imageData)
        {
            float* dst = firstDst;
            float* pa = firstA;

            for (int n = 0; n < numElements; n++, dst++, pa++)
            {
                *dst = -*pa;
            }
        }
        return c;
    }

    public static FloatImage operator *(FloatImage a, FloatImage b)
    {
        FloatImage c = new FloatImage(a.Width, a.Height, a.Channels);
        int numElements = a.imageData.Length;
        fixed (float* firstDst = c.imageData, firstA = a.imageData, firstB = b.imageData)
        {
            float* dst = firstDst;
            float* pa = firstA;
            float* pb = firstB;

            for (int n = 0; n < numElements; n++, dst++, pa++, pb++)
            {
                *dst = *pa * *pb;
            }
        }
        return c;
    }

    public static FloatImage operator *(FloatImage a, float b)
    {
        FloatImage c = new FloatImage(a.Width, a.Height, a.Channels);
        int numElements = a.imageData.Length;
        fixed (float* firstDst = c.imageData, firstA = a.imageData)
        {
            float* dst = firstDst;
            float* pa = firstA;

            for (int n = 0; n < numElements; n++, dst++, pa++)
            {
                *dst = *pa * b;
            }
        }
        return c;
    }

    /// <summary>
    /// Divides value by value; by the float rules a zero divisor gives infinity or NaN instead of
    /// throwing.
    /// </summary>
    public static FloatImage operator /(FloatImage a, FloatImage b)
    {
        FloatImage c = new FloatImage(a.Width, a.Height, a.Channels);
        int numElements = a.imageData.Length;
        fixed (float* firstDst = c.imageData, firstA = a.imageData, firstB = b.imageData)
        {
            float* dst = firstDst;
            float* pa = firstA;
            float* pb = firstB;

            for (int n = 0; n < numElements; n++, dst++, pa++, pb++)
            {
                *dst = *pa / *pb;
            }
        }
        return c;
    }

    public static FloatImage operator /(FloatImage a, float b)
    {
        FloatImage c = new FloatImage(a.Width, a.Height, a.Channels);
        int numElements = a.imageData.Length;
        fixed (float* firstDst = c.imageData, firstA = a.imageData)
        {
            float* dst = firstDst;
            float* pa = firstA;

            for (int n = 0; n < numElements; n++, dst++, pa++)
            {
                *dst = *pa / b;
            }
        }
        return c;
    }
    #endregion

    #region convolutions
    /// <summary>
    /// Convolves a single-channel image with a single-channel kernel into a new image of the same
    /// size. Kernel positions that fall outside the image are left out of the sum, which treats the
    /// border as zero.
    /// </summary>
    public FloatImage ConvolveWith(FloatImage aKernel)
    {
        if (channels != 1 || aKernel.channels != 1)
            throw new ArgumentException("Only implemeneted for single channel FloatImage so far");

        int maskWidth = aKernel.width;
        int maskHeight = aKernel.Height;

        int bWidth = width;
        int bHeight = height;
        FloatImage b = new FloatImage(bWidth, bHeight, 1);

        // The column offset comes from centreY, half the kernel width, and the row offset from
        // centreX, half the kernel height; a 3x3 kernel gives 1 for both.
        int centreY = maskWidth / 2;
        int centreX = maskHeight / 2;

        fixed (float* firstMask = imageData, firstB = b.imageData, firstC = aKernel.imageData)
        {
            float* pSrc = firstMask;
            float* pDst = firstB;
            float* pMask = firstC;

            for (int y = 0; y < bHeight; ++y)
            {
                for (int x = 0; x < bWidth; ++x, ++pDst)
                {
                    for (int i = 0; i < maskHeight; ++i)
                    {
                        // The kernel is read flipped in both directions (kk and jj), which makes
                        // this a convolution and not a correlation.
                        int kk = maskHeight - 1 - i;

                        for (int j = 0; j < maskWidth; ++j)
                        {
                            int jj = maskWidth - 1 - j;
                            int tmpy = y + (i - centreX);
                            int tmpx = x + (j - centreY);
                            // With a 3x3 kernel, output (0,0) only takes terms where i and j are 1
                            // or 2, since i or j of 0 points at row or column -1.
                            if (tmpy >= 0 && tmpy < bHeight && tmpx >= 0 && tmpx < bWidth)
                            {
                                *pDst += ((pSrc[((tmpy) * bWidth) + (tmpx)]) * (pMask[(kk * maskWidth) + jj]));
                            }
                        }
                    }
                }
            }
        }

        return b;
    }
    #endregion

    #region Printing Related Functionality
    /// <summary>
    /// Gives "[640x480]" for one channel and "[640x480x3]" for more.
    /// </summary>
    public override string ToString()
    {
        string str;
        str = "[" + width + "x" + height;
        if (channels > 1)
            str += "x" + channels;
        str += "]";
        return str;
    }
    #endregion    // Printing Related Functionality

}
}
