/*
 * Static helpers for 3x3 double matrices stored in CMMatrix.Matrix, plus one integer product. They
 * build rotations, products, transposes, determinants and inverses, and crystallographic
 * transforms from cell lengths and angles. Each builder returns a new matrix and leaves its inputs
 * as they were, except MatrixInvert, which writes into the matrix passed by ref. The orientation
 * methods chain the others: they normalize vectors under a metric tensor with
 * NormalizeLatticeVector, build perpendicular axes with CMVectorMath cross products, place those
 * axes as matrix columns and invert the result. There are two inversion paths: Invert(CMMatrix)
 * returns the identity for a singular matrix, while the bool overloads report it as false.
 */
using System;

namespace CymeTec
{
    public static class CMMatrixMath
    {
        /// <summary>
        /// Builds the product Rz·Ry·Rx from three angles in degrees, so on a column vector (see
        /// MultiplyVector) it rotates about x first, then y, then z. Example: x=0, y=0, z=90 gives
        /// [0,1]=-1 and [1,0]=1, which maps (1,0,0) to (0,1,0). The entries that should be zero
        /// come out only near zero, because the cosine of the converted 90 degrees is not exactly 0
        /// in doubles.
        /// </summary>
        public static CMMatrix MatrixForRotation(float xDegrees, float yDegrees,float zDegrees)
        {
            CMMatrix mat = new CMMatrix();
            var xRadians = CMMath.DegToRad*xDegrees;
            var yRadians = CMMath.DegToRad*yDegrees;
            var zRadians = CMMath.DegToRad*zDegrees;
            mat.Matrix[0, 0] = Math.Cos(yRadians)*Math.Cos(zRadians);
            mat.Matrix[0, 1] = Math.Sin(xRadians)*Math.Sin(yRadians)*Math.Cos(zRadians) - Math.Cos(xRadians)*Math.Sin(zRadians);
            mat.Matrix[0, 2] = Math.Cos(xRadians)*Math.Sin(yRadians)*Math.Cos(zRadians) + Math.Sin(xRadians)*Math.Sin(zRadians);
            mat.Matrix[1, 0] = Math.Cos(yRadians)*Math.Sin(zRadians);
            mat.Matrix[1, 1] = Math.Sin(xRadians)*Math.Sin(yRadians)*Math.Sin(zRadians) + Math.Cos(xRadians)*Math.Cos(zRadians);
            mat.Matrix[1, 2] = Math.Cos(xRadians)*Math.Sin(yRadians)*Math.Sin(zRadians) - Math.Sin(xRadians)*Math.Cos(zRadians);
            mat.Matrix[2, 0] = -Math.Sin(yRadians);
            mat.Matrix[2, 1] = Math.Sin(xRadians)*Math.Cos(yRadians);
            mat.Matrix[2, 2] = Math.Cos(xRadians)*Math.Cos(yRadians);
            return mat;
        }

        /// <summary>
        /// Row-by-column product mat1·mat2: entry [i,j] is row i of mat1 dotted with column j of
        /// mat2. Order matters, because on column vectors the result applies mat2 first and then
        /// mat1.
        /// </summary>
        public static CMMatrix MultiplyMatrix(CMMatrix mat1, CMMatrix mat2)
        {
            CMMatrix prodMatrix = new CMMatrix();
            prodMatrix.Matrix[0, 0] = mat1.Matrix[0, 0]*mat2.Matrix[0, 0] + mat1.Matrix[0, 1]*mat2.Matrix[1, 0] +
                                      mat1.Matrix[0, 2]*mat2.Matrix[2, 0];
            prodMatrix.Matrix[0, 1] = mat1.Matrix[0, 0]*mat2.Matrix[0, 1] + mat1.Matrix[0, 1]*mat2.Matrix[1, 1] +
                                      mat1.Matrix[0, 2]*mat2.Matrix[2, 1];
            prodMatrix.Matrix[0, 2] = mat1.Matrix[0, 0]*mat2.Matrix[0, 2] + mat1.Matrix[0, 1]*mat2.Matrix[1, 2] +
                                      mat1.Matrix[0, 2]*mat2.Matrix[2, 2];

            prodMatrix.Matrix[1, 0] = mat1.Matrix[1, 0]*mat2.Matrix[0, 0] + mat1.Matrix[1, 1]*mat2.Matrix[1, 0] +
                                      mat1.Matrix[1, 2]*mat2.Matrix[2, 0];
            prodMatrix.Matrix[1, 1] = mat1.Matrix[1, 0]*mat2.Matrix[0, 1] + mat1.Matrix[1, 1]*mat2.Matrix[1, 1] +
                                      mat1.Matrix[1, 2]*mat2.Matrix[2, 1];
            prodMatrix.Matrix[1, 2] = mat1.Matrix[1, 0]*mat2.Matrix[0, 2] + mat1.Matrix[1, 1]*mat2.Matrix[1, 2] +
                                      mat1.Matrix[1, 2]*mat2.Matrix[2, 2];

            prodMatrix.Matrix[2, 0] = mat1.Matrix[2, 0]*mat2.Matrix[0, 0] + mat1.Matrix[2, 1]*mat2.Matrix[1, 0] +
                                      mat1.Matrix[2, 2]*mat2.Matrix[2, 0];
            prodMatrix.Matrix[2, 1] = mat1.Matrix[2, 0]*mat2.Matrix[0, 1] + mat1.Matrix[2, 1]*mat2.Matrix[1, 1] +
                                      mat1.Matrix[2, 2]*mat2.Matrix[2, 1];
            prodMatrix.Matrix[2, 2] = mat1.Matrix[2, 0]*mat2.Matrix[0, 2] + mat1.Matrix[2, 1]*mat2.Matrix[1, 2] +
                                      mat1.Matrix[2, 2]*mat2.Matrix[2, 2];

            return prodMatrix;
        }

        /// <summary>
        /// All nine entries are assigned, so the result does not depend on what a new CMMatrix
        /// starts with.
        /// </summary>
        public static CMMatrix Identity()
        {
            CMMatrix mat = new CMMatrix();
            mat.Matrix[0, 1] =
                mat.Matrix[0, 2] =
                    mat.Matrix[1, 0] = mat.Matrix[1, 2] = mat.Matrix[2, 0] = mat.Matrix[2, 1] = 0.0;
            mat.Matrix[0, 0] =
                mat.Matrix[1, 1] = mat.Matrix[2, 2] = 1.0;
            return mat;
        }

        /// <summary>
        /// Extension method that builds a new matrix with [i,j] taken from [j,i]; m is left as it
        /// was.
        /// </summary>
        public static CMMatrix Transpose(this CMMatrix m)
        {
            CMMatrix transpose = new CMMatrix();
            transpose.Matrix[0, 0] = m.Matrix[0, 0];
            transpose.Matrix[1, 0] = m.Matrix[0, 1];
            transpose.Matrix[2, 0] = m.Matrix[0, 2];
            transpose.Matrix[0, 1] = m.Matrix[1, 0];
            transpose.Matrix[1, 1] = m.Matrix[1, 1];
            transpose.Matrix[2, 1] = m.Matrix[1, 2];
            transpose.Matrix[0, 2] = m.Matrix[2, 0];
            transpose.Matrix[1, 2] = m.Matrix[2, 1];
            transpose.Matrix[2, 2] = m.Matrix[2, 2];
            return transpose;
        }

        /// <summary>
        /// Matrix times column vector: each output component is one row of the matrix dotted with
        /// (X1, X2, X3).
        /// </summary>
        public static CMVector MultiplyVector(CMMatrix matrix, CMVector vector)
        {
            return new CMVector
            {
                X1 = matrix.Matrix[0, 0]*vector.X1 + matrix.Matrix[0, 1]*vector.X2 + matrix.Matrix[0, 2]*vector.X3,
                X2 = matrix.Matrix[1, 0]*vector.X1 + matrix.Matrix[1, 1]*vector.X2 + matrix.Matrix[1, 2]*vector.X3,
                X3 = matrix.Matrix[2, 0]*vector.X1 + matrix.Matrix[2, 1]*vector.X2 + matrix.Matrix[2, 2]*vector.X3
            };
        }

        /// <summary>
        /// Cofactor expansion along the first row. The middle term is written as m01*(m12*m20 -
        /// m10*m22), which folds the usual minus sign into the bracket. Example: the identity gives
        /// 1*(1*1-0)+0+0 = 1.
        /// </summary>
        public static double Determinant(CMMatrix matrix)
        {
            var det = matrix.Matrix[0, 0]*(matrix.Matrix[1, 1]*matrix.Matrix[2, 2] - matrix.Matrix[1, 2]*matrix.Matrix[2, 1])
                    + matrix.Matrix[0, 1]*(matrix.Matrix[1, 2]*matrix.Matrix[2, 0] - matrix.Matrix[1, 0]*matrix.Matrix[2, 2])
                    + matrix.Matrix[0, 2]*(matrix.Matrix[1, 0]*matrix.Matrix[2, 1] - matrix.Matrix[1, 1]*matrix.Matrix[2, 0]);
            return det;
        }


        /// <summary>
        /// Inverse computed as the adjugate divided by the determinant. Only an exact zero
        /// determinant is rejected, so a nearly singular matrix yields very large entries. For a
        /// zero determinant this overload returns Identity() and gives no other signal, unlike the
        /// bool Invert overload, which reports it.
        /// </summary>
        public static CMMatrix Invert(CMMatrix matrix)
        {
            CMMatrix invMatrix = new CMMatrix();
            double det = Determinant(matrix);
            if (Math.Abs(det) > 0.0)
            {
                // tempMat[i,j] holds the cofactor of entry [i,j]. The writes below read it
                // transposed, which turns the cofactor matrix into the adjugate.
                CMMatrix tempMat = new CMMatrix();

                tempMat.Matrix[0, 0] = matrix.Matrix[1, 1]*matrix.Matrix[2, 2] - matrix.Matrix[1, 2]*matrix.Matrix[2, 1];
                tempMat.Matrix[0, 1] = matrix.Matrix[1, 2]*matrix.Matrix[2, 0] - matrix.Matrix[1, 0]*matrix.Matrix[2, 2];
                tempMat.Matrix[0, 2] = matrix.Matrix[1, 0]*matrix.Matrix[2, 1] - matrix.Matrix[1, 1]*matrix.Matrix[2, 0];

                tempMat.Matrix[1, 0] = matrix.Matrix[0, 2]*matrix.Matrix[2, 1] - matrix.Matrix[0, 1]*matrix.Matrix[2, 2];
                tempMat.Matrix[1, 1] = matrix.Matrix[0, 0]*matrix.Matrix[2, 2] - matrix.Matrix[0, 2]*matrix.Matrix[2, 0];
                tempMat.Matrix[1, 2] = matrix.Matrix[0, 1]*matrix.Matrix[2, 0] - matrix.Matrix[0, 0]*matrix.Matrix[2, 1];

                tempMat.Matrix[2, 0] = matrix.Matrix[0, 1]*matrix.Matrix[1, 2] - matrix.Matrix[0, 2]*matrix.Matrix[1, 1];
                tempMat.Matrix[2, 1] = matrix.Matrix[0, 2]*matrix.Matrix[1, 0] - matrix.Matrix[0, 0]*matrix.Matrix[1, 2];
                tempMat.Matrix[2, 2] = matrix.Matrix[0, 0]*matrix.Matrix[1, 1] - matrix.Matrix[0, 1]*matrix.Matrix[1, 0];
                // Example: diag(2,4,5) has determinant 40 and diagonal cofactors 20, 10 and 8,
                // giving diag(0.5, 0.25, 0.2).
                double detReciprocal = 1.0/det;

                invMatrix.Matrix[0, 0] = tempMat.Matrix[0, 0]*detReciprocal;
                invMatrix.Matrix[0, 1] = tempMat.Matrix[1, 0]*detReciprocal;
                invMatrix.Matrix[0, 2] = tempMat.Matrix[2, 0]*detReciprocal;

                invMatrix.Matrix[1, 0] = tempMat.Matrix[0, 1]*detReciprocal;
                invMatrix.Matrix[1, 1] = tempMat.Matrix[1, 1]*detReciprocal;
                invMatrix.Matrix[1, 2] = tempMat.Matrix[2, 1]*detReciprocal;

                invMatrix.Matrix[2, 0] = tempMat.Matrix[0, 2]*detReciprocal;
                invMatrix.Matrix[2, 1] = tempMat.Matrix[1, 2]*detReciprocal;
                invMatrix.Matrix[2, 2] = tempMat.Matrix[2, 2]*detReciprocal;

                return invMatrix;
            }
            return Identity();
        }



        /// <summary>
        /// Scales vecA to unit length under the metric tensor mt. scalar is the quadratic form
        /// vecA·(mt·vecA), the squared length, and the vector is divided by its square root.
        /// Example: a squared length of 25 gives a scale of 0.2. A zero vector makes scalar 0 and
        /// the scale infinite, and a negative form gives NaN.
        /// </summary>
        public static CMVector NormalizeLatticeVector(CMVector vecA, CMMatrix mt)
        {
            CMVector lab = MultiplyVector(mt, vecA);
            double scalar = vecA.X*lab.X + vecA.Y*lab.Y + vecA.Z*lab.Z;
            return CMVectorMath.CopyWithScale(vecA, 1.0/Math.Sqrt(scalar));
        }

        /// <summary>
        /// Same as OrientationMatrixWithViewDirection with a view direction of (0,0,1), which that
        /// method negates to form the view axis.
        /// </summary>
        public static CMMatrix OrientationMatrixWithMetricTensor(CMMatrix metricTensor)
        {
            CMVector vOne = new CMVector(0.0, 0.0, 1.0);
            return OrientationMatrixWithViewDirection(metricTensor, vOne);
        }

        /// <summary>
        /// Builds a frame from the view direction. The view axis is the negated direction
        /// normalized under the metric tensor, a horizontal axis is chosen perpendicular to it, and
        /// the vertical axis is the lattice cross product of the two. The three axes become the
        /// columns of mo in the order vertical, horizontal, view, and the inverse of mo is
        /// returned. If mo is singular, Invert yields the identity.
        /// </summary>
        public static CMMatrix OrientationMatrixWithViewDirection(CMMatrix metricTensor, CMVector viewDirection)
        {
            CMVector viewDn = CMVectorMath.CopyWithScale(viewDirection, -1.0);
            viewDn = NormalizeLatticeVector(viewDn, metricTensor);
            CMVector prov = CMVectorMath.MultiplyMatrix(viewDn, metricTensor);
            CMVector horizVec = new CMVector();
            // Both branches give a vector whose plain component dot product with prov is zero:
            // (-Y)X + XY + 0 in the first and 0 + YZ - ZY in the second. The first form is near
            // zero when prov.X and prov.Y are both small, so when |prov.X| is at most 1e-05 the
            // second form is used instead; it is zero only if prov.Y and prov.Z are also small.
            // Example: prov = (0,0,1) takes the else branch and gives (0,1,0).
            if (Math.Abs(prov.X) > 1e-05)
            {
                horizVec.X = -prov.Y;
                horizVec.Y = prov.X;
                horizVec.Z = 0.0;
            }
            else
            {
                horizVec.X = 0.0;
                horizVec.Y = prov.Z;
                horizVec.Z = -prov.Y;
            }
            horizVec = NormalizeLatticeVector(horizVec, metricTensor);
            CMVector vertVec = new CMVector(CMVectorMath.LatticeVectorCrossProduct(viewDn, horizVec, metricTensor));

            CMMatrix mo = new CMMatrix();
            mo.Matrix[0, 0] = vertVec.X;
            mo.Matrix[0, 1] = horizVec.X;
            mo.Matrix[0, 2] = viewDn.X;
            mo.Matrix[1, 0] = vertVec.Y;
            mo.Matrix[1, 1] = horizVec.Y;
            mo.Matrix[1, 2] = viewDn.Y;
            mo.Matrix[2, 0] = vertVec.Z;
            mo.Matrix[2, 1] = horizVec.Z;
            mo.Matrix[2, 2] = viewDn.Z;

            return Invert(mo);
        }

        /// <summary>
        /// Like OrientationMatrixWithViewDirection, but the caller also fixes the vertical
        /// direction. When the view and vertical directions are parallel, their cross product
        /// cannot supply a horizontal axis, so the method falls back to the view-only frame.
        /// </summary>
        public static CMMatrix OrientationMatrixWithVertical(CMMatrix mt, CMVector viewDn, CMVector vertDn)
        {
            if (CMVectorMath.VectorsAreParallel(viewDn, vertDn))
                return OrientationMatrixWithViewDirection(mt, viewDn);

            CMVector viewVector = CMVectorMath.CopyWithScale(viewDn, -1.0);
            viewVector = NormalizeLatticeVector(viewVector, mt);
            CMVector vertVector = NormalizeLatticeVector(vertDn, mt);
            CMVector horizVector = CMVectorMath.LatticeVectorCrossProduct(viewVector, vertVector, mt);
            horizVector = NormalizeLatticeVector(horizVector, mt);
            // The vertical axis is rebuilt from the view and horizontal axes, so it ends up
            // perpendicular to both even when vertDn was not perpendicular to the view. It is then
            // negated before use.
            vertVector = CMVectorMath.LatticeVectorCrossProduct(viewVector, horizVector, mt);
            vertVector = CMVectorMath.CopyWithScale(vertVector, -1.0);

            CMMatrix reciprocalTransformation = new CMMatrix();

            // Columns here are ordered horizontal, vertical, view, unlike the vertical-first order
            // in OrientationMatrixWithViewDirection.
            for (int i = 0; i < 3; i++)
            {
                reciprocalTransformation.Matrix[i, 0] = horizVector[i];
                reciprocalTransformation.Matrix[i, 1] = vertVector[i];
                reciprocalTransformation.Matrix[i, 2] = viewVector[i];
            }

            CMMatrix transform = new CMMatrix();
            // Uses the bool overload and ignores its result. The out value replaces the matrix
            // assigned just above, so for a singular frame the method returns the matrix that
            // Invert created and never filled.
            Invert(reciprocalTransformation, out transform);

            return transform;
        }

        /// <summary>
        /// Adds vector[j] to every entry of column j and returns the sum as a new matrix; nothing
        /// is transposed. Example: the identity with (1,2,3) gives rows (2,2,3), (1,3,3) and
        /// (1,2,4).
        /// </summary>
        public static CMMatrix TransposeByVector(CMMatrix matrix, CMVector vector)
        {
            CMMatrix retMatrix = new CMMatrix();
            retMatrix.Matrix[0, 0] = matrix.Matrix[0, 0] + vector[0];
            retMatrix.Matrix[0, 1] = matrix.Matrix[0, 1] + vector[1];
            retMatrix.Matrix[0, 2] = matrix.Matrix[0, 2] + vector[2];

            retMatrix.Matrix[1, 0] = matrix.Matrix[1, 0] + vector[0];
            retMatrix.Matrix[1, 1] = matrix.Matrix[1, 1] + vector[1];
            retMatrix.Matrix[1, 2] = matrix.Matrix[1, 2] + vector[2];

            retMatrix.Matrix[2, 0] = matrix.Matrix[2, 0] + vector[0];
            retMatrix.Matrix[2, 1] = matrix.Matrix[2, 1] + vector[1];
            retMatrix.Matrix[2, 2] = matrix.Matrix[2, 2] + vector[2];
            return retMatrix;
        }

        /// <summary>
        /// Extension wrapper that creates a fresh result matrix and lets MatrixInvert fill it. When
        /// false is returned, invMat holds whatever a new CMMatrix starts with.
        /// </summary>
        public static bool Invert(this CMMatrix mat, out CMMatrix invMat)
        {
            invMat = new CMMatrix();
            return MatrixInvert(mat, ref invMat);
        }

        //
        // 3x3 matrix inverter - from Moo 2.3.1
        //
        public static bool MatrixInvert(CMMatrix mat, ref CMMatrix invMat)
        {
            // Writes the adjugate divided by the determinant into the caller's invMat.Matrix in
            // place. The determinant comes from CMVectorMath.Determinant rather than this class's
            // Determinant. The method returns false only for an exact zero determinant, and in
            // that case writes nothing into invMat.
            bool ret = true;
            double det = CMVectorMath.Determinant(mat);
            if (Math.Abs(det) > 0.0)
            {
                CMMatrix tempMat = new CMMatrix();

                tempMat.Matrix[0, 0] = mat.Matrix[1, 1]*mat.Matrix[2, 2] - mat.Matrix[1, 2]*mat.Matrix[2, 1];
                tempMat.Matrix[0, 1] = mat.Matrix[1, 2]*mat.Matrix[2, 0] - mat.Matrix[1, 0]*mat.Matrix[2, 2];
                tempMat.Matrix[0, 2] = mat.Matrix[1, 0]*mat.Matrix[2, 1] - mat.Matrix[1, 1]*mat.Matrix[2, 0];

                tempMat.Matrix[1, 0] = mat.Matrix[0, 2]*mat.Matrix[2, 1] - mat.Matrix[0, 1]*mat.Matrix[2, 2];
                tempMat.Matrix[1, 1] = mat.Matrix[0, 0]*mat.Matrix[2, 2] - mat.Matrix[0, 2]*mat.Matrix[2, 0];
                tempMat.Matrix[1, 2] = mat.Matrix[0, 1]*mat.Matrix[2, 0] - mat.Matrix[0, 0]*mat.Matrix[2, 1];

                tempMat.Matrix[2, 0] = mat.Matrix[0, 1]*mat.Matrix[1, 2] - mat.Matrix[0, 2]*mat.Matrix[1, 1];
                tempMat.Matrix[2, 1] = mat.Matrix[0, 2]*mat.Matrix[1, 0] - mat.Matrix[0, 0]*mat.Matrix[1, 2];
                tempMat.Matrix[2, 2] = mat.Matrix[0, 0]*mat.Matrix[1, 1] - mat.Matrix[0, 1]*mat.Matrix[1, 0];
                double detReciprocal = 1.0/det;

                invMat.Matrix[0, 0] = tempMat.Matrix[0, 0]*detReciprocal;
                invMat.Matrix[0, 1] = tempMat.Matrix[1, 0]*detReciprocal;
                invMat.Matrix[0, 2] = tempMat.Matrix[2, 0]*detReciprocal;

                invMat.Matrix[1, 0] = tempMat.Matrix[0, 1]*detReciprocal;
                invMat.Matrix[1, 1] = tempMat.Matrix[1, 1]*detReciprocal;
                invMat.Matrix[1, 2] = tempMat.Matrix[2, 1]*detReciprocal;

                invMat.Matrix[2, 0] = tempMat.Matrix[0, 2]*detReciprocal;
                invMat.Matrix[2, 1] = tempMat.Matrix[1, 2]*detReciprocal;
                invMat.Matrix[2, 2] = tempMat.Matrix[2, 2]*detReciprocal;
            }
            else
                ret = false;
            return ret;
        }

        /// <summary>
        /// A matrix counts as empty when the sum of the absolute values of its nine entries is
        /// under 1e-05, not only when every entry is zero. Example: nine entries of 1e-06 sum to
        /// 9e-06 and count as empty; nine entries of 2e-06 sum to 1.8e-05 and do not.
        /// </summary>
        public static bool IsEmpty(this CMMatrix mat)
        {
            return Math.Abs(mat.Matrix[0, 0]) + Math.Abs(mat.Matrix[0, 1]) + Math.Abs(mat.Matrix[0, 2]) 
                + Math.Abs(mat.Matrix[1, 0]) + Math.Abs(mat.Matrix[1, 1]) + Math.Abs(mat.Matrix[1, 2])
                + Math.Abs(mat.Matrix[2, 0]) + Math.Abs(mat.Matrix[2, 1]) + Math.Abs(mat.Matrix[2, 2]) < 1e-05;
        }

        /// <summary>
        /// Exact double comparison with no tolerance. Results of separate floating-point
        /// calculations can differ in the last bit and compare unequal, and an entry holding NaN
        /// never matches.
        /// </summary>
        public static bool AreEqual(CMMatrix mat1, CMMatrix mat2)
        {
            if (mat2.Matrix[0, 0] != mat1.Matrix[0, 0]) return false;
            if (mat2.Matrix[0, 1] != mat1.Matrix[0, 1]) return false;
            if (mat2.Matrix[0, 2] != mat1.Matrix[0, 2]) return false;
            if (mat2.Matrix[1, 0] != mat1.Matrix[1, 0]) return false;
            if (mat2.Matrix[1, 1] != mat1.Matrix[1, 1]) return false;
            if (mat2.Matrix[1, 2] != mat1.Matrix[1, 2]) return false;
            if (mat2.Matrix[2, 0] != mat1.Matrix[2, 0]) return false;
            if (mat2.Matrix[2, 1] != mat1.Matrix[2, 1]) return false;
            if (mat2.Matrix[2, 2] != mat1.Matrix[2, 2]) return false;
            return true;
        }

        /// <summary>
        /// Builds a symmetric matrix: m1, m2 and m3 go on the diagonal, m4 fills [1,2] and [2,1],
        /// m5 fills [0,2] and [2,0], and m6 fills [0,1] and [1,0]. Writes go through the CMMatrix
        /// indexer rather than through Matrix.
        /// </summary>
        public static CMMatrix CMTensorFromComponents(double m1, double m2, double m3, double m4, double m5, double m6)
        {
            CMMatrix gt = new CMMatrix();
            gt[0, 0] = m1;
            gt[1, 1] = m2;
            gt[2, 2] = m3;
            gt[1, 2] = gt[2, 1] = m4;
            gt[0, 2] = gt[2, 0] = m5;
            gt[0, 1] = gt[1, 0] = m6;
            return gt;
        }

        //
        // Fractional to Cartesian coordinates - orthogonal coordinate system
        // from Moo 2.3.21
        //
        // Returns a reciprocal space transformation based on the unit cell parameters. If needed
        // to transpose a reciprocal space vector for visualization and you do not have a starting
        // ortho transformation, you can make one with this method. FractionalToOrtho and 
        // TransformRecipToOrtho are the same algorithm if you have the real space unit cell
        // parameters.
        //
        public static CMMatrix TransformRecipToOrtho(double aStar, double bStar, double cStar, double alphaDeg, double betaDeg, double gammaDeg)
        {
            double alpha = alphaDeg*CMMath.DegToRad;
            double beta = betaDeg*CMMath.DegToRad;
            double gamma = gammaDeg*CMMath.DegToRad;
            // Both derived cosines use the relation (cos a·cos b - cos c)/(sin a·sin b). An input
            // angle of 0 makes the denominator zero, and one near 180 degrees makes it near zero.
            double cosBeta = (Math.Cos(alpha)*Math.Cos(beta) - Math.Cos(gamma))/(Math.Sin(alpha)*Math.Sin(beta));
            double cosGamma = (Math.Cos(alpha)*Math.Cos(gamma) - Math.Cos(beta))/(Math.Sin(alpha)*Math.Sin(gamma));

            // Sin(Acos(x)) equals sqrt(1 - x*x) for x in [-1,1] and is NaN outside that range. The
            // matrix is upper triangular. Example: with all angles at 90, both derived cosines are
            // about 0, giving aStar, bStar and cStar on the diagonal, with [1,2] left at a
            // rounding-sized value.
            CMMatrix transform = new CMMatrix
            {
                [0, 0] = aStar, [0, 1] = bStar*cosBeta, [0, 2] = cStar*cosGamma,
                [1, 0] = 0.0, [1, 1] = bStar*Math.Sin(Math.Acos(cosBeta)), [1, 2] = -cStar*Math.Sin(Math.Acos(cosGamma))*Math.Cos(alpha),
                [2, 0] = 0.0, [2, 1] = 0.0, [2, 2] = cStar*Math.Sin(Math.Acos(cosGamma))*Math.Sin(alpha)
            };

            return transform;
        }

        //
        //  Convert fractional to orthogonal, real space...  Moo eq. 2.3.21
        //  Can also be used for converting reciprocal space coordinates if input with reciprocal space unit
        //  cells lengths and angles. Not strictly correct mathematically, but gets the job done. 
        //
        public static CMMatrix TransformDirectToOrtho(double a, double b, double c, double alphaDeg, double betaDeg, double gammaDeg)
        {
            double alpha = alphaDeg*CMMath.DegToRad;
            double beta = betaDeg*CMMath.DegToRad;
            double gamma = gammaDeg*CMMath.DegToRad;
            // Same derived cosine as in TransformRecipToOrtho.
            double cosBeta = (Math.Cos(alpha)*Math.Cos(beta) - Math.Cos(gamma))/(Math.Sin(alpha)*Math.Sin(beta));
            // Lower triangular, with c alone in [2,2]. Example: with all angles at 90, the
            // diagonal holds a, b and c, and the entries below it are rounding-sized rather than
            // exactly zero.
            CMMatrix transform = new CMMatrix
            {
                [0, 0] = a*Math.Sin(beta)*Math.Sin(Math.Acos(cosBeta)), [0, 1] = 0.0, [0, 2] = 0.0,
                [1, 0] = -a*Math.Sin(beta)*cosBeta, [1, 1] = b*Math.Sin(alpha), [1, 2] = 0.0,
                [2, 0] = a*Math.Cos(beta), [2, 1] = b*Math.Cos(alpha), [2, 2] = c
            };

            return transform;
        }

        /// <summary>
        /// Same row-by-column product as MultiplyMatrix, applied to CMIntMatrix entries.
        /// </summary>
        public static CMIntMatrix MultiplyIntMatrix(CMIntMatrix mat1, CMIntMatrix mat2)
        {
            CMIntMatrix prodMatrix = new CMIntMatrix();
            prodMatrix.Matrix[0, 0] = mat1.Matrix[0, 0] * mat2.Matrix[0, 0] + mat1.Matrix[0, 1] * mat2.Matrix[1, 0] +
                                      mat1.Matrix[0, 2] * mat2.Matrix[2, 0];
            prodMatrix.Matrix[0, 1] = mat1.Matrix[0, 0] * mat2.Matrix[0, 1] + mat1.Matrix[0, 1] * mat2.Matrix[1, 1] +
                                      mat1.Matrix[0, 2] * mat2.Matrix[2, 1];
            prodMatrix.Matrix[0, 2] = mat1.Matrix[0, 0] * mat2.Matrix[0, 2] + mat1.Matrix[0, 1] * mat2.Matrix[1, 2] +
                                      mat1.Matrix[0, 2] * mat2.Matrix[2, 2];

            prodMatrix.Matrix[1, 0] = mat1.Matrix[1, 0] * mat2.Matrix[0, 0] + mat1.Matrix[1, 1] * mat2.Matrix[1, 0] +
                                      mat1.Matrix[1, 2] * mat2.Matrix[2, 0];
            prodMatrix.Matrix[1, 1] = mat1.Matrix[1, 0] * mat2.Matrix[0, 1] + mat1.Matrix[1, 1] * mat2.Matrix[1, 1] +
                                      mat1.Matrix[1, 2] * mat2.Matrix[2, 1];
            prodMatrix.Matrix[1, 2] = mat1.Matrix[1, 0] * mat2.Matrix[0, 2] + mat1.Matrix[1, 1] * mat2.Matrix[1, 2] +
                                      mat1.Matrix[1, 2] * mat2.Matrix[2, 2];

            prodMatrix.Matrix[2, 0] = mat1.Matrix[2, 0] * mat2.Matrix[0, 0] + mat1.Matrix[2, 1] * mat2.Matrix[1, 0] +
                                      mat1.Matrix[2, 2] * mat2.Matrix[2, 0];
            prodMatrix.Matrix[2, 1] = mat1.Matrix[2, 0] * mat2.Matrix[0, 1] + mat1.Matrix[2, 1] * mat2.Matrix[1, 1] +
                                      mat1.Matrix[2, 2] * mat2.Matrix[2, 1];
            prodMatrix.Matrix[2, 2] = mat1.Matrix[2, 0] * mat2.Matrix[0, 2] + mat1.Matrix[2, 1] * mat2.Matrix[1, 2] +
                                      mat1.Matrix[2, 2] * mat2.Matrix[2, 2];

            return prodMatrix;
        }
    }
}
