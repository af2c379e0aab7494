/*
 * Performs 2D convolution of two complex matrices through the frequency domain. Each input is
 * zero-padded and centred in a matrix at least as large as the full convolution, whose size is
 * width a+b-1 by height a+b-1. The padded inputs are transformed forward, multiplied element-wise,
 * transformed back, passed through Fft.RemoveFFTShift, and cropped from the centre to the first
 * operand's size. Two Compute overloads use the Fft class with sizes rounded by
 * MathHelper.NextPowerOfTwo; one FftCompute hands the transforms to an IFft without rounding, and
 * the image FftCompute delegates entirely to an IConv. ZeroPad and UnZeroPad compute their offsets
 * the same way, so the crop lines up with the padding.
 */
using System;
using Interfaces;

namespace ElbeRen.MathsAndStats
{
	/// <summary>
    /// The Conv2 class.
	/// </summary>
	public class Conv2
	{
		/// <summary>
		/// The result has the size of a, not the full convolution size. The full size is a.Width +
		/// b.Width - 1 (e.g. 5 and 3 give 7), which MathHelper.NextPowerOfTwo turns into the padded
		/// size used for both inputs and all three transforms.
		/// </summary>
		public static ComplexMatrix Compute (ComplexMatrix a, ComplexMatrix b)
		{
			int aWidth = a.Width + b.Width - 1;
			int aHeight = a.Height + b.Height - 1;
			int newArrayWidth = MathHelper.NextPowerOfTwo(aWidth);
			int newArrayHeight = MathHelper.NextPowerOfTwo(aHeight);
			ComplexMatrix aLarge = ZeroPad(a, newArrayWidth, newArrayHeight);
			ComplexMatrix bLarge = ZeroPad(b, newArrayWidth, newArrayHeight);

			ComplexMatrix aFFT = Fft.Fft2D (aLarge, newArrayWidth, newArrayHeight, Fft.Directions.Forward);
			ComplexMatrix bFFT = Fft.Fft2D (bLarge, newArrayWidth, newArrayHeight, Fft.Directions.Forward);

			// Multiplying the spectra element-wise gives circular convolution of the padded
			// inputs; padding to at least the full size keeps the result from wrapping onto
			// itself.
			ComplexMatrix product = aFFT * bFFT;	
			ComplexMatrix convShift = Fft.Fft2D (product, newArrayWidth, newArrayHeight, Fft.Directions.Inverse);

			// Fft.RemoveFFTShift is applied before cropping, so the centre crop in UnZeroPad reads
			// from the shifted layout rather than the raw inverse output.
			ComplexMatrix convolvedPadded = Fft.RemoveFFTShift (convShift);
			ComplexMatrix convolved = UnZeroPad (convolvedPadded, a.Width, a.Height);

			return convolved;
		}

		/// <summary>
		/// This is the same pipeline as the ComplexMatrix overload, for single-precision matrices,
		/// with a debug message raised after each stage.
		/// </summary>
		public static ComplexMatrixFloat Compute (ComplexMatrixFloat a, ComplexMatrixFloat b)
		{	
			int aWidth = a.Width + b.Width - 1;
			int aHeight = a.Height + b.Height - 1;
			int newArrayWidth = MathHelper.NextPowerOfTwo (aWidth);
			int newArrayHeight = MathHelper.NextPowerOfTwo (aHeight);
			ComplexMatrixFloat aLarge = ZeroPad (a, newArrayWidth, newArrayHeight);
			ComplexMatrixFloat bLarge = ZeroPad (b, newArrayWidth, newArrayHeight);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "zero padded");
			ComplexMatrixFloat aFFT = Fft.Fft2D (aLarge, newArrayWidth, newArrayHeight, Fft.Directions.Forward);
			ComplexMatrixFloat bFFT = Fft.Fft2D (bLarge, newArrayWidth, newArrayHeight, Fft.Directions.Forward);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "FFT");
			ComplexMatrixFloat product = aFFT * bFFT;	
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "multilied");
			ComplexMatrixFloat convShift = Fft.Fft2D (product, newArrayWidth, newArrayHeight, Fft.Directions.Inverse);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "iFFT");
			ComplexMatrixFloat convolvedPadded = Fft.RemoveFFTShift (convShift);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "RemoveFFTShift");
			ComplexMatrixFloat convolved = UnZeroPad (convolvedPadded, a.Width, a.Height);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "CutOut");
			return convolved;
		}

		/// <summary>
		/// Copies an aWidth by aHeight window out of a, starting at half the size difference
		/// rounded up. For example, cutting 8 wide down to 5 gives a difference of 3 and a start
		/// column of 2.
		/// </summary>
		private static ComplexMatrixFloat UnZeroPad (ComplexMatrixFloat a, int aWidth, int aHeight)
		{
			ComplexMatrixFloat unPaddedA = new ComplexMatrixFloat (aWidth, aHeight);
			int widthDiff = a.Width - aWidth;
			int heightDiff = a.Height - aHeight;
			int indexX = (int)Math.Ceiling (widthDiff / 2.0);
			int indexY = (int)Math.Ceiling (heightDiff / 2.0);

			a.CutOut (unPaddedA, indexX, indexY);
			return unPaddedA;
		}

		private static ComplexMatrix UnZeroPad (ComplexMatrix a, int aWidth, int aHeight)
		{
			ComplexMatrix unPaddedA = new ComplexMatrix (aWidth, aHeight);
			int widthDiff = a.Width - aWidth;
			int heightDiff = a.Height - aHeight;
			int indexX = (int)Math.Ceiling (widthDiff / 2.0);
			int indexY = (int)Math.Ceiling (heightDiff / 2.0);

			a.CutOut (unPaddedA, indexX, indexY);
			return unPaddedA;
		}

		/// <summary>
		/// Places a into a new aWidth by aHeight matrix at half the size difference rounded up. For
		/// example, 3 wide into 8 gives a difference of 5 and offset 3 (ceil of 2.5); the other
		/// cells keep the new matrix's initial values.
		/// </summary>
		private static ComplexMatrix ZeroPad (ComplexMatrix a, int aWidth, int aHeight)
		{
			ComplexMatrix zeroPaddedA = new ComplexMatrix (aWidth, aHeight);
			int widthDiff = aWidth - a.Width;
			int heightDiff = aHeight - a.Height;
			int indexX = (int)Math.Ceiling (widthDiff / 2.0);
			int indexY = (int)Math.Ceiling (heightDiff / 2.0);
			zeroPaddedA.Insert (a, indexX, indexY);
			return zeroPaddedA;
		}

		private static ComplexMatrixFloat ZeroPad (ComplexMatrixFloat a, int aWidth, int aHeight)
		{
			ComplexMatrixFloat zeroPaddedA = new ComplexMatrixFloat (aWidth, aHeight);
			int widthDiff = aWidth - a.Width;
			int heightDiff = aHeight - a.Height;
			int indexX = (int)Math.Ceiling (widthDiff / 2.0);
			int indexY = (int)Math.Ceiling (heightDiff / 2.0);
			zeroPaddedA.Insert (a, indexX, indexY);
			return zeroPaddedA;
		}

        /// <summary>
        /// Delegates the whole convolution to aConv and casts its result to FloatImage.
        /// </summary>
        public static FloatImage FftCompute (FloatImage a, FloatImage b, IConv aConv)
        {
            return (FloatImage)aConv.ConvImageKeepKernel(a, b);
        }

        /// <summary>
        /// Pads only to the exact full convolution size, with no power-of-two rounding, and lets
        /// anFft write the forward and inverse transforms into matrices allocated here at that
        /// size.
        /// </summary>
        public static ComplexMatrixFloat FftCompute (ComplexMatrixFloat a, ComplexMatrixFloat b, IFft anFft)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "Starting FFTW conv2");
            int aWidth = a.Width + b.Width - 1;
            int aHeight = a.Height + b.Height - 1;
            ComplexMatrixFloat aLarge = ZeroPad (a, aWidth, aHeight);
            ComplexMatrixFloat bLarge = ZeroPad (b, aWidth, aHeight);
            ComplexMatrixFloat aFFT = new ComplexMatrixFloat(aWidth,aHeight);
            ComplexMatrixFloat bFFT = new ComplexMatrixFloat(aWidth,aHeight);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "Setup finished");
            anFft.Fft2D(aLarge, aFFT);
            anFft.Fft2D(bLarge, bFFT);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "FFT");
            ComplexMatrixFloat product = aFFT * bFFT;	
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "multilied");
            // Ifft2D writes into this preallocated output rather than returning a new matrix, so
            // it must have the padded size.
            ComplexMatrixFloat convShift = new ComplexMatrixFloat(aWidth, aHeight); 

            anFft.Ifft2D(product, convShift);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "iFFT");
            ComplexMatrixFloat convolvedPadded = Fft.RemoveFFTShift (convShift);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "RemoveFFTShift");
            ComplexMatrixFloat convolved = UnZeroPad (convolvedPadded, a.Width, a.Height);
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "CutOut");
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Debug, "Finished FFTW conv2");
            return convolved;
        }
	}
}
