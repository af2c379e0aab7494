/*
 * Maps 2D points through a 3x3 projective matrix and keeps its inverse beside it, so points can be
 * mapped in both directions. A point is treated as the row vector [x, y, 1], multiplied on the
 * left of the matrix and divided by the third component. The matrix can be set directly, restored
 * from a nine-value array for XML, fitted from point pairs by ControlPointsToTransformation, or
 * post-multiplied by quarter turns.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System . Collections ;

using MathNet.Numerics.LinearAlgebra;

namespace ElbeRen.Geometry
{
    public class ProjectiveTransform
    {

        /// <summary>
        /// Every setter and the fitting method write both fields together, so InverseTransformation
        /// works from the inverse of the current forward matrix.
        /// </summary>
        private Matrix transformMatrix;
        private Matrix invTransformMatrix;

        [XmlIgnore]
        public Matrix TransformMatrix
        {
            get { return transformMatrix; }
            set
            {
                transformMatrix = value;
                invTransformMatrix = transformMatrix.Inverse() ;
            }
        }

        /// <summary>
        /// Flattens the matrix column by column into nine values so that XmlSerializer can store
        /// it, because the Matrix properties are marked XmlIgnore.
        /// </summary>
        [XmlArrayItem]
        public double[] TransFormationArray
        {
            get
            {
                double[] data = new double[9];
                int currindex = 0;

                for (int colCount = 0; colCount < transformMatrix.ColumnCount; colCount++)
                {
                    for (int rowcount = 0; rowcount < transformMatrix.RowCount; rowcount++)
                    {
                        data[currindex] = transformMatrix[rowcount, colCount];
                        currindex++;
                    }
                }
                return data;
            }
            set
            {
                // Rebuilds a 3-row matrix from the nine values in the getter's column order. It
                // goes through TransformMatrix so that the inverse is recomputed.
                TransformMatrix = new Matrix(value, 3);
            }
        }

        /// <summary>
        /// Post-multiplies the current matrix by quarter turns, so the rotation is applied after
        /// the existing mapping. With row vectors, one turn sends (x, y) to (-y, x), for example
        /// (1, 0) to (0, 1). rot already holds one turn, so n = 1 gives one turn, n = 4 gives the
        /// identity, and an n of 0 or less still gives one turn.
        /// </summary>
        public void Rotate90(int n)
        { 
            Matrix rot= new Matrix(new double[,] {{0,1,0},{-1,0,0},{0,0,1} });
            Matrix quarterTurn = new Matrix(new double[,] {{0,1,0},{-1,0,0},{0,0,1} });

            for (int i = 1; i < n; i++)
            {
                rot = rot * quarterTurn;
            }
            TransformMatrix = this.transformMatrix * rot;
        }




        [XmlIgnore]
        public Matrix InvTransformMatrix
        {
            get { return invTransformMatrix; }
            
        }

        public Vector2 ForwardTransformation(Vector2 U)
        {
            return Transform(U, transformMatrix);
        }

        public Vector2 ForwardTransformation(System.Drawing.Point P)
        {
            Vector2 U = new Vector2(P);
            return Transform(U, transformMatrix);
        }

        public Vector2 ForwardTransformation(System.Drawing.PointF P)
        {
            Vector2 U = new Vector2(P);
            return Transform(U, transformMatrix);
        }

        public Vector2 InverseTransformation(Vector2 X)
        {
            return Transform(X, invTransformMatrix);
        }

        public Vector2 InverseTransformation(System.Drawing.PointF P)
        {
            Vector2 U = new Vector2(P);
            return Transform(U, invTransformMatrix);
        }


        /// <summary>
        /// Example: with a pure translation whose bottom row is [5, 7, 1], the point (1, 2) becomes
        /// [6, 9, 1] and therefore (6, 9).
        /// </summary>
        private static Vector2 Transform(Vector2 u, Matrix trans)
        {
            Matrix matVector = new Matrix(1, 3);
            matVector[0, 0] = u.X;
            matVector[0, 1] = u.Y;
            matVector[0, 2] = 1.0;

            Matrix matRes = matVector * trans;

            Vector2 v = new Vector2() { X = matRes[0, 0] / matRes[0, 2], Y = matRes[0, 1] / matRes[0, 2] };

            return v;
        }

        /// <summary>
        /// Converts the integer uv points and float xy points to Vector2 and delegates to the
        /// Vector2 overload.
        /// </summary>
        public void ControlPointsToTransformation(System.Drawing.Point[] uvPoints, System.Drawing.PointF[] xyPoints)
        {
            Vector2[] newXYPoints = new Vector2[xyPoints.Length];
            Vector2[] newUVPoints = new Vector2[uvPoints.Length];
            Vector2 v2D;

            for (int z = 0; z < xyPoints.Length; z++)
            {

                System.Drawing.PointF P = xyPoints[z];
                v2D = new Vector2(P);
                newXYPoints[z] = v2D;
            }

            for (int z = 0; z < uvPoints.Length; z++)
            {

                System.Drawing.Point P = uvPoints[z];
                v2D = new Vector2(P);
                newUVPoints[z] = v2D;
            }

            ControlPointsToTransformation(newUVPoints, newXYPoints);


        }

        /// <summary>
        /// Rows 0..n-1 of X and F hold the u equations and rows n..2n-1 hold the v equations. Each
        /// is linearised as u = a0 x + a1 y + a2 - a6 u x - a7 u y, and v the same way with a3..a5,
        /// with the last matrix entry fixed to 1.
        /// </summary>
        public void ControlPointsToTransformation(Vector2[] uvPoints, Vector2[] xyPoints)
        {
            Matrix res = new Matrix(3, 3);
            // A length mismatch is only written to the console, and all sizes are then taken from
            // uvPoints.
            if (uvPoints.Length != xyPoints.Length)
            { Console.WriteLine("(ProjectiveTransform.controlPointsToTransformation) Error, the number of uv points must be the same as the number of xy points."); }
            res[2, 2] = 1.0;

            int numbPts = uvPoints.Length;

            Matrix F = new Matrix(2 * numbPts, 1);
            Matrix X = new Matrix(2 * numbPts, 8);

            for (int i = 0; i < numbPts; i++)
            {
                Vector2 P = uvPoints[i];
                F[i, 0] = P.X;
                F[i + numbPts, 0] = P.Y;
            }


            for (int i = 0; i < numbPts; i++)
            {
                Vector2 P = xyPoints[i];
                Vector2 Q = uvPoints[i];

                X[i, 0] = P.X;
                X[i, 1] = P.Y;
                X[i, 2] = 1.0;
                X[i + numbPts, 3] = P.X;
                X[i + numbPts, 4] = P.Y;
                X[i + numbPts, 5] = 1.0;
                X[i, 6] = -Q.X * P.X;
                X[i, 7] = -Q.X * P.Y;
                X[i + numbPts, 6] = -Q.Y * P.X;
                X[i + numbPts, 7] = -Q.Y * P.Y;
            }

            // Inverse needs a square X, so the system is solved exactly for four point pairs (an
            // 8x8 X), and the fit passes through those four points.
            Matrix invX = X.Inverse();

            Matrix A = invX * F;
            // The coefficients go into res column by column, so [x, y, 1] * res gives the
            // homogeneous (u, v, w) in the row-vector convention of Transform.
            res[0, 0] = A[0, 0];
            res[1, 0] = A[1, 0];
            res[2, 0] = A[2, 0];
            res[0, 1] = A[3, 0];
            res[1, 1] = A[4, 0];
            res[2, 1] = A[5, 0];
            res[0, 2] = A[6, 0];
            res[1, 2] = A[7, 0];


            Matrix inv = res.Inverse();

            // res maps xy to uv, so the forward matrix, which maps uv to xy, is its inverse.
            // Setting the fields directly skips the second inversion that the TransformMatrix
            // setter would do.
            transformMatrix = inv;
            invTransformMatrix = res;

        }


    }
}
