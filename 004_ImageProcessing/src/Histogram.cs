namespace ImageProcessing
{
 #region Histogram
 using ElbeRen.MathsAndStats;
 using NPlot;
 using System;
 using System.Collections.Generic;
 using System.Drawing;
 using System.Drawing.Imaging;

 /// <summary>
 /// One-dimensional histogram of equal-width bins over [startX, endX]; values outside the range are
 /// counted in the first or last bin rather than dropped.
 /// </summary>
 public class Histogram
 {
  protected double startX;

  private double endX;

  private double width;

  protected double factor;

  private int[] histogramBins;

  private int numberOfBins = 10;

  /// <summary>
  /// Copy constructor: Init allocates a fresh bin array, which is then replaced by a clone so the
  /// copy's counts do not share storage with the source.
  /// </summary>
  public Histogram(Histogram aHistogram)
  {
   startX = aHistogram.StartX;
   endX = aHistogram.endX;
   numberOfBins = aHistogram.numberOfBins;

   this.Init();

   histogramBins = (int[])aHistogram.histogramBins.Clone();
  }

  public Histogram(double startX, double endX)
  {
   this.startX = startX;
   this.endX = endX;

   this.Init();
  }

  public Histogram(double startX, double endX, int numberOfBins)
  {
   this.startX = startX;
   this.endX = endX;
   this.numberOfBins = numberOfBins;

   this.Init();
  }

  /// <summary>
  /// The range is taken from the data itself, so the maximum value lands exactly on endX and is
  /// clamped into the last bin.
  /// </summary>
  public Histogram(double[] someData)
  {
   // find min and max

   double min, max;

   MathHelper.FindMinMax(someData, out min, out max);

   startX = min;
   endX = max;

   this.Init();

   foreach (double value in someData)
    AddValue(value);
  }

  public Histogram(double[] someData, int numberOfBins)
  {
   // find min and max

   double min, max;

   MathHelper.FindMinMax(someData, out min, out max);

   this.numberOfBins = numberOfBins;

   startX = min;
   endX = max;

   this.Init();

   foreach (double value in someData)
    AddValue(value);
  }

  public double StartX
  {
   get { return startX; }
  }

  public double EndX
  {
   get { return endX; }
  }

  public double Factor
  {
   get { return factor; }
  }

  public int NumberOfBins
  {
   get { return numberOfBins; }
  }

  public int[] HistogramBins
  {
   get { return histogramBins; }
  }

  private void Init()
  {
   width = endX - startX;
   // Bins per unit of x. If startX equals endX the width is zero and the factor becomes infinite,
   // so every value's bin index is undefined.
   factor = numberOfBins / width;

   histogramBins = new int[numberOfBins];
   this.Reset();
  }

  public void Reset()
  {
   for (int i = 0; i < histogramBins.Length; i++)
   {
    histogramBins[i] = 0;
   }
  }

  public double[] GetBinCenters()
  {
   double[] stepDist = new double[numberOfBins];

   // These are bin start edges, not centres: with startX 0, 10 bins and width 100, entry 3 is 30,
   // not 35.
   for (int i = 0; i < numberOfBins; i++)
    stepDist[i] = startX + (1.0 / factor) * i;

   return stepDist;
  }

  public void AddValue(double aValue)
  {
   // Example: startX 0, endX 100, 10 bins gives factor 0.1, so 57 maps to bin 5; 100 maps to 10
   // and is clamped to 9.
   int bin = (int)((aValue - startX) * factor);

   if (bin >= numberOfBins)
   {
    bin = numberOfBins - 1;
   }
   else if (bin < 0)
   {
    bin = 0;
   }

   histogramBins[bin]++;
  }

  public void AddValues(IEnumerable<double> someValues)
  {
   foreach(double value in someValues)
    AddValue(value);
  }

  /// <summary>
  /// Returns the first bin holding the highest count; on an all-zero histogram this is 0.
  /// </summary>
  public int FindMaxBin()
  {
   int maxBinIndex = 0;
   int maxBinCount = 0;

   for (int i = 0; i < histogramBins.Length; i++)
   {
    if (histogramBins[i] > maxBinCount)
    {
     maxBinCount = histogramBins[i];
     maxBinIndex = i;
    }
   }

   return maxBinIndex;
  }

  public static Histogram IntensityHistogramFromBitmap(Bitmap anImage, Bitmap aMask)
  {
   Histogram hist = Histogram.Extract(anImage, aMask, new HistIntensity());

   return hist;
  }

  public static Histogram HueHistogramFromBitmap(Bitmap anImage, Bitmap aMask)
  {
   Histogram hist = Histogram.Extract(anImage, aMask, new HistHue());

   return hist;
  }

  public static Histogram SatHistogramFromBitmap(Bitmap anImage, Bitmap aMask)
  {
   Histogram hist = Histogram.Extract(anImage, aMask, new HistSat());

   return hist;
  }


  /// <summary>
  /// The placeholder histogram is returned only for an empty image array; otherwise the first
  /// extracted histogram replaces it and later ones are summed into it, so all must share the
  /// converter's range and bin count.
  /// </summary>
  public static Histogram IntensityHistogramFromBitmap(Bitmap[] anImage, Bitmap aMask)
  {
   Histogram hist = new Histogram(0, 10); //Just to get the variable right.
   bool first = true;

   for (int i = 0; i < anImage.Length; i++) 
   {
    Histogram tmpHist = Histogram.Extract(anImage[i], aMask, new HistIntensity());

    if (first) 
    {
     hist = tmpHist; 
     first = false;
    }
    else 
    {
     hist.AddHistogram(tmpHist);
    }
   }

   return hist;
  }

  public static Histogram HueHistogramFromBitmap(Bitmap[] anImage, Bitmap aMask)
  {
   Histogram hist = new Histogram(0, 10); //Just to get the variable right.
   bool first = true;

   for (int i = 0; i < anImage.Length; i++)
   {
    Histogram tmpHist = Histogram.Extract(anImage[i], aMask, new HistHue());

    if (first)
    {
     hist = tmpHist;
     first = false;
    }
    else
    {
     hist.AddHistogram(tmpHist);
    }
   }

   return hist;
  }

  public static Histogram SatHistogramFromBitmap(Bitmap[] anImage, Bitmap aMask)
  {
   Histogram hist = new Histogram(0, 10); //Just to get the variable right.
   bool first = true;

   for (int i = 0; i < anImage.Length; i++)
   {
    Histogram tmpHist = Histogram.Extract(anImage[i], aMask, new HistSat());

    if (first)
    {
     hist = tmpHist;
     first = false;
    }
    else
    {
     hist.AddHistogram(tmpHist);
    }
   }

   return hist;
  }

  public HistogramPlot GetHistogramPlot()
  {
   HistogramPlot p = new HistogramPlot();
   p.OrdinateData = histogramBins;
   // Bins of width exactly 1 are plotted at their start value; other widths are shifted by half a
   // bin to sit at the bin centre.
   double binWidth = width/numberOfBins;

   if (binWidth == 1)
    p.AbscissaData = new StartStep(startX, 1);
   else
    p.AbscissaData = new StartStep(startX + binWidth / 2, binWidth);

   p.Filled = true;
   p.BaseWidth = 1;

   return p;
  }

  /// <summary>
  /// Counts converted pixel values, reading 8bpp indexed images byte by byte and every other format
  /// as 24bpp BGR. When a mask is given, only pixels whose mask byte is non-zero count, and the
  /// mask must be at least as large as the source because it is locked with the source's size.
  /// </summary>
  private static unsafe Histogram Extract(Bitmap srcImg, Bitmap maskImage, HistConverter aHistConverter)
  {
   int imageWidth = srcImg.Width;
   int imageHeight = srcImg.Height;

   byte byte0, byte1, byte2;

   Histogram hist = new Histogram(aHistConverter.HistMin, aHistConverter.HistMax, aHistConverter.HistNumBins);

   PixelFormat pixelFormatSrc = (srcImg.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;

   // Lock source bitmap in memory
   BitmapData srcImageData = srcImg.LockBits(new Rectangle(0, 0, imageWidth, imageHeight), ImageLockMode.ReadOnly, pixelFormatSrc);

   int srcStride = srcImageData.Stride;
   // Stride is padded to a multiple of 4 bytes, so the padding is skipped after each row. Example:
   // width 10 at 24bpp uses 30 bytes in a 32-byte stride, padding 2.
   int srcPixelPadding = srcStride - ((pixelFormatSrc == PixelFormat.Format8bppIndexed) ? imageWidth : imageWidth * 3);

   if (maskImage == null)
   {
    // pointer to the source image pixel data
    byte* srcImgPtr = (byte*)srcImageData.Scan0.ToPointer();

    // go trough all image pixels
    if (pixelFormatSrc == PixelFormat.Format8bppIndexed)
    {
     for (int sY = 0; sY < imageHeight; sY++)
     {
      for (int sX = 0; sX < imageWidth; sX++)
      {
       hist.AddValue(aHistConverter.Convert(*srcImgPtr));
       srcImgPtr++;
      }

      // At the end of the line move to the beginning of the next line. Mainly needed if the images are not 
      // of the same size and if they are not 4 pixel aligned.
      srcImgPtr += srcPixelPadding;
     }          
    }
    else if (pixelFormatSrc == PixelFormat.Format24bppRgb)
    {
     for (int sY = 0; sY < imageHeight; sY++)
     {
      for (int sX = 0; sX < imageWidth; sX++)
      {
       // Memory order in 24bpp is B, G, R, so the bytes are passed to the converter as R, G, B.
       byte2 = *(srcImgPtr + 2);
       byte1 = *(srcImgPtr + 1);
       byte0 = *(srcImgPtr + 0);

       hist.AddValue(aHistConverter.Convert(byte2, byte1, byte0));

       srcImgPtr+=3;
      }

      // At the end of the line move to the beginning of the next line. Mainly needed if the images are not 
      // of the same size and if they are not 4 pixel aligned.
      srcImgPtr += srcPixelPadding;
     }          
    }
   }
   else
   {
    // Lock mask bitmap in memory
    PixelFormat pixelFormatMask = (maskImage.PixelFormat == PixelFormat.Format8bppIndexed) ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
    BitmapData maskImageData = maskImage.LockBits(new Rectangle(0, 0, imageWidth, imageHeight), ImageLockMode.ReadOnly, pixelFormatMask);

    int maskStride = maskImageData.Stride;
    int maskPixelPadding = maskStride - ((pixelFormatMask == PixelFormat.Format8bppIndexed) ? imageWidth : imageWidth * 3);
    // For a 24bpp mask only its first byte, which is blue, decides whether the pixel counts.
    int maskBytesPerPixel = (pixelFormatMask == PixelFormat.Format8bppIndexed) ? 1 : 3;

    // pointer to the source image pixel data
    byte* srcImgPtr = (byte*)srcImageData.Scan0.ToPointer();
    // pointer to the mask image pixel data
    byte* maskImgPtr = (byte*)maskImageData.Scan0.ToPointer();

    if (pixelFormatSrc == PixelFormat.Format8bppIndexed)
    {
     for (int sY = 0; sY < imageHeight; sY++)
     {
      for (int sX = 0; sX < imageWidth; sX++)
      {
       if (*maskImgPtr > 0)
       {
        hist.AddValue(aHistConverter.Convert(*srcImgPtr));
       }

       srcImgPtr++;
       maskImgPtr += maskBytesPerPixel;
      }

      // At the end of the line move to the beginning of the next line. Mainly needed if the images are not 
      // of the same size and if they are not 4 pixel aligned.
      srcImgPtr += srcPixelPadding;
      maskImgPtr += maskPixelPadding;
     }          
    }
    else if (pixelFormatSrc == PixelFormat.Format24bppRgb)
    {
     for (int sY = 0; sY < imageHeight; sY++)
     {
      for (int sX = 0; sX < imageWidth; sX++)
      {
       if (*maskImgPtr > 0)
       {
        byte2 = *(srcImgPtr + 2);
        byte1 = *(srcImgPtr + 1);
        byte0 = *(srcImgPtr + 0);

        hist.AddValue(aHistConverter.Convert(byte2, byte1, byte0));
       }

       srcImgPtr+=3;
       maskImgPtr += maskBytesPerPixel;
      }

      // At the end of the line move to the beginning of the next line. Mainly needed if the images are not 
      // of the same size and if they are not 4 pixel aligned.
      srcImgPtr += srcPixelPadding;
      maskImgPtr += maskPixelPadding;
     }          
    }

    maskImage.UnlockBits(maskImageData);
   }

   // release image memory
   srcImg.UnlockBits(srcImageData);

   return hist;
  }

  private void AddHistogram(Histogram histogram)
  {
   // Histograms are merged only when range and bin count match exactly, since bins are added index
   // by index.
   if (histogram.NumberOfBins == this.numberOfBins && histogram.StartX == this.startX && histogram.EndX == this.endX)
   {
    for (int i = 0; i < histogramBins.Length; i++)
    {
     histogramBins[i] += histogram.HistogramBins[i];
    }
   }
   else
   {
    throw new ArgumentException("The histograms are of different size.");
   }
  }
 } // Histogram
 #endregion
} // namespace
