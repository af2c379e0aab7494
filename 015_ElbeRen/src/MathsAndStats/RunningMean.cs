/*
 * Keeps the mean of the last numberOfBins int samples in a ring buffer with a running sum. Each
 * new sample takes over the oldest slot once the buffer is full, subtracting the old value first,
 * so every update costs constant time. Until the buffer is full the mean divides by the count so
 * far; before any sample it is 0.
 */
namespace ElbeRen.MathsAndStats
{
    public class RunningMean
    {
        readonly int numberOfBins;
        private int[] binArray;
        private int currentIndex;
        private bool binArrayFull;

        private bool firstSample;
        private int runnningSum;
        public RunningMean(int aNumberOfBins)
        {
            numberOfBins = aNumberOfBins;
            Reset();
        }

        public void Reset()
        {
            binArray = new int[numberOfBins];
            runnningSum = 0;
            currentIndex = 0;
            binArrayFull = false;
            firstSample = true;
            
        }
        public void AddSample(int aSample)
        {
            if (binArrayFull)
            {
                currentIndex++;
                if (currentIndex >= numberOfBins)
                {
                    currentIndex = 0;
                }
                
                    runnningSum -= binArray[currentIndex];
                    binArray[currentIndex] = aSample;
                    runnningSum += aSample;
            }
            else
            {
                
                if (firstSample)
                {
                    currentIndex = 0;
                    firstSample = false;
                }
                else
                {
                    currentIndex++;
                }

                // Trace with 3 bins: samples 1, 2, 3 fill indices 0 to 2 (sum 6, mean 2). Sample 4
                // pushes the index to 3, which wraps to 0, marks the buffer full and removes 1, so
                // the sum is 9 and the mean 3. Zero bins fail here, because slot 0 does not exist.
                if (currentIndex >= numberOfBins)
                {
                    currentIndex = 0;
                    binArrayFull = true;
                    runnningSum -= binArray[currentIndex];
                }
                
                    binArray[currentIndex] = aSample;
                    runnningSum += aSample;
                
            }
        }
        
        public float GetCurrentMean()
        {
            if (binArrayFull)
            {
                return (float)(runnningSum) / numberOfBins;
            }
            else
            {
                return (float)(runnningSum) / (currentIndex + 1);
            }
        }
    }
}
