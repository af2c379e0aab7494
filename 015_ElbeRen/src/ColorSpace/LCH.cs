/*
 * Holds three plain double fields, L, C and H, with no conversions of its own. ToString labels
 * each field and formats it to three decimal places in the current culture.
 */
namespace ElbeRen.ColorSpace
{
    public class LCH
    {
        public double L;
        public double C;
        public double H;

        public LCH()
        {
        }

        public LCH(double l, double c, double h)
        {
            L = l;
            C = c;
            H = h;
        }

        public override string ToString()
        {
            return "L: " + L.ToString("0.000") + " C: " + C.ToString("0.000") + " H: " + H.ToString("0.000");
        }
    }
}
