namespace ElbeRen.MathsAndStats
{
    /// <summary>
    /// A double-precision complex number (real part Re, imaginary part Im).
    /// </summary>
    public struct Complex
    {
        public double Re;
        public double Im;

        public Complex(double re, double im)
        {
            Re = re;
            Im = im;
        }

        public override string ToString()
        {
            return Re + (Im < 0 ? " - " : " + ") + System.Math.Abs(Im) + "i";
        }
    }

    /// <summary>
    /// A single-precision complex number (real part Re, imaginary part Im).
    /// </summary>
    public struct ComplexFloat
    {
        public float Re;
        public float Im;

        public ComplexFloat(float re, float im)
        {
            Re = re;
            Im = im;
        }

        public override string ToString()
        {
            return Re + (Im < 0 ? " - " : " + ") + System.Math.Abs(Im) + "i";
        }
    }
}
