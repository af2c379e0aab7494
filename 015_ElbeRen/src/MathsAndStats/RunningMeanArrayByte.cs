/*
 * Keeps a per-element running mean over the last numberOfBins byte arrays, such as image frames.
 * It works like RunningMean: a ring of arrays and an int sum for each position, where the oldest
 * frame is subtracted before the newest is added. The sum array is sized by the first sample after
 * construction or Reset.
 */
using System.Collections.Generic;

namespace ElbeRen.MathsAndStats
{
    /// <summary>
    /// Running mean for calculating running mean values for each byte in arrays.
    /// Ex. used for the background image.
    /// </summary>
    public class RunningMeanArrayByte
    {
        readonly int numberOfBins;
        private List<byte[]> binArray;
        bool binArrayFull;
        private int currentIndex;
        private bool firstSample;
        private int[] runnningSum;

        public RunningMeanArrayByte(int aNumberOfBins)
        {
            numberOfBins = aNumberOfBins;
            Reset();
        }

        public void Reset()
        {
            // The list is filled with nulls so that the indexer can assign any slot; a List
            // indexer only reaches indices below Count.
            binArray = new List<byte[]>(numberOfBins);
            for (int i = 0; i < numberOfBins; i++)
            {
                binArray.Add(null);
            }

            runnningSum = null;
            currentIndex = 0;
            binArrayFull = false;
            firstSample = true;

        }
        public void AddSample(byte[] aSample)
        {
            if (binArrayFull)
            {
                currentIndex++;
                if (currentIndex >= numberOfBins)
                {
                    currentIndex = 0;
                }
                // Only a reference to the sample is kept, so a caller that changes an array after
                // adding it makes this subtraction remove values other than the ones that were
                // added.
                Subtract(binArray[currentIndex]);
                binArray[currentIndex] = aSample;
                Add(aSample);

            }
            else
            {

                if (firstSample)
                {
                    currentIndex = 0;
                    firstSample = false;
                    // Later samples must be at least as long as the first one, because Add and
                    // Subtract loop over the length of the sum array.
                    runnningSum = new int[aSample.Length];
                }
                else
                {
                    currentIndex++;
                }

                if (currentIndex >= numberOfBins)
                {
                    currentIndex = 0;
                    binArrayFull = true;
                    Subtract(binArray[currentIndex]);
                }

                binArray[currentIndex] = aSample;
                Add(aSample);
            }


        }

        private void Add(byte[] aArray)
        {
            for (int i = 0; i < runnningSum.Length; i++)
            {
                runnningSum[i] += aArray[i];
            }
        }

        private void Subtract(byte[] aArray)
        {
            for (int i = 0; i < runnningSum.Length; i++)
            {
                runnningSum[i] -= aArray[i];
            }
        }
        /// <summary>
        /// Before the first AddSample the sum array is null, so this needs at least one sample.
        /// Until the buffer is full each sum is divided by the number of samples so far.
        /// </summary>
        public float[] GetCurrentMean()
        {
            float[] runningAverage = new float[runnningSum.Length] ;
            if (binArrayFull)
            {
                for (int i = 0; i < runnningSum.Length; i++)
                {
                    runningAverage[i] = (float)(runnningSum[i]) / numberOfBins;
                }
                return runningAverage;
            }
            else
            {
                for (int i = 0; i < runnningSum.Length; i++)
                {
                    runningAverage[i] = (float)(runnningSum[i]) / (currentIndex + 1);
                }
                return runningAverage;
            }
        }
    }
}
