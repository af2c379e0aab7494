/*
 * Holds a two-dimensional grid of complex numbers as two parallel flat arrays, one for real and
 * one for imaginary parts, stored row by row so that Ind2Sub maps (x, y) to one shared index.
 * Values come in from a real-valued array, an 8-bit indexed Bitmap or a Complex[,] array. They go
 * out through the accessors, the indexer or ToArray. CutOut and Insert copy rectangular blocks
 * between two matrices, and the * operator multiplies two matrices element by element rather than
 * as a matrix product.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ElbeRen.MathsAndStats
{
    [CLSCompliant(true)]
    public class ComplexMatrix
    {
        /// <summary>
        /// Parallel arrays of length width*height, where entry i of each holds the real and
        /// imaginary part of the same element; they are public, so callers can read and write them
        /// directly.
        /// </summary>
        public double[] dataRe;
        public double[] dataIm;

        /// <summary>
        /// Row length; every index conversion multiplies or divides by it.
        /// </summary>
        int width;
        int height;
        /// <summary>
        /// Copies the values into the real part and leaves every imaginary part at zero. Height is
        /// an integer quotient, so 12 values with width 4 give height 3.
        /// </summary>
        public ComplexMatrix(double[] dataArray, int numberOfWidth)
        {
            dataRe = new double[dataArray.Length];
            dataIm = new double[dataArray.Length];
            for (int i = 0, iend = dataArray.Length; i < iend; ++i)
            {
                dataRe[i] = dataArray[i];
            }
            width = numberOfWidth;
            height = dataRe.Length / width;
        }
        /// <summary>
        /// Creates an all-zero matrix of the given size.
        /// </summary>
        public ComplexMatrix(int aWidth, int aHeight)
        {
            width = aWidth;
            height = aHeight;
            dataRe = new double[width * height];
            dataIm = new double[width * height];
        }
        /// <summary>
        /// Only 8-bit indexed images are accepted; any other pixel format throws ArgumentException
        /// before conversion starts, so the null result of Image2ComplexMatrix is not returned from
        /// here.
        /// </summary>
        public static ComplexMatrix FromImgae(Bitmap anImage)
        {
            if (anImage.PixelFormat != PixelFormat.Format8bppIndexed)
                throw (new System.ArgumentException("Not defined for: " + anImage.PixelFormat));
            ComplexMatrix retval = Image2ComplexMatrix(anImage);

            return retval;
        }
        public int Width
        {
            get { return width; }
        }
        public int Height
        {
            get { return height; }
        }

        public double Real(int x, int y)
        {
            return dataRe[Ind2Sub(x, y)];
        }

        public void SetReal(int x, int y, double value)
        {
            dataRe[Ind2Sub(x, y)] = value;
        }

        public double Imag(int x, int y)
        {
            return this.dataIm[Ind2Sub(x, y)];
        }

        public void SetValue(double re, double im, int x, int y)
        {
            int ind = Ind2Sub(x, y);
            dataRe[ind] = re;
            dataIm[ind] = im;
        }

        public void GetValue(out double re, out double im, int x, int y)
        {
            int ind = Ind2Sub(x, y);
            re = dataRe[ind];
            im = dataIm[ind];
        }

        /// <summary>
        /// Copies into a Complex[,] indexed [x, y], so the first dimension is the width; the flat
        /// index advances in the same row-by-row order that Ind2Sub uses.
        /// </summary>
        public Complex[,] ToArray()
        {
            Complex[,] result = new Complex[width, height];
            int index = 0;
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    result[x, y] = new Complex(dataRe[index], dataIm[index]);
                    ++index;
                }
            }
            return result;
        }

        /// <summary>
        /// Inverse of ToArray: dimension 0 is taken as the width and dimension 1 as the height, and
        /// both parts are copied.
        /// </summary>
        public static ComplexMatrix FromArray(Complex[,] anArray)
        {
            int width = anArray.GetLength(0);
            int height = anArray.GetLength(1);
            ComplexMatrix result = new ComplexMatrix(width, height);
            int ind = 0;
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    result.dataRe[ind] = anArray[x, y].Re;
                    result.dataIm[ind] = anArray[x, y].Im;
                    ++ind;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the raw 8-bit palette indices, not the palette colours, into the real part scaled
        /// to 0..1, so a byte of 255 becomes 1.0 and 128 becomes about 0.502; imaginary parts stay
        /// zero.
        /// </summary>
        static ComplexMatrix Image2ComplexMatrix(Bitmap image)
        {
            int width = image.Width;
            int height = image.Height;
            ComplexMatrix result = null;
            if (image.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                result = new ComplexMatrix(width, height);
                BitmapData imageData = image.LockBits(
                                                    new Rectangle(0, 0, width, height),
                                                    ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
                int stride = imageData.Stride;
                // Rows in the locked buffer are Stride bytes long. After reading width bytes,
                // adding stride minus width lands on the next row's first byte, so width 10 with
                // stride 12 skips 2 padding bytes.
                int offset = stride - width;
                int indexOut = 0;
                unsafe
                {
                    // Pins the managed real array so the garbage collector cannot move it while
                    // raw pointers write into it.
                    fixed (double* tempData = result.dataRe)
                    {
                        double* ptr = tempData;
                        byte* imagePtr = (byte*)imageData.Scan0.ToPointer();
                        for (int y = 0; y < height; ++y)
                        {
                            for (int x = 0; x < width; ++x)
                            {
                                *ptr = *imagePtr * (1.0 / 255.0);
                                ++indexOut;
                                imagePtr++;
                                ptr++;
                            }
                            imagePtr += offset;
                        }
                    }
                }
                // Releases the lock taken by LockBits; each LockBits call needs this matching
                // call.
                image.UnlockBits(imageData);
            }
            return result;
        }

        /// <summary>
        /// Row-major conversion with no bounds check: with width 4, (x 1, y 2) becomes 2*4+1 = 9.
        /// </summary>
        public int Ind2Sub(int x, int y)
        {
            return y * width + x;
        }
        /// <summary>
        /// Inverse of Ind2Sub: with width 4, index 9 gives y 2 and x 1.
        /// </summary>
        public void Sub2Ind(int ind, out int x, out int y)
        {
            y = ind / width;
            x = ind % width;
        }
        /// <summary>
        /// Fills b with the block of this matrix whose top-left corner is (startx, starty) and
        /// whose size is b's width and height, writing b from its start in row order. Pointer
        /// indexing does no bounds checks, so the block must lie inside this matrix.
        /// </summary>
        public unsafe void CutOut(ComplexMatrix b, int startx, int starty)
        {

            int localWidth = b.width;
            int localHeight = b.height;

            fixed (double* cpRe = b.dataRe, cpIm = b.dataIm)
            fixed (double* thispRe = this.dataRe, thispIm = this.dataIm)
            {
                double* outRe = cpRe;
                double* outIm = cpIm;
                double* inRe = thispRe;
                double* inIm = thispIm;
                for (int y = 0; y < localHeight; ++y)
                {
                    // Each block row starts at a fresh index, because rows are width apart in this
                    // matrix but only b.width apart in b.
                    int index = this.Ind2Sub(startx, y + starty);
                    for (int x = 0; x < localWidth; ++x)
                    {
                        *outRe = inRe[index];
                        *outIm = inIm[index];
                        ++index;
                        ++outRe;
                        ++outIm;

                    }
                }
            }
        }

        /// <summary>
        /// Reverse of CutOut: writes all of b into this matrix with b's top-left element at
        /// (startx, starty), overwriting both parts. b must fit inside this matrix, because pointer
        /// indexing does no bounds checks.
        /// </summary>
        public unsafe void Insert(ComplexMatrix b, int startx, int starty)
        {

            int localWidth = b.width;
            int localHeight = b.height;

            fixed (double* cpRe = dataRe, cpIm = dataIm)
            fixed (double* bpRe = b.dataRe, bpIm = b.dataIm)
            {
                double* outRe = cpRe;
                double* outIm = cpIm;
                double* inRe = bpRe;
                double* inIm = bpIm;
                for (int y = 0; y < localHeight; ++y)
                {
                    int index = this.Ind2Sub(startx, y + starty);
                    for (int x = 0; x < localWidth; ++x)
                    {
                        outRe[index] = *inRe;
                        outIm[index] = *inIm;
                        ++index;
                        ++inRe;
                        ++inIm;

                    }
                }
            }
        }
        /// <summary>
        /// Reads or writes one element as a Complex, with x as the column and y as the row.
        /// </summary>
        public Complex this[int x, int y]
        {
            get
            {
                return new Complex(dataRe[Ind2Sub(x, y)], dataIm[Ind2Sub(x, y)]);
            }
            set
            {
                dataRe[Ind2Sub(x, y)] = value.Re;
                dataIm[Ind2Sub(x, y)] = value.Im;
            }
        }

        /// <summary>
        /// Element-wise complex product using (a+bi)(c+di) = (ac-bd)+(ad+bc)i, so (1+2i)(3+4i)
        /// gives -5+10i. The result takes a's size and the loop runs over a's length, so b must
        /// hold at least as many elements.
        /// </summary>
        public static unsafe ComplexMatrix operator *(ComplexMatrix a, ComplexMatrix b)
        {
            ComplexMatrix result = new ComplexMatrix(a.Width, a.Height);
            int arrayLength = a.dataRe.Length;
            fixed (double* dataResRe = result.dataRe, dataResIm = result.dataIm)
            fixed (double* aRe = a.dataRe, aIm = a.dataIm)
            fixed (double* bRe = b.dataRe, bIm = b.dataIm)
            {
                double* resRe = dataResRe;
                double* resIm = dataResIm;
                double* aReP = aRe;
                double* aImP = aIm;
                double* bReP = bRe;
                double* bImP = bIm;

                for (int i = 0; i < arrayLength; ++i)
                {
                    *resRe = ((*aReP) * (*bReP)) - ((*aImP) * (*bImP));
                    *resIm = ((*aReP) * (*bImP)) + ((*aImP) * (*bReP));
                    ++resRe;
                    ++aReP;
                    ++bReP;
                    ++resIm;
                    ++aImP;
                    ++bImP;
                }
            }
            return result;
        }
    }
}
