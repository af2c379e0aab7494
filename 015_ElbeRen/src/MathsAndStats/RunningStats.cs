/*
 * Adds the smallest and largest sample seen since the last Reset to RunningMean; these cover all
 * samples since Reset, not only those still in the window.
 */
namespace ElbeRen.MathsAndStats
{
    public class RunningStats : RunningMean
    {
        int minValue = int.MaxValue;
        int maxValue = int.MinValue;

        public RunningStats(int aNumberOfBins)
            : base(aNumberOfBins)
        {
            
        }

        public int MinValue
        {
            get { return minValue; }
        }

        public int MaxValue
        {
            get { return maxValue; }
        }

        /// <summary>
        /// `new` hides the base method, so a call made through a RunningMean reference skips the
        /// min/max update.
        /// </summary>
        public new void AddSample(int aSample)
        {
            base.AddSample(aSample);

            if (aSample < minValue)
            {
                minValue = aSample;
            }
            if (aSample > maxValue)
            {
                maxValue = aSample;
            }
        }


        public new void Reset()
        {
            base.Reset();
            minValue = int.MaxValue;
            maxValue = int.MinValue;
        }
    }
}
