/*
 * Holds X, Y and Z as returned by ColorConverter.RgbToXyz, where white (255, 255, 255) gives about
 * 95.05, 100 and 108.9.
 */
namespace ElbeRen.ColorSpace
{
    public class XYZ
    {
        public double X;
        public double Y;
        public double Z;

        public XYZ()
        {
        }

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
