// Stand-in for the old non-generic MathNet.Numerics.LinearAlgebra.Matrix class (the API of early
// MathNet releases, which NuGet no longer serves). It keeps only the members ElbeRen's
// ProjectiveTransform calls and hands the work on to the served MathNet.Numerics Matrix<double>.
using System;

namespace MathNet.Numerics.LinearAlgebra
{
    public class Matrix
    {
        private readonly Matrix<double> inner;

        private Matrix(Matrix<double> aMatrix)
        {
            inner = aMatrix;
        }

        /// <summary>
        /// A zero matrix of the given size.
        /// </summary>
        public Matrix(int rowCount, int columnCount)
            : this(Matrix<double>.Build.Dense(rowCount, columnCount))
        {
        }

        public Matrix(double[,] anArray)
            : this(Matrix<double>.Build.DenseOfArray(anArray))
        {
        }

        /// <summary>
        /// Builds the matrix from values packed column by column.
        /// </summary>
        public Matrix(double[] columnPacked, int rowCount)
            : this(Matrix<double>.Build.Dense(rowCount, columnPacked.Length / rowCount, (double[])columnPacked.Clone()))
        {
        }

        public int RowCount
        {
            get { return inner.RowCount; }
        }

        public int ColumnCount
        {
            get { return inner.ColumnCount; }
        }

        public double this[int row, int column]
        {
            get { return inner[row, column]; }
            set { inner[row, column] = value; }
        }

        public Matrix Inverse()
        {
            return new Matrix(inner.Inverse());
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            return new Matrix(a.inner * b.inner);
        }
    }
}
