using System;
using System.Drawing;
using ElbeRen.ColorSpace;
using ColorConverter = ElbeRen.ColorSpace.ColorConverter;

namespace ImageProcessing
{
    public class HistHue : HistConverter
    {
        /// <summary>
        /// Histogram of Hue. region of highest pixel density 
        /// can be taken as the average colour of the player subimage.
        /// </summary>
        public HistHue()
        {
            HistMin = 0;        // set the default values
            // One bin per degree over 0 to 360.
            HistMax = 360;
            HistNumBins = 360;
        }

        public override double Convert(byte r, byte g, byte b)
        {
            return ColorConverter.GetColorConverter().RGB2Hfast(r,g,b);
        }
        public override double Convert(byte i)
        {
            // A grey pixel has no hue, so single-channel input always lands in bin 0.
            return 0;
        }
        
    }
}
