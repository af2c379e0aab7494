/*
 * Holds hue, saturation and value, filled in place by ColorConverter.RGB2HSV, which marks grays
 * with hue -1. ToString joins the three with commas, rounding hue and value to whole numbers and
 * saturation to two decimals.
 */
namespace ElbeRen.ColorSpace
{
    public class Hsv
    {
        public double Hue;
        public double Saturation;
        public double Value;

        public Hsv()
        {
        }

        public Hsv(double hue, double saturation, double value)
        {
            Hue = hue;
            Saturation = saturation;
            Value = value;
        }

        public override string ToString()
        {
            return Hue.ToString("F0") + "," + Saturation.ToString("F2") + "," + Value.ToString("F0");
        }
    }
}
