using System;
using System.Xml.Serialization;

namespace ElbeRen.MathsAndStats
{
    /// <summary>
    /// Row-major dense matrix: element (r, c) is stored at data[r * Columns + c].
    /// </summary>
    public class Matrix
    {
        #region Data fields and constructor
        double[] data;
        int columns;
        int rows;


        public Matrix(double[] dataArray, int numberOfColumns)
        {
            // The array is kept, not copied, so changes through the matrix and Sort are seen by
            // the caller's array.
            data = dataArray;
            columns = numberOfColumns;
            // Integer division drops any trailing partial row, e.g. 7 values with 3 columns give 2
            // rows and the last value is unreachable by [row, col].
            rows = Data.Length / Columns;
        }

        public Matrix(float[] dataArray, int numberOfColumns)
        {
            
     
            double[] doubleData = new double[dataArray.Length];
            for(int i =  0; i < dataArray.Length; i++)
            {
                doubleData[i] = dataArray[i];
             }
             
            this.data = doubleData;
            columns = numberOfColumns;
            rows = Data.Length / Columns;
        }

        public Matrix(int numberOfRows, int numberOfColumns)
        {
            rows = numberOfRows;
            columns = numberOfColumns;
            data = new double[Rows * Columns];
        }

        #endregion

        #region Attributes

        [XmlArray("Data"), XmlArrayItem("Data", typeof(double))]
        public double[] Data
        {
            get { return data; }
        }

        public int Columns
        {
            get { return columns; }
        }

        public int Rows
        {
            get { return rows; }
        }
        #endregion

        #region Index handling
        // Addition/retrieval from data array.
        public double this[int row, int col]
        {
            // Indices are not checked against Rows or Columns; a column past the end silently
            // reads the next row.
            get { return data[row * Columns + col]; }

            set { data[row * Columns + col] = value; }
        }

        // Addition/retrieval from data array.
        public double this[int linearIndex]
        {
            get { return data[linearIndex]; }

            set { data[linearIndex] = value; }
        }

    
        /// <summary>
        /// Convert matrix index to linear index
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        public int ind2sub(int row, int col)
        {
            return (row * Columns + col);
        }

        /// <summary>
        /// Convert linear index to matrix index 
        /// </summary>
        /// <param name="ind"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        public void sub2ind(int ind, out int row, out int col)
        {
            // Despite its name, this converts a linear index to row and column, e.g. index 7 with
            // 3 columns gives row 2, col 1.
            row = (ind / Columns);
            col = (ind % Columns);
        }

        /// <summary>
        /// Returns a new matrix with the range row1-row2 in the current matrix
        /// </summary>
        /// <param name="r1"></param>
        /// <param name="r2"></param>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <returns></returns>
        public Matrix GetRange(int r1, int r2, int c1, int c2)
        {

            // ensure r1<r2
            if (r1 > r2)
            {
                int temp = r1;
                r1 = r2;
                r2 = temp;
            }

            // ensure c1<c2                
            if (c1 > c2)
            {
                int temp = c1;
                c1 = c2;
                c2 = temp;
            }

            // Bounds are inclusive, so (1,2,0,0) gives 2 rows by 1 column.
            int numberOfRows = r2 - r1 + 1;
            int numberOfColumns = c2 - c1 + 1;
            Matrix result = new Matrix(numberOfRows, numberOfColumns);

            for (int r = r1; r < r2 + 1; r++)
            {
                for (int c = c1; c < c2 + 1; c++)
                {
                    result[r - r1, c - c1] = this[r, c];
                }
            }

            return result;
        }

        /// <summary>
        /// returns a new matrix with a single column from "j"
        /// </summary>
        /// <param name="j"></param>
        /// <returns></returns>
        public Matrix GetColumn(int j)
        {
            return GetRange(0, Rows - 1, j, j);
        }

        /// <summary>
        /// Returns the range j1-j2 of the current matrix as a new matrix with only j2-j1 columns.
        /// </summary>
        /// <param name="j1"></param>
        /// <param name="j2"></param>
        /// <returns></returns>
        public Matrix GetColumns(int j1, int j2)
        {
            return GetRange(0, Rows - 1, j1, j2);
        }

        /// <summary>
        /// Returns a new matrix with only row "i" as only row.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public Matrix GetRow(int i)
        {
            return GetRange(i, i, 0, Columns - 1);
        }

        /// <summary>
        /// Returns a new matrix containing only rows i1-i2
        /// </summary>
        /// <param name="i1"></param>
        /// <param name="i2"></param>
        /// <returns></returns>
        public Matrix GetRows(int i1, int i2)
        {
            return GetRange(i1, i2, 0, Columns - 1);
        }

        /// <summary>
        /// Get the min value in a specific row of the current matrix.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public double GetMinInRowValue(int row)
        {
            Matrix result = this.GetRow(row);
            // Sorting is done on the copy returned by GetRow, so the matrix itself is not
            // reordered.
            Array.Sort(result.Data);
            return result[0, 0];
        }

        /// <summary>
        /// Get the max value in a specific row of the current matrix.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public double GetMaxInRowValue(int row)
        {
            Matrix result = this.GetRow(row);
           
            Array.Sort(result.Data);
            return result[0, result.Columns - 1];
        }

        /// <summary>
        /// Get the min value in a specific column of the current matrix.
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        public double GetMinInColumnValue(int col)
        {
            Matrix result = this.GetColumn(col);
            Array.Sort(result.Data);
            return result[0, 0];
        }

        /// <summary>
        /// Get the max value in a specific column of the current matrix.
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        public double GetMaxInColumnValue(int col)
        {
            Matrix result = this.GetColumn(col);
            Array.Sort(result.Data);
            return result[result.Rows - 1, 0];
        }
       

        /// <summary>
        /// Get the min value and index in a specific row of the current matrix.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public void GetMinInRowValueIndex(int row, out double value, out int index)
        {
            Matrix result = this.GetRow(row);
            Matrix indexMatrix = Matrix.getLinearIndexMatrix(result.Rows, result.Columns);
            // The index array is permuted alongside the values, so its first entry is the position
            // of the minimum inside the extracted row, not in this matrix.
            Array.Sort(result.Data, indexMatrix.Data);
            value = result[0, 0];
            index = (int)indexMatrix[0, 0];
        }

        /// <summary>
        /// Get the max value and index in a specific row of the current matrix.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public void GetMaxInRowValueIndex(int row, out double value, out int index)
        {
            Matrix result = this.GetRow(row);
            Matrix indexMatrix = Matrix.getLinearIndexMatrix(result.Rows, result.Columns);
            Array.Sort(result.Data, indexMatrix.Data);
            value = result[0, result.Columns - 1];
            index = (int)indexMatrix[0, result.Columns - 1];
        }

        /// <summary>
        /// Get the min value and index in a specific column of the current matrix.
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        public void GetMinInColumnValueIndex(int col, out double value, out int index)
        {
            Matrix result = this.GetColumn(col);
            Matrix indexMatrix = Matrix.getLinearIndexMatrix(result.Rows, result.Columns);
            Array.Sort(result.Data, indexMatrix.Data);
            value = result[0, 0];
            index = (int)indexMatrix[0, 0];
        }

        /// <summary>
        /// Get the max value and index in a specific column of the current matrix.
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        public void GetMaxInColumnValueIndex(int col, out double value, out int index)
        {
            Matrix result = this.GetColumn(col);
            Matrix indexMatrix = Matrix.getLinearIndexMatrix(result.Rows, result.Columns);
            Array.Sort(result.Data, indexMatrix.Data);
            value = result[result.Rows - 1, 0];
            index = (int)indexMatrix[result.Rows - 1, 0];
        }

        /// <summary>
        /// Sort a matrix in ascending order.
        /// </summary>
        /// <param name="values">The matrix to be sorted</param>
        /// <param name="indexes">The linear index compound to how the values has been sorted</param>
        public static void Sort(Matrix values, out Matrix indexes)
        {
            
            indexes = Matrix.getLinearIndexMatrix(values.Rows, values.Columns);
            // Sorts values in place; indexes[k] then holds the original linear position of the
            // k-th smallest value.
            Array.Sort(values.Data, indexes.Data);
        }

        /// <summary>
        /// Get a matrix where all elements have values from 0 to rows*columns-1
        /// </summary>
        /// <param name="numberOfRows"></param>
        /// <param name="numberOfColumns"></param>
        /// <returns></returns>
        public static Matrix getLinearIndexMatrix(int numberOfRows, int numberOfColumns)
        {
            Matrix result = new Matrix(numberOfRows, numberOfColumns);
            int row;
            int col;
            for (int i = 0; i < result.NumberOfElements(); i++)
            {
                result.sub2ind(i, out row, out col);
                result[row, col] = i;
            }
            return result;
        }

        /// <summary>
        /// Get the number of elements in the Matrix
        /// </summary>
        /// <returns></returns>
        public int NumberOfElements()
        {
            return (Rows*Columns);
        }


        #endregion


    }
}
