/*
 * Checks the lattice geometry, axis-subdivision, matrix and vector helpers against hand-worked
 * values, mostly with a precision argument to absorb floating-point error. Two shared metric
 * tensors, Hexagonal and Cubic, are built once and only read, so the tests do not depend on each
 * other or on the order they run in. Vector results are often compared through ToString, which
 * ties those tests to its three-decimal, comma-and-space format.
 */
using CymeTec;
using Xunit;

namespace CymeTec.Tests
{
    public class VectorMathTests
    {
        // a = b = 1, c = 2, gamma = 120 degrees
        private static readonly CMMatrix Hexagonal = CMMatrixMath.CMTensorFromComponents(1, 1, 4, 0, 0, -0.5);
        // a = b = c = 2
        private static readonly CMMatrix Cubic = CMMatrixMath.CMTensorFromComponents(4, 4, 4, 0, 0, 0);

        [Fact]
        public void LatticeGeometryOfCubicAndHexagonalCells()
        {
            // The cubic metric is 4 on the diagonal, so [100] has length 2, [110] length 2√2, and
            // their product is 4. That gives cos = 4 / (2 · 2√2) = 1/√2, or 45 degrees, and [111]
            // has squared length 12, hence 2√3.
            Assert.Equal(45.0, CMVectorMath.LatticeVectorsIncludedAngle(new CMVector(1, 0, 0), new CMVector(1, 1, 0), Cubic), 6);
            Assert.Equal(2.0 * System.Math.Sqrt(3), CMVectorMath.LatticeVectorMagnitude(new CMVector(1, 1, 1), Cubic), 9);

            // With a = b = 1, the off-diagonal −0.5 is the dot product of [100] and [010], so the
            // cosine is −0.5 and the angle is 120 degrees. The zero terms leave [001] at right
            // angles, with length √4 = 2.
            Assert.Equal(120.0, CMVectorMath.LatticeVectorsIncludedAngle(new CMVector(1, 0, 0), new CMVector(0, 1, 0), Hexagonal), 6);
            Assert.Equal(90.0, CMVectorMath.LatticeVectorsIncludedAngle(new CMVector(1, 0, 0), new CMVector(0, 0, 1), Hexagonal), 6);
            Assert.Equal(2.0, CMVectorMath.LatticeVectorMagnitude(new CMVector(0, 0, 1), Hexagonal), 9);
            // Planes are measured in the reciprocal cell, where the angle between (100) and (010)
            // is the supplement of gamma, 60 degrees, while the c direction stays perpendicular.
            Assert.Equal(60.0, CMVectorMath.LatticePlanesIncludedAngle(new CMVector(1, 0, 0), new CMVector(0, 1, 0), Hexagonal), 6);
            Assert.Equal(90.0, CMVectorMath.LatticePlanesIncludedAngle(new CMVector(1, 0, 0), new CMVector(0, 0, 1), Hexagonal), 6);
        }

        [Fact]
        public void AxisSubdivisionsDivideTheLengthExactly()
        {
            // 0.1 gives exactly 100 pixels on 3 units at 1000 pixels a unit.
            Assert.Equal(0.1, AxisUtilities.SubDivide(3, 1000, 100));
            Assert.Equal(10.0, AxisUtilities.SubDivide(30, 4, 50));
            // Only this case uses a tolerance of 12 places, because 0.6 has no exact binary form;
            // the first two are compared exactly.
            Assert.Equal(0.1, AxisUtilities.SubDivide(0.6, 1000, 100), 12);
        }

        [Fact]
        public void AxisAlignedSegmentsAndTheZeroVector()
        {
            // B - A is zero in Y and Z, so only X gives the fraction along the segment.
            CMVector a = new CMVector(0, 0, 0);
            CMVector b = new CMVector(2, 0, 0);
            Assert.True(CMVectorMath.PointLiesInLineSegment(new CMVector(1, 0, 0), a, b));
            // (1, 1, 0) has the right X fraction but lies off the line in Y, so it is rejected.
            Assert.False(CMVectorMath.PointLiesInLineSegment(new CMVector(1, 1, 0), a, b));
            // MakeRationalIndices leaves the zero vector at zero rather than failing.
            Assert.Equal("0.000, 0.000, 0.000", CMVectorMath.MakeRationalIndices(a).ToString());
        }

        [Fact]
        public void LatticeVectorFromPlaneIsNormalToThePlane()
        {
            // The (110) normal of a hexagonal cell lies along [110]; the sign makes h*u + k*v + l*w positive.
            CMVector v = CMVectorMath.LatticeVectorFromPlane(new CMVector(1, 1, 0), Hexagonal);
            Assert.True(v.U > 0);
            Assert.Equal(v.U, v.V, 9);
            Assert.Equal(0.0, v.W, 9);
            // Reversing the indices reverses the result, so CMLatticeVectorFromHKL(−1, −1, 0)
            // matches −v within 1e-9.
            CMVector w = CMVectorMath.CMLatticeVectorFromHKL(-1, -1, 0, Hexagonal);
            Assert.True(CMVectorMath.AreWithinTolerance(w, new CMVector(-v.U, -v.V, 0), 1e-9));
        }

        [Fact]
        public void CrossProductAndDifference()
        {
            CMVector a = new CMVector(1, 2, 3);
            CMVector b = new CMVector(4, 5, 6);
            // The * operator is the cross product, not a dot product: (2·6 − 3·5, 3·4 − 1·6, 1·5 −
            // 2·4) = (−3, 6, −3), and it agrees with Cross.
            Assert.Equal("-3.000, 6.000, -3.000", (a * b).ToString());
            Assert.Equal("-3.000, -3.000, -3.000", (a - b).ToString());
            Assert.True((a * b).AreEqual(a.Cross(b)));
            Assert.Equal("0.000, 0.000, 1.000", (new CMVector(1, 0, 0) * new CMVector(0, 1, 0)).ToString());

            // CMIntVector has the same operators, and their results are wrapped in a new
            // CMIntVector before comparison.
            CMIntVector i = new CMIntVector(1, 0, 0);
            CMIntVector j = new CMIntVector(0, 1, 0);
            Assert.True(new CMIntVector(i * j).AreEqual(new CMIntVector(0, 0, 1)));
            Assert.True(new CMIntVector(i - j).AreEqual(new CMIntVector(1, -1, 0)));
        }

        [Fact]
        public void AliasNamesReadTheSameComponents()
        {
            CMVector v = new CMVector(1, 2, 3);
            // X1..X3, H/K/L, U/V/W, X/Y/Z and the indexer all read and write the same three
            // components. Setting K therefore shows in Y, writing index 2 shows in W, and index 3
            // throws.
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, new[] { v.X1, v.X2, v.X3 });
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, new[] { v.H, v.K, v.L });
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, new[] { v.U, v.V, v.W });
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, new[] { v[0], v[1], v[2] });
            v.K = 7;
            v[2] = 8;
            Assert.Equal(7.0, v.Y);
            Assert.Equal(8.0, v.W);
            Assert.Throws<System.IndexOutOfRangeException>(() => v[3]);
        }

        [Fact]
        public void ClonesAreIndependent()
        {
            // Each Clone must copy the components, so edits to the copy leave the original
            // unchanged; the matrix Clone results need a cast back to their type.
            CMVector v = new CMVector(1, 2, 3);
            CMVector vc = v.Clone();
            vc.X = 9;
            Assert.Equal(1.0, v.X);

            CMIntVector iv = new CMIntVector(1, 2, 3);
            CMIntVector ic = iv.Clone();
            ic.Z = 9;
            Assert.Equal(3, iv.Z);

            CMMatrix m = CMMatrixMath.Identity();
            CMMatrix mc = (CMMatrix)m.Clone();
            mc[1, 1] = 5;
            Assert.Equal(1.0, m[1, 1]);
            Assert.Equal(5.0, mc[1, 1]);

            CMIntMatrix im = new CMIntMatrix();
            im[0, 0] = 2;
            CMIntMatrix imc = (CMIntMatrix)im.Clone();
            imc[0, 0] = 3;
            Assert.Equal(2, im[0, 0]);
        }

        [Fact]
        public void InvertAndDeterminant()
        {
            // Expanding along the first row gives 2·(3·4 − 1·0) − 1·(0·4 − 1·1) = 24 + 1 = 25, and
            // both the static and the instance Determinant must agree.
            CMMatrix m = new CMMatrix(2, 1, 0, 0, 3, 1, 1, 0, 4);
            Assert.Equal(25.0, CMMatrixMath.Determinant(m), 9);
            Assert.Equal(25.0, m.Determinant(), 9);

            CMMatrix inv = CMMatrixMath.Invert(m);
            Assert.True(CMMatrixMath.AreEqual(CMMatrixMath.Identity(), CMMatrixMath.MultiplyMatrix(m, inv)));
            Assert.True(m.Invert(out CMMatrix inv2));
            Assert.True(CMMatrixMath.AreEqual(inv, inv2));

            // The second row is twice the first, so the determinant is zero. The instance Invert
            // returns false, while the static Invert returns the identity instead of throwing.
            CMMatrix singular = new CMMatrix(1, 2, 3, 2, 4, 6, 0, 0, 1);
            Assert.False(singular.Invert(out CMMatrix none));
            Assert.True(CMMatrixMath.AreEqual(CMMatrixMath.Identity(), CMMatrixMath.Invert(singular)));
        }

        [Fact]
        public void MultiplyVectorAndMultiplyMatrixTreatTheVectorAsAColumn()
        {
            CMMatrix m = new CMMatrix(1, 2, 3, 4, 5, 6, 7, 8, 9);
            CMVector v = new CMVector(1, 0, -1);
            // Each component is a row of m dotted with (1, 0, −1), e.g. 1 − 3 = −2, and
            // v.MultiplyMatrix(m) gives the same. With the transpose the columns are used instead,
            // e.g. 1 − 7 = −6.
            Assert.Equal("-2.000, -2.000, -2.000", CMMatrixMath.MultiplyVector(m, v).ToString());
            Assert.Equal("-2.000, -2.000, -2.000", v.MultiplyMatrix(m).ToString());
            Assert.Equal("-6.000, -6.000, -6.000", CMMatrixMath.MultiplyVector(m.Transpose(), v).ToString());
        }
    }
}
