/*
 * Holds an HSL color as filled by ColorConverter.RGB2HSL and read by HSL2RGB: hue in whole
 * degrees, saturation and luminance as fractions.
 */
namespace ElbeRen.ColorSpace
{
    public class HSL
    {
        public int Hue;
        public double Saturation;
        public double Luminance;

        public HSL()
        {
        }

        public HSL(int hue, double saturation, double luminance)
        {
            Hue = hue;
            Saturation = saturation;
            Luminance = luminance;
        }
    }
}
