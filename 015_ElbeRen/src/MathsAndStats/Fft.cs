/*
 * Computes the 2-D transform on flat real and imaginary double arrays. Every row is transformed in
 * place, then every column through scratch arrays, and the result is scaled by 1/(width*height)
 * only on the inverse, so a forward then inverse pass returns the input up to rounding. The
 * single-precision overload widens to double for the work and narrows the result back to float.
 * The input matrix is left unchanged and a new matrix is returned. The shift methods re-index a
 * matrix by half its width and height, independently of the transform.
 */
using System;

namespace ElbeRen.MathsAndStats
{
    /// <summary>
    /// Two-dimensional discrete Fourier transform of the complex grids (rows, then columns).
    /// Power-of-two lengths use the radix-2 algorithm, other lengths a direct transform. The
    /// inverse is scaled by 1 / (width * height).
    /// </summary>
    public static class Fft
    {
        public enum Directions
        {
            Forward,
            Inverse
        }

        public static ComplexMatrix Fft2D(ComplexMatrix a, int aWidth, int aHeight, Directions aDirection)
        {
            ComplexMatrix result = new ComplexMatrix(aWidth, aHeight);
            // Copies the first width*height values, so the source must hold at least that many.
            // Width and height come from the arguments, not from the matrix.
            Array.Copy(a.dataRe, result.dataRe, aWidth * aHeight);
            Array.Copy(a.dataIm, result.dataIm, aWidth * aHeight);
            Transform2D(result.dataRe, result.dataIm, aWidth, aHeight, aDirection);
            return result;
        }

        public static ComplexMatrixFloat Fft2D(ComplexMatrixFloat a, int aWidth, int aHeight, Directions aDirection)
        {
            int count = aWidth * aHeight;
            // The work is done in double, so the float result loses precision only once, at the
            // final cast.
            double[] re = new double[count];
            double[] im = new double[count];
            for (int i = 0; i < count; i++)
            {
                re[i] = a.dataRe[i];
                im[i] = a.dataIm[i];
            }
            Transform2D(re, im, aWidth, aHeight, aDirection);
            ComplexMatrixFloat result = new ComplexMatrixFloat(aWidth, aHeight);
            for (int i = 0; i < count; i++)
            {
                result.dataRe[i] = (float)re[i];
                result.dataIm[i] = (float)im[i];
            }
            return result;
        }

        /// <summary>
        /// Undoes the half-size circular shift a transform leaves: element (x, y) moves to
        /// ((x + width / 2) mod width, (y + height / 2) mod height).
        /// </summary>
        public static ComplexMatrix RemoveFFTShift(ComplexMatrix a)
        {
            ComplexMatrix result = new ComplexMatrix(a.Width, a.Height);
            for (int y = 0; y < a.Height; y++)
            {
                for (int x = 0; x < a.Width; x++)
                {
                    // Example for width 4: x = 0, 1, 2, 3 land at 2, 3, 0, 1. For an odd width of
                    // 5 the offset is 2, so x = 0 goes to 2 and x = 4 goes to 1.
                    int target = result.Ind2Sub((x + a.Width / 2) % a.Width, (y + a.Height / 2) % a.Height);
                    int source = a.Ind2Sub(x, y);
                    result.dataRe[target] = a.dataRe[source];
                    result.dataIm[target] = a.dataIm[source];
                }
            }
            return result;
        }

        public static ComplexMatrixFloat RemoveFFTShift(ComplexMatrixFloat a)
        {
            ComplexMatrixFloat result = new ComplexMatrixFloat(a.Width, a.Height);
            for (int y = 0; y < a.Height; y++)
            {
                for (int x = 0; x < a.Width; x++)
                {
                    int target = result.Ind2Sub((x + a.Width / 2) % a.Width, (y + a.Height / 2) % a.Height);
                    int source = a.Ind2Sub(x, y);
                    result.dataRe[target] = a.dataRe[source];
                    result.dataIm[target] = a.dataIm[source];
                }
            }
            return result;
        }

        private static void Transform2D(double[] re, double[] im, int width, int height, Directions aDirection)
        {
            bool inverse = aDirection == Directions.Inverse;
            double[] lineRe = new double[width];
            double[] lineIm = new double[width];
            for (int y = 0; y < height; y++)
            {
                // Row y occupies elements y*width through y*width+width-1, so each row is copied
                // out, transformed and copied back.
                Array.Copy(re, y * width, lineRe, 0, width);
                Array.Copy(im, y * width, lineIm, 0, width);
                Transform1D(lineRe, lineIm, inverse);
                Array.Copy(lineRe, 0, re, y * width, width);
                Array.Copy(lineIm, 0, im, y * width, width);
            }
            double[] colRe = new double[height];
            double[] colIm = new double[height];
            // Column elements are width apart, so each column is gathered into a scratch array for
            // the 1-D transform and scattered back.
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    colRe[y] = re[y * width + x];
                    colIm[y] = im[y * width + x];
                }
                Transform1D(colRe, colIm, inverse);
                for (int y = 0; y < height; y++)
                {
                    re[y * width + x] = colRe[y];
                    im[y * width + x] = colIm[y];
                }
            }
            if (inverse)
            {
                // Only the inverse is scaled, to match the unscaled forward transform. Example: a
                // 4 by 2 grid is scaled by 1/8.
                double scale = 1.0 / (width * height);
                for (int i = 0; i < re.Length; i++)
                {
                    re[i] *= scale;
                    im[i] *= scale;
                }
            }
        }

        private static void Transform1D(double[] re, double[] im, bool inverse)
        {
            int n = re.Length;
            // A length of 0 or 1 is its own transform.
            if (n <= 1)
            {
                return;
            }
            // The forward transform uses exp(-2πi·kt/n) and the inverse uses exp(+2πi·kt/n).
            double sign = inverse ? 1.0 : -1.0;
            // n & (n-1) clears the lowest set bit, leaving zero only for powers of two. For
            // example, 8 & 7 = 0, but 6 & 5 = 4 takes the direct O(n²) path.
            if ((n & (n - 1)) != 0)
            {
                // Direct transform for lengths that are not a power of two.
                double[] outRe = new double[n];
                double[] outIm = new double[n];
                for (int k = 0; k < n; k++)
                {
                    for (int t = 0; t < n; t++)
                    {
                        // k*t is reduced mod n in long arithmetic, so the product cannot overflow
                        // int and the angle stays below 2π for the cos and sin calls.
                        double angle = sign * 2.0 * Math.PI * ((long)k * t % n) / n;
                        double cos = Math.Cos(angle);
                        double sin = Math.Sin(angle);
                        outRe[k] += re[t] * cos - im[t] * sin;
                        outIm[k] += re[t] * sin + im[t] * cos;
                    }
                }
                // Results are built in separate arrays because every output uses all the inputs.
                Array.Copy(outRe, re, n);
                Array.Copy(outIm, im, n);
                return;
            }
            // Bit-reversal permutation.
            for (int i = 1, j = 0; i < n; i++)
            {
                // j tracks the bit-reversed i by adding one from the top bit downward with carry.
                // Example for n = 8: i = 1 gives j = 4 and swaps 1 and 4, and i = 3 gives j = 6.
                // Swapping only when i < j handles each pair once.
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    double tr = re[i]; re[i] = re[j]; re[j] = tr;
                    double ti = im[i]; im[i] = im[j]; im[j] = ti;
                }
            }
            // Butterfly passes run over blocks of length 2, 4, and so on up to n, each combining
            // two half-length transforms already in place.
            for (int length = 2; length <= n; length <<= 1)
            {
                double angle = sign * 2.0 * Math.PI / length;
                double wRe = Math.Cos(angle);
                // w is the block's root of unity. cur = w^k is advanced by repeated multiplication
                // rather than recomputed for each k.
                double wIm = Math.Sin(angle);
                for (int start = 0; start < n; start += length)
                {
                    double curRe = 1.0;
                    double curIm = 0.0;
                    for (int k = 0; k < length / 2; k++)
                    {
                        int even = start + k;
                        int odd = even + length / 2;
                        // The odd element is multiplied by w^k, and the odd output is written from
                        // the old even value before even is updated. Reversing these two steps
                        // would change the result.
                        double oddRe = re[odd] * curRe - im[odd] * curIm;
                        double oddIm = re[odd] * curIm + im[odd] * curRe;
                        re[odd] = re[even] - oddRe;
                        im[odd] = im[even] - oddIm;
                        re[even] += oddRe;
                        im[even] += oddIm;
                        // nextRe holds the new real part because the old curRe is still needed to
                        // compute curIm.
                        double nextRe = curRe * wRe - curIm * wIm;
                        curIm = curRe * wIm + curIm * wRe;
                        curRe = nextRe;
                    }
                }
            }
        }
    }
}
