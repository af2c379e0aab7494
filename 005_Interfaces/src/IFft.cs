/*
 * Contract for 2D forward and inverse Fourier transforms over complex matrices.
 */
namespace Interfaces
{
    public interface IFft
    {
        void Fft2D(IComplexMatrixFloat aIn, IComplexMatrixFloat aOut);
        void Ifft2D(IComplexMatrixFloat aIn, IComplexMatrixFloat aOut);
    }
}
