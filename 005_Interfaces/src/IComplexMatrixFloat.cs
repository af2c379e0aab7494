namespace Interfaces
{
    /// <summary>
    /// Complex matrix stored as two parallel float arrays of real and imaginary parts.
    /// </summary>
    public interface IComplexMatrixFloat
    {
        int Width { get; }
        int Height { get; }

        float[] DataRe { get; }
        float[] DataIm { get; }

        float Real(int x, int y);
        float Imag(int x, int y);

        /// <summary>
        /// Maps an (x, y) coordinate to the index into DataRe and DataIm.
        /// </summary>
        int Ind2Sub(int x, int y);

        /// <summary>
        /// Creates a new IComplexMatrix with the specified height and width
        /// </summary>
        /// <param name="aWidth"></param>
        /// <param name="aHeight"></param>
        /// <returns></returns>
        IComplexMatrixFloat From(int aWidth, int aHeight);

        IComplexMatrixFloat Multiply(IComplexMatrixFloat b);

        /// <summary>
        /// Will return a new IFloatImage with the specified height and width, and the channels AS the absolute values of this IComplexMatrixFloat
        /// </summary>
        /// <param name="aWidth"></param>
        /// <param name="aHeight"></param>
        /// <returns></returns>
        IFloatImage GetNewFloatImge(int aWidth, int aHeight, int aChannel);

        /// <summary>
        /// Unlike MultiplySelf, this returns a new matrix and leaves this instance unchanged.
        /// </summary>
        IComplexMatrixFloat Multiply(float b);

        void MultiplySelf(float b);

        void MultiplySelf(IComplexMatrixFloat b);

        /// <summary>
        /// Multiplies this IComplexMatrixFloat with another (b) with the factor aFactor added
        /// each point of this instance is multiplized with adjacent 2x2 points of b and the average is taken
        /// </summary>
        /// <param name="b"></param>
        /// <param name="aFactor"></param>
        void MultiplySelf(IComplexMatrixFloat b, float aFactor);
    }
}
