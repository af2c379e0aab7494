using System.Linq;

namespace Interfaces
{
    /// <summary>
    /// Pixel data for all channels is held in the single flat ImageData array.
    /// </summary>
    public interface IFloatImage
    {
        float[] ImageData { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        int Channels { get; set; }
        
        /// <summary>
        /// Maps a pixel and channel to the index into ImageData.
        /// </summary>
        int Coord2Ind(int x, int y, int channel);

        /// <summary>
        /// Creates an image of the given size with the given number of channels.
        /// </summary>
        IFloatImage From(int aWidth, int aHeight, int aChannels);

        /// <summary>
        /// ZeroPads a IFloatImage and returns the zeropadded IFloatImage
        /// </summary>
        /// <param name="aWidth"></param>
        /// <param name="aHeight"></param>
        /// <returns></returns>
        IFloatImage ZeroPad(int aWidth, int aHeight);

        /// <summary>
        /// Returns a new IComplexMatrixFloat with the specified width and height made from this IFloatImage
        /// </summary>
        /// <param name="aWidth"></param>
        /// <param name="aHeight"></param>
        /// <returns></returns>
        IComplexMatrixFloat GetNewComplexMatrixFloat(int aWidth, int aHeight);

        /// <summary>
        /// Removes a zero padding.
        /// </summary>
        /// <param name="aWidth"></param>
        /// <param name="aHeight"></param>
        /// <returns></returns>
        IFloatImage UnZeroPad(int aWidth, int aHeight);

        /// <summary>
        /// line swaps this IFloatImage in x- and y-direction -- This instance of IFloatImage will change!
        /// E.g. is needed for optimizing convolution and Fourier transformation
        /// </summary>
        /// <returns></returns>
        IFloatImage RemoveFFTShift();

        /// <summary>
        /// Multiplies this IFloatImage with the factor b (this instance of IFloatImage will change!)
        /// </summary>
        /// <param name="b"></param>
        void MultiplySelf(float b);

        /// <summary>
        /// Multiplies this IFloatImage with the factor b and returns a new IFloatImage.
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        IFloatImage Multiply(float b);        

    }
}
