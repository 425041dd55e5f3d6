/*
 * Provides 3×3 matrices of doubles and of ints on top of CDMatrixRec, whose two-dimensional Matrix
 * array holds the values. The derived classes add constructors, row and element indexers, a
 * transposed copy, text output, and a Clone that rewraps the base clone in the derived type. Row
 * getters return new vectors, so changing a returned row does not change the matrix; a row must be
 * written back through the row setter.
 */
using System;
using System.Globalization;
using CymeTec.Internal;

namespace CymeTec
{
    [Serializable]
    public class CMMatrix : CDMatrixRec<double>
    {
        public CMMatrix()
        {
        }

        /// <summary>
        /// Array.Copy treats a two-dimensional array as flat, row-major storage, so these 9
        /// elements are the whole 3×3 block of the source.
        /// </summary>
        public CMMatrix(CDMatrixRec<double> mat)
        {
            Array.Copy(mat.Matrix, Matrix, 9);
        }

        /// <summary>
        /// The three vectors become rows 0, 1 and 2.
        /// </summary>
        public CMMatrix(CMVector vA, CMVector vB, CMVector vC)
        {
            Matrix[0, 0] = vA[0];
            Matrix[0, 1] = vA[1];
            Matrix[0, 2] = vA[2];
            Matrix[1, 0] = vB[0];
            Matrix[1, 1] = vB[1];
            Matrix[1, 2] = vB[2];
            Matrix[2, 0] = vC[0];
            Matrix[2, 1] = vC[1];
            Matrix[2, 2] = vC[2];
        }

        public CMMatrix(double m11, double m12, double m13, double m21, double m22, double m23, double m31, double m32,
            double m33)
        {
            Matrix[0, 0] = m11;
            Matrix[0, 1] = m12;
            Matrix[0, 2] = m13;
            Matrix[1, 0] = m21;
            Matrix[1, 1] = m22;
            Matrix[1, 2] = m23;
            Matrix[2, 0] = m31;
            Matrix[2, 1] = m32;
            Matrix[2, 2] = m33;
        }

        public CMVector this[int row]
        {
            get { return new CMVector(Matrix[row, 0], Matrix[row, 1], Matrix[row, 2]); }
            set
            {
                Matrix[row, 0] = value[0];
                Matrix[row, 1] = value[1];
                Matrix[row, 2] = value[2];
            }
        }

        public double this[int row, int column]
        {
            get { return Matrix[row, column]; }
            set { Matrix[row, column] = value; }
        }

        /// <summary>
        /// Returns the backing array itself rather than a copy, so writes to the result change this
        /// matrix.
        /// </summary>
        public double[,] ToArray()
        {
            return Matrix;
        }

        /// <summary>
        /// Builds a new array in which element [r, c] holds Matrix[c, r].
        /// </summary>
        public double[,] ToTransposeArray()
        {
            double[,] tmat = new double[3, 3];
            tmat[0, 0] = Matrix[0, 0];
            tmat[1, 0] = Matrix[0, 1];
            tmat[2, 0] = Matrix[0, 2];
            tmat[0, 1] = Matrix[1, 0];
            tmat[1, 1] = Matrix[1, 1];
            tmat[2, 1] = Matrix[1, 2];
            tmat[0, 2] = Matrix[2, 0];
            tmat[1, 2] = Matrix[2, 1];
            tmat[2, 2] = Matrix[2, 2];
            return tmat;
        }

        /// <summary>
        /// Passes the base clone through the copying constructor so the result is a CMMatrix.
        /// </summary>
        public override object Clone()
        {
            return new CMMatrix((CDMatrixRec<double>)base.Clone());
        }

        public override string ToString()
        {
            // Each row is printed on its own line using the row vector's own ToString.
            return string.Format(CultureInfo.InvariantCulture, "\n{0}\n {1}\n {2}\n", this[0].ToString(), this[1].ToString(), this[2].ToString());
        }
    }

    [Serializable]
    public class CMIntMatrix : CDMatrixRec<int>
    {
        public CMIntMatrix()
        {
        }

        /// <summary>
        /// Copies the 9 values of the source row by row, as in CMMatrix.
        /// </summary>
        public CMIntMatrix(CDMatrixRec<int> mat)
        {
            Array.Copy(mat.Matrix, Matrix, 9);
        }

        public CMIntVector this[int row]
        {
            get { return new CMIntVector(Matrix[row, 0], Matrix[row, 1], Matrix[row, 2]); }
            set
            {
                Matrix[row, 0] = value[0];
                Matrix[row, 1] = value[1];
                Matrix[row, 2] = value[2];
            }
        }

        public int this[int row, int column]
        {
            get { return Matrix[row, column]; }
            set { Matrix[row, column] = value; }
        }

        /// <summary>
        /// Copies the base clone into a new CMIntMatrix.
        /// </summary>
        public override object Clone()
        {
            return new CMIntMatrix((CDMatrixRec<int>)base.Clone());
        }
    }
}
