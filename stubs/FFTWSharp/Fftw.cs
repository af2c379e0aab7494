// Stand-in for the FFTW convolution wrapper (namespace FFTWSharp), which is not served: the FFTW
// library is not on this machine. It does the same work with the FFT of the served package
// MathNet.Numerics. Only the members the project calls are here.
using System.Numerics;
using Interfaces;
using MathNet.Numerics.IntegralTransforms;

namespace FFTWSharp
{
    /// <summary>
    /// 2D convolution of a one-channel image with a kernel through the FFT. Both methods return an
    /// image of image a's size (the full convolution cropped around its centre): every caller
    /// (Conv2.FftCompute, used by the focus measures and the focus stacking) walks the result in
    /// step with image a.
    /// </summary>
    public class Fftw : IConv
    {
        public IFloatImage ConvImage(IFloatImage a, IFloatImage b)
        {
            return Convolve(a, b);
        }

        public IFloatImage ConvImageKeepKernel(IFloatImage a, IFloatImage b)
        {
            return Convolve(a, b);
        }

        private static IFloatImage Convolve(IFloatImage a, IFloatImage b)
        {
            // Zero padding to at least the full convolution size keeps the circular convolution
            // of the FFT equal to the linear one.
            int width = NextPowerOfTwo(a.Width + b.Width - 1);
            int height = NextPowerOfTwo(a.Height + b.Height - 1);

            Complex[] fa = ToComplex(a, width, height);
            Complex[] fb = ToComplex(b, width, height);

            Transform2D(fa, width, height, true);
            Transform2D(fb, width, height, true);
            for (int i = 0; i < fa.Length; i++)
            {
                fa[i] *= fb[i];
            }
            Transform2D(fa, width, height, false);

            // The kernel centre sits (size - 1) / 2 (rounded up) into the full result.
            int offsetX = b.Width / 2;
            int offsetY = b.Height / 2;
            IFloatImage result = a.From(a.Width, a.Height, 1);
            for (int y = 0; y < a.Height; y++)
            {
                for (int x = 0; x < a.Width; x++)
                {
                    result.ImageData[result.Coord2Ind(x, y, 0)] = (float)fa[((y + offsetY) * width) + x + offsetX].Real;
                }
            }

            return result;
        }

        /// <summary>
        /// 2D transform as 1D transforms of every row and then every column; the inverse is scaled
        /// by 1/N.
        /// </summary>
        private static void Transform2D(Complex[] data, int width, int height, bool forward)
        {
            var row = new Complex[width];
            for (int y = 0; y < height; y++)
            {
                System.Array.Copy(data, y * width, row, 0, width);
                Transform(row, forward);
                System.Array.Copy(row, 0, data, y * width, width);
            }

            var column = new Complex[height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    column[y] = data[(y * width) + x];
                }
                Transform(column, forward);
                for (int y = 0; y < height; y++)
                {
                    data[(y * width) + x] = column[y];
                }
            }
        }

        private static void Transform(Complex[] samples, bool forward)
        {
            if (forward)
            {
                Fourier.Forward(samples, FourierOptions.AsymmetricScaling);
            }
            else
            {
                Fourier.Inverse(samples, FourierOptions.AsymmetricScaling);
            }
        }

        private static Complex[] ToComplex(IFloatImage image, int width, int height)
        {
            var data = new Complex[width * height];
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    data[(y * width) + x] = image.ImageData[image.Coord2Ind(x, y, 0)];
                }
            }

            return data;
        }

        private static int NextPowerOfTwo(int value)
        {
            int result = 1;
            while (result < value)
            {
                result <<= 1;
            }

            return result;
        }
    }
}
