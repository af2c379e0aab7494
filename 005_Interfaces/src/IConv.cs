namespace Interfaces
{
    /// <summary>
    /// Both methods take a as the image and b as the kernel; only the output size differs.
    /// </summary>
    public interface IConv
    {
        /// <summary>
        /// Convolves image A with image B. The output is a IFloatImage with the same size as image A.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        IFloatImage ConvImage(IFloatImage a, IFloatImage b);
        /// <summary>
        /// Convolves image A with image B. The difference to ConvImage is the output IFloatImage which has the same size as image A + image B - 1 (in x and y)
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        IFloatImage ConvImageKeepKernel(IFloatImage a, IFloatImage b);
    }
}
