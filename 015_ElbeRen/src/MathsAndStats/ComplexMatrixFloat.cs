/*
 * Single-precision counterpart of the double complex grid, exposed through IComplexMatrixFloat:
 * real and imaginary parts live in two parallel float arrays in row-major order, indexed through
 * Ind2Sub. Data comes in from double or float arrays, an 8-bit indexed Bitmap or a Complex[,]
 * array, and CutOut and Insert move rectangles between matrices. The * operator and Multiply
 * return a new matrix with element-wise products, while the MultiplySelf overloads overwrite this
 * matrix, optionally scaling by a factor. The interface methods read the other operand through
 * DataRe and DataIm, so they accept any implementation that exposes those arrays.
 */
using Interfaces;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ElbeRen.MathsAndStats
{
    [CLSCompliant(true)]
    public class ComplexMatrixFloat : IComplexMatrixFloat
    {
        /// <summary>
        /// Parallel float arrays of length width*height; DataRe and DataIm hand out these same
        /// arrays, so writes through them change this matrix.
        /// </summary>
        public float[] dataRe;
        public float[] dataIm;

        int width;
        int height;
        /// <summary>
        /// Narrows each double to float with Convert.ToSingle, so any precision beyond single is
        /// lost. Imaginary parts start at zero, and height is the integer quotient of length by
        /// width.
        /// </summary>
        public ComplexMatrixFloat(double[] dataArray, int numberOfWidth)
        {
            dataRe = new float[dataArray.Length];
            dataIm = new float[dataArray.Length];
            for (int i = 0, iend = dataArray.Length; i < iend; ++i)
            {
                dataRe[i] = System.Convert.ToSingle(dataArray[i]);
            }
            width = numberOfWidth;
            height = dataRe.Length / width;
        }

        /// <summary>
        /// Same as the double overload, but copies the floats without conversion, so the caller's
        /// array is not shared with the matrix.
        /// </summary>
        public ComplexMatrixFloat(float[] dataArray, int numberOfWidth)
        {
            dataRe = new float[dataArray.Length];
            dataIm = new float[dataArray.Length];
            for (int i = 0, iend = dataArray.Length; i < iend; ++i)
            {
                dataRe[i] = dataArray[i];
            }
            width = numberOfWidth;
            height = dataRe.Length / width;
        }
        /// <summary>
        /// Creates an all-zero matrix; width*height sets both array lengths.
        /// </summary>
        public ComplexMatrixFloat(int aWidth, int aHeight)
        {
            width = aWidth;
            height = aHeight;
            dataRe = new float[width * height];
            dataIm = new float[width * height];
        }

        /// <summary>
        /// Static factory typed as the interface. The explicit From below forwards here, so code
        /// holding only an IComplexMatrixFloat can create a blank matrix of this kind.
        /// </summary>
        public static IComplexMatrixFloat From(int aWidth, int aHeight)
        {
            return new ComplexMatrixFloat(aWidth, aHeight);
        }


        /// <summary>
        /// Only 8-bit indexed images are accepted; other formats throw ArgumentException before any
        /// pixels are read.
        /// </summary>
        public static ComplexMatrixFloat FromImgae(Bitmap anImage)
        {
            if (anImage.PixelFormat != PixelFormat.Format8bppIndexed)
                throw (new System.ArgumentException("Not defined for: " + anImage.PixelFormat));
            ComplexMatrixFloat retval = Image2ComplexMatrix(anImage);

            return retval;
        }

        /// <summary>
        /// Creates a new FloatImage of the requested size and channel count; none of this matrix's
        /// data is used.
        /// </summary>
        public IFloatImage GetNewFloatImge(int aWidth, int aHeight, int aChannel)
        {
            return new FloatImage(aWidth, aHeight, aChannel);
        }

        public int Width
        {
            get { return width; }
        }
        public int Height
        {
            get { return height; }
        }

        /// <summary>
        /// Returns the live array, not a copy; Multiply and MultiplySelf read their other operand
        /// through these two properties.
        /// </summary>
        public float[] DataRe
        {
            get { return dataRe; }
        }

        public float[] DataIm
        {
            get { return dataIm; }
        }


        public float Real(int x, int y)
        {
            return dataRe[Ind2Sub(x, y)];
        }

        public void SetReal(int x, int y, float value)
        {
            dataRe[Ind2Sub(x, y)] = value;
        }

        public float Imag(int x, int y)
        {
            return this.dataIm[Ind2Sub(x, y)];
        }

        public void SetValue(float re, float im, int x, int y)
        {
            int ind = Ind2Sub(x, y);
            dataRe[ind] = re;
            dataIm[ind] = im;
        }

        public void GetValue(out float re, out float im, int x, int y)
        {
            int ind = Ind2Sub(x, y);
            re = dataRe[ind];
            im = dataIm[ind];
        }

        /// <summary>
        /// Widens each float part into a Complex at [x, y], walking the flat arrays row by row.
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
        /// Dimension 0 of the array is the width; each double part is narrowed to float.
        /// </summary>
        public static ComplexMatrixFloat FromArray(Complex[,] anArray)
        {
            int width = anArray.GetLength(0);
            int height = anArray.GetLength(1);
            ComplexMatrixFloat result = new ComplexMatrixFloat(width, height);
            int ind = 0;
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    result.dataRe[ind] = Convert.ToSingle(anArray[x, y].Re);
                    result.dataIm[ind] = Convert.ToSingle(anArray[x, y].Im);
                    ++ind;
                }
            }
            return result;
        }

        /// <summary>
        /// Stores each 8-bit palette index scaled by 1/255 into the real part, so 0 maps to 0 and
        /// 255 maps to 1; imaginary parts remain zero.
        /// </summary>
        static ComplexMatrixFloat Image2ComplexMatrix(Bitmap image)
        {
            int width = image.Width;
            int height = image.Height;
            ComplexMatrixFloat result = null;
            if (image.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                result = new ComplexMatrixFloat(width, height);
                BitmapData imageData = image.LockBits(
                                                    new Rectangle(0, 0, width, height),
                                                    ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
                int stride = imageData.Stride;
                // Adding stride minus width after each row of width bytes skips the buffer's row
                // padding, so width 10 with stride 12 skips 2 bytes.
                int offset = stride - width;
                int indexOut = 0;
                unsafe
                {
                    // Pins the real array so its address stays fixed while the pointer writes into
                    // it.
                    fixed (float* tempData = result.dataRe)
                    {
                        float* ptr = tempData;
                        byte* imagePtr = (byte*)imageData.Scan0.ToPointer();
                        for (int y = 0; y < height; ++y)
                        {
                            for (int x = 0; x < width; ++x)
                            {
                                *ptr = *imagePtr * (1.0f / 255.0f);
                                ++indexOut;
                                imagePtr++;
                                ptr++;
                            }
                            imagePtr += offset;
                        }
                    }
                }
                // Must pair with the LockBits call above to release the pixel buffer.
                image.UnlockBits(imageData);
            }
            return result;
        }

        /// <summary>
        /// Row-major index with no bounds check: with width 5, (x 3, y 2) gives 13.
        /// </summary>
        public int Ind2Sub(int x, int y)
        {
            return y * width + x;
        }

        IComplexMatrixFloat IComplexMatrixFloat.From(int aWidth, int aHeight)
        {
            return From(aWidth, aHeight);
        }
        /// <summary>
        /// Inverse of Ind2Sub: with width 5, index 13 gives y 2 and x 3.
        /// </summary>
        public void Sub2Ind(int ind, out int x, out int y)
        {
            y = ind / width;
            x = ind % width;
        }
        /// <summary>
        /// Writes all of b into this matrix with b's top-left element at (startx, starty),
        /// overwriting both parts. b must fit inside this matrix, because pointer indexing does no
        /// bounds checks.
        /// </summary>
        public unsafe void Insert(ComplexMatrixFloat b, int startx, int starty)
        {

            int localWidth = b.width;
            int localHeight = b.height;

            fixed (float* cpRe = dataRe, cpIm = dataIm)
            fixed (float* bpRe = b.dataRe, bpIm = b.dataIm)
            {
                float* outRe = cpRe;
                float* outIm = cpIm;
                float* inRe = bpRe;
                float* inIm = bpIm;
                for (int y = 0; y < localHeight; ++y)
                {
                    // The target index restarts for each row, since rows of this matrix are width
                    // apart while b is read contiguously.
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
        /// Fills b with the block of this matrix starting at (startx, starty) and sized by b's
        /// width and height; the block must lie inside this matrix.
        /// </summary>
        public unsafe void CutOut(ComplexMatrixFloat b, int startx, int starty)
        {

            int localWidth = b.width;
            int localHeight = b.height;

            fixed (float* cpRe = b.dataRe, cpIm = b.dataIm)
            fixed (float* thispRe = this.dataRe, thispIm = this.dataIm)
            {
                float* outRe = cpRe;
                float* outIm = cpIm;
                float* inRe = thispRe;
                float* inIm = thispIm;
                for (int y = 0; y < localHeight; ++y)
                {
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
        /// Reads or writes one element as a ComplexFloat, with x as the column and y as the row.
        /// </summary>
        public ComplexFloat this[int x, int y]
        {
            get
            {
                return new ComplexFloat(dataRe[Ind2Sub(x, y)], dataIm[Ind2Sub(x, y)]);
            }
            set
            {
                dataRe[Ind2Sub(x, y)] = value.Re;
                dataIm[Ind2Sub(x, y)] = value.Im;
            }
        }

        /// <summary>
        /// Element-wise product (ac-bd)+(ad+bc)i: for example (1+2i)(3+4i) gives -5+10i. The result
        /// takes a's size and the loop covers a's length, so b needs at least that many elements.
        /// </summary>
        public static unsafe ComplexMatrixFloat operator *(ComplexMatrixFloat a, ComplexMatrixFloat b)
        {
            ComplexMatrixFloat result = new ComplexMatrixFloat(a.Width, a.Height);
            int arrayLength = a.dataRe.Length;
            fixed (float* dataResRe = result.dataRe, dataResIm = result.dataIm)
            fixed (float* aRe = a.dataRe, aIm = a.dataIm)
            fixed (float* bRe = b.dataRe, bIm = b.dataIm)
            {
                float* resRe = dataResRe;
                float* resIm = dataResIm;
                float* aReP = aRe;
                float* aImP = aIm;
                float* bReP = bRe;
                float* bImP = bIm;

                for (int i = 0; i < arrayLength; ++i)
                {
                    *resRe = ((*aReP) * (*bReP)) - ((*aImP) * (*bImP));
                    *resIm = ((*aReP) * (*bImP)) + ((*aImP) *(*bReP));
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

        /// <summary>
        /// Same product as the * operator, but b can be any IComplexMatrixFloat, read through
        /// DataRe and DataIm. The result takes this matrix's size, and b's arrays must be at least
        /// this long.
        /// </summary>
        public unsafe IComplexMatrixFloat Multiply(IComplexMatrixFloat b)
        {
            ComplexMatrixFloat result = new ComplexMatrixFloat(Width, Height);
            int arrayLength = dataRe.Length;
            fixed (float* dataResRe = result.dataRe, dataResIm = result.dataIm)
            fixed (float* aRe = this.dataRe, aIm = this.dataIm)
            fixed (float* bRe = b.DataRe, bIm = b.DataIm)
            {
                float* resRe = dataResRe;
                float* resIm = dataResIm;
                float* aReP = aRe;
                float* aImP = aIm;
                float* bReP = bRe;
                float* bImP = bIm;

                for (int i = 0; i < arrayLength; ++i)
                {
                    *resRe = ((*aReP) * (*bReP)) - ((*aImP) * (*bImP));
                    *resIm = ((*aReP) * (*bImP)) + ((*aImP) *(*bReP));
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

        /// <summary>
        /// In-place element-wise product: this matrix is overwritten and b is only read.
        /// </summary>
        public unsafe void MultiplySelf(IComplexMatrixFloat b)
        {
            int arrayLength = this.dataRe.Length;
            fixed (float* aRe = this.dataRe, aIm = this.dataIm)
            fixed (float* bRe = b.DataRe, bIm = b.DataIm)
            {
                float* re = aRe;
                float* im = aIm;
                float* reB = bRe;
                float* imB = bIm;

                for (int i = 0; i < arrayLength; ++i)
                {
                    // The new real part waits in a local because the imaginary update still needs
                    // the old real value; writing *re first would corrupt *im. For (1+2i)(3+4i):
                    // newRe = 3-8 = -5, then im = 4+6 = 10.
                    float newRe = ((*re) * (*reB)) - ((*im) * (*imB));
                    *im = ((*re) * (*imB)) + ((*im) *(*reB));
                    *re = newRe;
                    ++re;
                    ++reB;
                    ++im;
                    ++imB;
                }
            }
        }

        /// <summary>
        /// Same in-place product, then both parts are scaled by aFactor; with 0.5, (1+2i)(3+4i)
        /// becomes -2.5+5i.
        /// </summary>
        public unsafe void MultiplySelf(IComplexMatrixFloat b, float aFactor)
        {
            int arrayLength = this.dataRe.Length;
            fixed (float* aRe = this.dataRe, aIm = this.dataIm)
            fixed (float* bRe = b.DataRe, bIm = b.DataIm)
            {
                float* re = aRe;
                float* im = aIm;
                float* reB = bRe;
                float* imB = bIm;

                for (int i = 0; i < arrayLength; ++i)
                {
                    float newRe = (((*re) * (*reB)) - ((*im) * (*imB))) * aFactor;
                    *im = (((*re) * (*imB)) + ((*im) *(*reB))) * aFactor;
                    *re = newRe;
                    ++re;
                    ++reB;
                    ++im;
                    ++imB;
                }
            }
        }

        /// <summary>
        /// Returns a new matrix with both parts scaled by the real scalar b and leaves this one
        /// unchanged, so b = 2 turns 1+2i into 2+4i.
        /// </summary>
        public unsafe IComplexMatrixFloat Multiply(float b)
        {
            ComplexMatrixFloat result = new ComplexMatrixFloat(Width, Height);
            int arrayLength = dataRe.Length;
            fixed (float* dataResRe = result.dataRe, dataResIm = result.dataIm)
            fixed (float* aRe = this.dataRe, aIm = this.dataIm)
            {
                float* resRe = dataResRe;
                float* resIm = dataResIm;
                float* aReP = aRe;
                float* aImP = aIm;

                for (int i = 0; i < arrayLength; ++i)
                {
                    *resRe = ((*aReP) * b);
                    *resIm = ((*aImP) * b); ;
                    ++resRe;
                    ++aReP;
                    ++resIm;
                    ++aImP;

                }
            }
            return result;
        }

        /// <summary>
        /// In-place version of the scalar product: both parts of every element are multiplied by b.
        /// </summary>
        public unsafe void MultiplySelf(float b)
        {
            int arrayLength = this.dataRe.Length;
            fixed (float* aRe = this.dataRe, aIm = this.dataIm)
            {
                float* re = aRe;
                float* im = aIm;

                for (int i = 0; i < arrayLength; ++i)
                {
                    *re = (*re) * b;
                    *im = (*im) * b;
                    ++re;
                    ++im;
                }
            }
        }
    }
}
