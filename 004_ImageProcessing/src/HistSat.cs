using System;
using System.Drawing;
using ElbeRen.ColorSpace;
using ColorConverter = ElbeRen.ColorSpace.ColorConverter;

namespace ImageProcessing
{
    public class HistSat : HistConverter
    {
        /// <summary>
        /// Histogram of Saturation.
        /// </summary>
        public HistSat()
        {
            HistMin = 0;        // set the default values
            // Saturation is a fraction from 0 to 1, split into 100 bins of width 0.01.
            HistMax = 1;
            HistNumBins = 100;
        }


        /// <summary>
        /// Calculate Colour Saturation using the chromatic value, or intensity independent colour content. 
        /// S
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public override double Convert(byte r, byte g, byte b)
        {
            return ColorConverter.GetColorConverter().RGB2Sfast(r,g,b);
        }
        public override double Convert(byte i)
        {
            // Single-channel input has no colour content, so it always falls in the lowest bin.
            return 0;
        }
    }
}
