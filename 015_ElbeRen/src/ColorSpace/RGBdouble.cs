/*
 * Holds red, green and blue as doubles with no fixed range; ColorConverter.RGB2HSV reads it and
 * puts the largest channel into Value.
 */
namespace ElbeRen.ColorSpace
{
    public class RGBdouble
    {
        public double Red;
        public double Green;
        public double Blue;

        public RGBdouble()
        {
        }

        public RGBdouble(double red, double green, double blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }
    }
}
