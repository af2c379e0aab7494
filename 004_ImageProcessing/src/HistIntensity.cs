using System;

namespace ImageProcessing
{
    public class HistIntensity : HistConverter
    {
        /*************************************************************************
         * 
         *   Histogram Class
         *
         * *********************************************************************/

        /// <summary>
        /// This class returns intensity values 
        /// </summary>
        public HistIntensity()
        {
            HistMin = 0;         // set the default values
            // The upper bound is exclusive, so 256 bins of width 1 cover byte values 0 to 255.
            HistMax = 256;
            HistNumBins = 256;
        }


        /// <summary>
        /// calculate the hist bin that the input belongs to
        /// Calculate the intensity I as follows:
        /// I = Max(R,G,B)
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <returns></returns>
		public override double Convert( byte r, byte g, byte b) 
		{ 

		    byte maxVal;
			
			// Intensity here is the largest channel, the V of HSV, not an average or a weighted
			// luma. For example, (10, 200, 50) gives 200.
			maxVal = r>g? r:g;
			maxVal = maxVal>b? maxVal:b;

			return maxVal;	
		}
        /// <summary>
        /// calculate the hist bin that the input belongs to
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public override double Convert(byte i)
        {

            return i;
        }
    }
}
