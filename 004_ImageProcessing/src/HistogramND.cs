using System;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace ImageProcessing
{
  /// <summary>
  /// Multi-dimensional histogram stored as one flat array, with the first dimension varying
  /// fastest.
  /// </summary>
  public class HistogramND
  {

    private double[] startXs, endXs, widths;
    protected double[] factors;
    private int[] numberOfBins;
    private int totalNumberOfBins;

    private int numberOfSamples;

    private int[] histogramBins;

    private int numberOfDimensions;
    private int[] dimFactors;

    private int defaultNumberOfDimBins = 10;

    public HistogramND()
    {
    }


    public HistogramND(double[] startX, double[] endX)
    {
      int[] tmpNumberOfBins = new int[startX.Length];
      for (int i = 0; i < tmpNumberOfBins.Length; i++)
      {
        tmpNumberOfBins[i] = defaultNumberOfDimBins;
      }

      init(startX, endX, tmpNumberOfBins);
    }


    public HistogramND(double[] startX, double[] endX, int[] aNumberOfBins)
    {
      init(startX, endX, aNumberOfBins);

    }


    private void init(double[] startX, double[] endX, int[] aNumberOfBins)
    {


      if (startX.Length != endX.Length || endX.Length != aNumberOfBins.Length )
      {
        throw new ArgumentException("all parameters must have the same dimension.");
      }

      startXs = startX;
      endXs = endX;
      numberOfBins = aNumberOfBins;
      numberOfDimensions = startXs.Length;
      // Total bins is the product of the bins per dimension, for example 10 x 10 x 10 = 1000.
      totalNumberOfBins = numberOfBins[0];
      for (int i = 1; i < numberOfBins.Length; i++)
      {
        totalNumberOfBins *= numberOfBins[i];
      }

      widths = new double[numberOfDimensions];
      factors = new double[numberOfDimensions];

      dimFactors = new int[numberOfDimensions];
      // dimFactors[i] is the stride of dimension i in the flat array: for bins {4, 5, 6} it is {1,
      // 4, 20}.
      dimFactors[0] = 1;

      for (int i = 0; i < numberOfDimensions; i++)
      {
        widths[i] = endXs[i] - startXs[i];
        factors[i] = numberOfBins[i] / widths[i];

        if (i != 0)
          dimFactors[i] = numberOfBins[i - 1] * dimFactors[i - 1];
      }

      histogramBins = new int[totalNumberOfBins];
      reset();
    }

    public int[] HistogramBins
    {
      get { return histogramBins; }
      // Setting the bins does not update numberOfSamples or check the array's length.
      set { histogramBins = value; }
    }

    public int NumberOfSamples
    {
      get { return numberOfSamples; }
    }


    public void reset()
    {
      for (int i = 0; i < histogramBins.Length; i++)
      {
        histogramBins[i] = 0;
      }
      numberOfSamples = 0;
    }

    /// <summary>
    /// fill the histogram with raw data.
    /// </summary>
    /// <param name="values">raw data values</param>
    public void addValue(double[] values)
    {
      int bin = 0;
      int[] cubeIndex = new int[numberOfDimensions];
      for (int i = 0; i < numberOfDimensions; i++)
      {
        // Each coordinate is clamped into its own range as in the 1D histogram, then combined
        // using the strides.
        cubeIndex[i] = (int)((values[i] - startXs[i]) * factors[i]);

        if (cubeIndex[i] >= numberOfBins[i])
        {
          cubeIndex[i] = numberOfBins[i] - 1;
        }
        else if (cubeIndex[i] < 0)
        {
          cubeIndex[i] = 0;
        }

        bin += dimFactors[i] * cubeIndex[i];
      }

      histogramBins[bin]++;
      numberOfSamples++;
    }

    /// <summary>
    /// Add a histogram to the current one.
    /// </summary>
    /// <param name="aHistToAdd">histogram to add</param>
    public void addHistogram(HistogramND aHistToAdd)
    {

      // Only the total lengths are compared, so histograms with the same total but a different
      // shape are still added.
      if (histogramBins.Length != aHistToAdd.HistogramBins.Length)
      {
        throw new ArgumentException("Histograms need to be of same size.");
      }

      for (int i = 0; i < histogramBins.Length; i++)
      {
        histogramBins[i] += aHistToAdd.HistogramBins[i];
      }
      numberOfSamples += aHistToAdd.NumberOfSamples;
    }

    public void addNormalisedHistogram(HistogramND aHistToAdd)
    {      
      
      if (histogramBins.Length != aHistToAdd.HistogramBins.Length)
      {
        throw new ArgumentException("Histograms need to be of same size.");
      }
      int oldNumberOfSamples = numberOfSamples;
      numberOfSamples = 0;

      for (int i = 0; i < histogramBins.Length; i++)
      {
        // Each bin becomes the average of the two normalised bins scaled back to the combined
        // sample count; truncation to int means the new numberOfSamples may be slightly below the
        // sum of both counts. An empty histogram on either side is ignored.
        double pdfIndex = oldNumberOfSamples == 0 ? 0 : histogramBins[i] / (double)oldNumberOfSamples;
        double pdfAddIndex = aHistToAdd.NumberOfSamples == 0 ? pdfIndex : aHistToAdd.HistogramBins[i] / (double)aHistToAdd.NumberOfSamples;
        if (oldNumberOfSamples == 0) pdfIndex = pdfAddIndex;

        histogramBins[i] = (int)(((pdfIndex+pdfAddIndex)/2) * (oldNumberOfSamples+aHistToAdd.NumberOfSamples));
        numberOfSamples += histogramBins[i];
      }
    }

    /// <summary>
    /// Finds the bin with the greatest occurance and returns the index of that bin.
    /// Use the function ind2sub( maxBin ) to get the sub index to the bin
    /// </summary>
    public int findMaxBinLin()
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

    /// <summary>
    /// Finds the bin with the greatest occurance and returns the index of that bin.
    /// </summary>
    public int[] findMaxBin()
    {
      return ind2sub(findMaxBinLin());
    }

    /// <summary>
    /// Results come out last dimension first: with strides {1, 4, 20}, index 27 gives {1, 1, 3},
    /// i.e. dimension 2, then 1, then 0.
    /// </summary>
    private int[] ind2sub(int linIndex)
    {
      int[] retVal = new int[numberOfDimensions];
      int idx = 0;
      for (int i = retVal.Length-1; i >=0; i--)
      {
        retVal[idx] = linIndex / dimFactors[i];
        linIndex = linIndex % dimFactors[i];
        idx++;        
      }

      return retVal;
    }

    /// <summary>
    /// Expects the subscript in the same reversed order that ind2sub returns, so subIndex[0]
    /// belongs to the last dimension.
    /// </summary>
    private int sub2ind(int[] subIndex)
    {
      int retVal = 0;
      int idx = subIndex.Length - 1;
      for (int i = 0; i < numberOfDimensions; i++)
      {
        retVal += dimFactors[idx] * subIndex[i];
        idx--;
      }
      
      return retVal;
    }

    public int GetValue(int[] subIndex)
    {
      return histogramBins[sub2ind(subIndex)];
    }

    public void SetValue(int[] subIndex, int value)
    {
      histogramBins[sub2ind(subIndex)] = value;
    }

    /// <summary>
    /// Calculate mean square difference between histA and histB
    /// </summary>
    /// <param name="histA"></param>
    /// <param name="histB"></param>
    public static double MeanSquareDifference(HistogramND histA, HistogramND histB)
    {
      double meanSquareDiff = 0;

      // Bins are normalised by each histogram's sample count before comparing, so histograms with
      // different totals can be compared; an empty histogram gives infinities or NaN.
      double invA = 1.0 / histA.NumberOfSamples;
      double invB = 1.0 / histB.NumberOfSamples;

      for (int i = 0; i < histA.HistogramBins.Length; i++)
      {
        double diff = histA.HistogramBins[i] * invA - histB.HistogramBins[i] * invB;
        
        meanSquareDiff += diff * diff;
      }
      meanSquareDiff /= histA.totalNumberOfBins;

      return meanSquareDiff;

    }


    /// <summary>
    /// Extracts a bitmap from the 2d histogram. Bin values above 255 are clamped to 255.
    /// </summary>
    /// <param name="aHist">The histogram to extract the bitmap from</param>
    /// <returns>A brightness map of the 2d histogram.</returns>
    public static System.Drawing.Bitmap hist2DtoBitamp(HistogramND aHist)
    {
      Bitmap out2DMap = new Bitmap(aHist.numberOfBins[0], aHist.numberOfBins[1], System.Drawing.Imaging.PixelFormat.Format32bppRgb);
      for (int x = 0; x < aHist.numberOfBins[0]; x++)
      {
        for (int y = 0; y < aHist.numberOfBins[1]; y++)
        {
          // Because sub2ind reverses the subscript, y is given first so x indexes the first dimension.
          int col = aHist.GetValue(new int[] { y, x });

          if (col > 255)
          {
            col = 255;
          }

          out2DMap.SetPixel(x, y, Color.FromArgb(col, col, col));
        }
      }

      return out2DMap;
    }

    public static System.Drawing.Bitmap hist3DtoBitamp(HistogramND aHist, int slice )
    {
      // The bitmap size uses the first two dimensions' bin counts, while the subscript { slice, y,
      // x } is applied in reversed order, with slice going to the last dimension.
      Bitmap out2DMap = new Bitmap(aHist.numberOfBins[0], aHist.numberOfBins[1], System.Drawing.Imaging.PixelFormat.Format32bppRgb);
      for (int x = 0; x < aHist.numberOfBins[0]; x++)
      {
        for (int y = 0; y < aHist.numberOfBins[1]; y++)
        {
          int col = aHist.GetValue(new int[] { slice, y, x });

          if (col > 255)
          {
            col = 255;
          }

          out2DMap.SetPixel(x, y, Color.FromArgb(col, col, col));
        }
      }

      return out2DMap;
    }


    /// <summary>
    /// Computes the total number of samples in the histogram.
    /// </summary>
    private void recomputeNumberOfSamples()
    {
      int tmp = 0;

      for (int i = 0; i < histogramBins.Length; i++)
      {
        tmp += histogramBins[i];
      }

      numberOfSamples = tmp;
    }

    /// <summary>
    /// Smooth the histogram. Each bin is updated to be maximum of it self or a mean value of bins
    /// surrounding it.
    /// </summary>
    public void smoothHistogram()
    {
      int[] newHistBins = new int[totalNumberOfBins];

      for (int i = 0; i < totalNumberOfBins; i++)
      {
        int binVal = histogramBins[i];
        
        double meanVal = 0;
        int nmrOfNeighbors = 0;
        int[] idx = ind2sub(i);
        
        for (int j = 0; j < numberOfDimensions; j++)
        {
          int tmpIdxVal = idx[j];
          if (tmpIdxVal >= 1)
          {
            int[] tmpIdx = (int[])idx.Clone();
            tmpIdx[j] = tmpIdxVal - 1;
            meanVal += histogramBins[sub2ind(tmpIdx)];
            nmrOfNeighbors++;
          }
          if (tmpIdxVal <=numberOfBins[numberOfDimensions - 1 - j]-2)
          {
            int[] tmpIdx = (int[])idx.Clone();
            tmpIdx[j] = tmpIdxVal + 1;

            meanVal += histogramBins[sub2ind(tmpIdx)];            
            nmrOfNeighbors++;
          }          
        }

        // A bin can only grow: it is raised to the mean of itself, weighted by its neighbour
        // count, and its in-range axis neighbours. All reads come from the old array, so update
        // order does not matter.
        newHistBins[i] = Math.Max(binVal, (int)((meanVal + binVal * nmrOfNeighbors) / (nmrOfNeighbors + 1)));
      }

      histogramBins = newHistBins;

      // Smoothing can raise bins, so the sample count is recomputed from the new totals.
      this.recomputeNumberOfSamples();

    }

    public void saveHistogram(string fileName)
    {
      // XmlSerializer writes only public read/write members, which here means the bins only; the
      // writer is not closed if Serialize throws.
      XmlSerializer serializer = new XmlSerializer(this.GetType());
      StreamWriter writer = new StreamWriter(fileName);
      serializer.Serialize(writer, this);
      writer.Close();
    }
  }
}
