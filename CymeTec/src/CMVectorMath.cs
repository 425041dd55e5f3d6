using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CymeTec.Internal;

namespace CymeTec
{
	/// <summary>
	/// Methods for performing math operations on vectors and matrices.
	/// </summary>
	public static class CMVectorMath
	{
		/// <summary>
		/// Calculates the area of a triangle formed by three vector points.
		/// </summary>
		/// <param name="A">Point A</param>
		/// <param name="B">Point B</param>
		/// <param name="C">Point C</param>
		/// <returns>Area of triangle</returns>
		public static double TriangleArea(CMVector A, CMVector B, CMVector C)
		{
			double a = VectorDistance(A, B);
			double b = VectorDistance(B, C);
			double c = VectorDistance(C, A);

			// Heron's formula: s is the semi-perimeter. For sides 3, 4, 5, s = 6 and the area is
			// sqrt(6*3*2*1) = 6. For collinear points the product is zero, and rounding can push
			// it slightly negative, so it is floored at zero.
			double s = 0.5 * (a + b + c);
			return Math.Sqrt(Math.Max(0.0, s * (s - a) * (s - b) * (s - c)));
		}

		/// <summary>
		/// Calculates the normal vector of a plane defined by three vector points.
		/// </summary>
		/// <param name="A">Point A</param>
		/// <param name="B">Point B</param>
		/// <param name="C">Point C</param>
		/// <returns>PlaneNormal vector, normalized</returns>
		public static CMVector PlaneNormal(CMVector A, CMVector B, CMVector C)
		{
			// Both edges start at B. The normal's direction follows from the A, B, C order, so
			// swapping A and C flips its sign.
			CMVector BA = SubtractVector(A, B);
			CMVector BC = SubtractVector(C, B);
			CMVector PN = Cross(BA, BC);
			// Collinear or coincident points give a zero cross product. Normalize then returns
			// (1,1,1), not a unit normal.
			return Normalize(PN);
		}

		/// <summary>
		/// Determines whether a point P lies in the line segment defined by vector points A and B.
		/// </summary>
		/// <param name="P"></param>
		/// <param name="A"></param>
		/// <param name="B"></param>
		/// <returns>True is P lies within or on the line</returns>
		public static bool PointLiesInLineSegment(CMVector P, CMVector A, CMVector B)
		{
			CMVector AB = SubtractVector(B, A);
			CMVector PA = SubtractVector(P, A);

			// This divides component by component, giving the fraction of AB that P sits at along
			// each axis. An axis along which AB does not move says nothing of the fraction: P must
			// not move along it either, and it takes the fraction of an axis that does. Otherwise
			// it is NaN, which passes the range test but fails the equality test.
			CMVector inv = Divide(PA, AB);
			double fraction = (AB.X != 0) ? inv.X : (AB.Y != 0) ? inv.Y : inv.Z;
			if (AB.X == 0) inv.X = (PA.X == 0) ? fraction : double.NaN;
			if (AB.Y == 0) inv.Y = (PA.Y == 0) ? fraction : double.NaN;
			if (AB.Z == 0) inv.Z = (PA.Z == 0) ? fraction : double.NaN;
			if (inv.X < 0 || inv.X > 1 || inv.Y < 0 || inv.Y > 1 || inv.Z < 0 || inv.Z > 1)
				return false;

			// All three fractions must agree within 1e-5 for P to lie on the line through A and B.
			// For example, A=(0,0,0), B=(2,4,6) and P=(1,2,3) give (0.5,0.5,0.5).
			if (Math.Abs(inv.X - inv.Y) < 0.00001 && Math.Abs(inv.X - inv.Z) < 0.00001)
				return true;
			return false;
		}

		/// <summary>
		/// Determines whether a point P lies in the triangle defined by vector points A, B and C;
		/// </summary>
		/// <param name="P"></param>
		/// <param name="A"></param>
		/// <param name="B"></param>
		/// <param name="C"></param>
		/// <returns>True if P lies in or on the triangle</returns>
		public static bool PointLiesInTriangle(CMVector P, CMVector A, CMVector B, CMVector C)
		{
			// For efficiency, before we begin:
			if (P.X < Math.Min(Math.Min(A.X, B.X), C.X) || P.Y < Math.Min(Math.Min(A.Y, B.Y), C.Y) ||
			    P.Z < Math.Min(Math.Min(A.Z, B.Z), C.Z))
				return false;
			// This bounding-box rejection is exact for points inside the triangle's plane, because
			// any point of a triangle lies within the box of its vertices.
			if (P.X > Math.Max(Math.Max(A.X, B.X), C.X) || P.Y > Math.Max(Math.Max(A.Y, B.Y), C.Y) ||
				P.Z > Math.Max(Math.Max(A.Z, B.Z), C.Z))
				return false;

			// 1st side
			CMVector AB = SubtractVector(B, A);
			CMVector BC = SubtractVector(C, B);
			CMVector CA = SubtractVector(A, C);

			CMVector AP = SubtractVector(P, A);
			CMVector BP = SubtractVector(P, B);
			CMVector CP = SubtractVector(P, C);

			// Each cross product is the normal of the sub-triangle formed by one edge and P. A
			// near-zero normal means P is collinear with that edge, so the segment test decides
			// the result instead.
			CMVector v1 = Cross(AB, AP);
			if (v1.Magnitude() < 0.00001)
				return PointLiesInLineSegment(P, A, B);

			CMVector v2 = Cross(BC, BP);
			if (v2.Magnitude() < 0.00001)
				return PointLiesInLineSegment(P, B, C);

			CMVector v3 = Cross(CA, CP);
			if (v3.Magnitude() < 0.00001)
				return PointLiesInLineSegment(P, C, A);

			double d1 = Dot(v1, v2);
			double d2 = Dot(v2, v3);
			double d3 = Dot(v3, v1);
			// P is inside when the three edge normals all point the same way, meaning P lies on
			// the same side of every edge. P must also be coplanar with the triangle; that is not
			// checked beyond the bounding box.
			if ((Math.Sign(d1) == Math.Sign(d2)) && (Math.Sign(d3) == Math.Sign(d1)))
				return true;
			return false;		
		}


		#region --- 2D Methods ---

		/// <summary>
		/// Determines whether a point P lies within a triangle defined by vector points A, B and C
		/// </summary>
		/// <param name="P"></param>
		/// <param name="A"></param>
		/// <param name="B"></param>
		/// <param name="C"></param>
		/// <returns></returns>
		public static bool PointLiesInTriangle(Point P, Point A, Point B, Point C)
		{
			// This is the signed area, positive when A, B and C run counter-clockwise. A
			// degenerate triangle gives zero, and then s and t become Infinity or NaN.
			double area = 0.5 * (-B.Y * C.X + A.Y * (-B.X + C.X) + A.X * (B.Y - C.Y) + B.X * C.Y);

			// s and t are the barycentric weights of P relative to C and B, with A's weight being
			// 1-s-t. The strict > 0 tests leave points on an edge outside.
			double s = 1 / (2 * area) *
				(A.Y * C.X - A.X * C.Y + (C.Y - A.Y) * P.X + (A.X - C.X) * P.Y);

			double t = 1 / (2 * area) *
			    (A.X * B.Y - A.Y * B.X + (A.Y - B.Y) * P.X + (B.X - A.X) * P.Y);

			return (s > 0 && t > 0 && 1 - s - t > 0);
		}

		/// <summary>
		/// Even-odd ray-casting test: a horizontal ray from the point toggles the result at each
		/// edge it crosses. j trails i so that every edge, including last-to-first, is visited
		/// once.
		/// </summary>
		public static bool PolygonContainsPoint(Point[] points, Point point)
		{
			bool result = false;

			int j = points.Length - 1;
			for (int i = 0; i < points.Length; i++)
			{
				// The first condition requires the edge to straddle point.Y. This also keeps the
				// divisor (points[j].Y - points[i].Y) nonzero in the second condition.
				if ((points[i].Y > point.Y) != (points[j].Y > point.Y) &&
					(point.X < (points[j].X - points[i].X) * (point.Y - points[i].Y) / (points[j].Y - points[i].Y) + points[i].X))
				{
					result = !result;
				}
				j = i;
			}
			return result;
		}

		/// <summary>
		/// Sorts a list of vector points that lie on a polygon counterclockwise.
		/// </summary>
		/// <param name="polygon">List of points representing a polygon</param>
		/// <returns></returns>
		public static List<Point> SortPointsInPolygon(List<System.Windows.Point> polygon)
		{
			Point centroid = new Point(0.0, 0.0);
			foreach (Point p in polygon)
			{
				centroid.X += p.X;
				centroid.Y += p.Y;
			}

			// An empty list divides by zero here, giving a NaN centroid.
			centroid.X /= polygon.Count;
			centroid.Y /= polygon.Count;

			// Points are ordered by bearing around the centroid, from 0 to 360 degrees. That is
			// counter-clockwise when Y points up, and clockwise on a screen where Y points down.
			// Points at the centroid get bearing 0 and sort first.
			List<System.Windows.Point> sorted = polygon.OrderBy(p => _Bearing(new CMVector(p.X - centroid.X, p.Y - centroid.Y, 0.0))).ToList();
			return sorted;
		}

		/// <summary>
		/// Calculates the bearing for a vector.
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		public static double _Bearing(CMVector v)
		{
			// Only the in-plane part is used. Z is cleared before normalising so the bearing
			// ignores elevation.
			CMVector v1 = new CMVector(v.X, v.Y, v.Z);
			v1.Z = 0.0;
			v1 = Normalize(v1);
			double b = 0.0;
			// Normalize returns (1,1,1) for a zero vector, which still passes this check. So the
			// zero vector's bearing comes from that placeholder, not 0.
			if (v1.Magnitude() > 0.01)
			{
				// Acos gives 0 to 180 degrees. Negative Y maps to the other half, so (0,-1) gives
				// 270.
				b = CMMath.RadToDeg * Math.Acos(v1.X);
				if (v1.Y < 0.0)
					b = 360.0 - b;
			}
			return b;
		}

		#endregion	// 2D Methods


		/// <summary>
		/// Determines whether 3 vectors are colinear, within a tolerance.
		/// </summary>
		/// <param name="A"></param>
		/// <param name="B"></param>
		/// <param name="C"></param>
		/// <returns></returns>
		public static bool PointsAreColinear(CMVector A, CMVector B, CMVector C)
		{
			// Comparing directions AB and BC treats coincident points as colinear, because
			// VectorsAreParallel returns true for near-zero vectors.
			CMVector AB = SubtractVector(B, A);
			CMVector BC = SubtractVector(C, B);
			return VectorsAreParallel(AB, BC);
		}

		/// <summary>
		/// Determines whether two vectors are parallel, within a tolerance.
		/// </summary>
		/// <param name="vecA"></param>
		/// <param name="vecB"></param>
		/// <returns></returns>
		public static bool VectorsAreParallel(CMVector vecA, CMVector vecB)
		{
			// A near-zero vector (length below 1e-3) counts as parallel to anything.
			if (vecA.IsEmpty() || vecB.IsEmpty())
				return true;

			CMVector A = vecA.Normalize();
			CMVector B = vecB.Normalize();
			CMVector difference = SubtractVector(A, B);
			// This is the L1 distance between the unit vectors. The threshold 0.01 allows an angle
			// of roughly half a degree.
			double factor = Math.Abs(difference.X) + Math.Abs(difference.Y) + Math.Abs(difference.Z);

			// Check if vectors are anti-parallel, if not so far from parallel
			if (factor > 0.01)
			{
				// If A is close to -B, their sum is near zero, so anti-parallel vectors also count
				// as parallel.
				difference = A.Add(B);
				factor = Math.Abs(difference.X) + Math.Abs(difference.Y) + Math.Abs(difference.Z);
			}
			if (Math.Abs(factor) < 0.01)
				return true;
			return false;
		}

		/// <summary>
		/// Calculates the distance from a point to a plane.
		/// </summary>
		/// <param name="point"></param>
		/// <param name="pointOnPlane"></param>
		/// <param name="planeNorm"></param>
		/// <returns></returns>
		public static double DistanceFromPointToPlane(CMVector point, CMVector pointOnPlane, CMVector planeNorm)
		{
			// The sign is positive when the point lies behind the normal, since the vector runs
			// from point to plane. It equals the true distance only if planeNorm has unit length.
			return Dot(SubtractVector(pointOnPlane, point), planeNorm);
		}

		/// <summary>
		/// Determines the best-fit line through a list of vectors.
		/// </summary>
		/// <param name="pts"></param>
		/// <param name="sumOfSquares"></param>
		/// <returns></returns>
		public static CMVector BestFitLineThroughPoints(List<CMVector> pts, ref double sumOfSquares)
		{
			// With fewer than 3 points this returns a zero vector and leaves sumOfSquares
			// unchanged.
			CMVector assocV = new CMVector();
			if (pts.Count < 3)
				return assocV;

			CMVector centroid = CentroidForPoints(pts);
			CMMatrix PM = new CMMatrix();

			foreach (CMVector p in pts)
			{
				CMVector temp = SubtractVector(p, centroid);
				// This builds the inertia tensor of the centred points. Its smallest eigenvalue's
				// eigenvector is the axis the points spread along, and that eigenvalue is the sum
				// of squared distances to the line.
				PM[0, 0] += (temp.Y * temp.Y + temp.Z * temp.Z);
				PM[0, 1] -= (temp.X * temp.Y);
				PM[0, 2] -= (temp.X * temp.Z);
				PM[1, 0] -= (temp.X * temp.Y);
				PM[1, 1] += (temp.X * temp.X + temp.Z * temp.Z);
				PM[1, 2] -= (temp.Y * temp.Z);
				PM[2, 0] -= (temp.X * temp.Z);
				PM[2, 1] -= (temp.Y * temp.Z);
				PM[2, 2] += (temp.X * temp.X + temp.Y * temp.Y);
			}

			double[] eigenValues = new double[3];
			double[,] eigenVectors = new double[3, 3];

			DiagonalizeTensor(PM.Matrix, eigenValues, eigenVectors);


			double saInit = 9.99e99;
			int index = 0;
			for (int i = 0; i < 3; i++)
			{
				if (eigenValues[i] < saInit)
				{
					saInit = eigenValues[i];
					index = i;
				}
			}

			// Eigenvectors are stored in columns, so index selects a column.
			assocV.X = eigenVectors[0, index];
			assocV.Y = eigenVectors[1, index];
			assocV.Z = eigenVectors[2, index];
			sumOfSquares = Math.Abs(eigenValues[index]);
			return assocV;
		}

		/// <summary>
		/// Calculates the best-fit plane through a list of vectors.
		/// </summary>
		/// <param name="pts">The list of vectors</param>
		/// <param name="sumOfSquares"></param>
		/// <returns></returns>
		public static CMVector BestFitPlaneThroughPoints(List<CMVector> pts, ref double sumOfSquares)
		{
			CMVector assocV = new CMVector();
			// This is reset first so the early returns report zero.
			sumOfSquares = 0.0;
			int ncents = pts != null ? pts.Count : 0;
			if (ncents < 3)
				return assocV;
			// Three points fit a plane exactly, so the normal is returned directly and
			// sumOfSquares stays 0.
			if (ncents == 3)
				return PlaneNormal(pts[0], pts[1], pts[2]);

			CMVector centroid = CentroidForPoints(pts);
			CMMatrix PM = new CMMatrix();

			for (int i = 0; i < ncents; i++)
			{
				CMVector temp = SubtractVector(pts[i], centroid);
				// This is the covariance (scatter) matrix. Its least-variance eigenvector is the
				// plane normal, and that eigenvalue is the sum of squared distances to the plane.
				PM[0, 0] += temp.X * temp.X;
				PM[0, 1] += temp.X * temp.Y;
				PM[0, 2] += temp.X * temp.Z;
				PM[1, 0] += temp.Y * temp.X;
				PM[1, 1] += temp.Y * temp.Y;
				PM[1, 2] += temp.Y * temp.Z;
				PM[2, 0] += temp.Z * temp.X;
				PM[2, 1] += temp.Z * temp.Y;
				PM[2, 2] += temp.Z * temp.Z;
			}

			double[] eigenValues = new double[3];
			double[,] eigenVectors = new double[3, 3];

			DiagonalizeTensor(PM.Matrix, eigenValues, eigenVectors);

			// Determine index for smallest eigenvalue
			double eigA = Double.MaxValue;
			int I = 0;
			for (int i = 0; i < 3; i++)
			{
				if (eigenValues[i] < eigA)
				{
					eigA = eigenValues[i];
					I = i;
				}
			}

			assocV.X = eigenVectors[0, I];
			assocV.Y = eigenVectors[1, I];
			assocV.Z = eigenVectors[2, I];

			// This is the sum of squares, but is returned as a signed value. 
			sumOfSquares = Math.Abs(eigenValues[I]);
			// This overwrites the absolute value just computed, so the eigenvalue is returned with
			// its sign.
			sumOfSquares = eigenValues[I];
			return assocV;
		}

		/// <summary>
		/// Calculates the mean plane through a list of vectors.
		/// </summary>
		/// <param name="pts"></param>
		/// <returns></returns>
		public static CMVector MeanPlaneThroughPoints(List<CMVector> pts)
		{
			int ncents = pts != null ? pts.Count : 0;
			if (ncents < 3)
				return new CMVector(0.0, 0.0, 0.0);
			if (ncents == 3)
				return PlaneNormal(pts[0], pts[1], pts[2]);

			CMVector meanClassOne = new CMVector(0.0, 0.0, 0.0);

			// count starts at 1 and is incremented once per triple, so the final divisor is the
			// number of triples plus one. The result is therefore shorter than a unit vector. For
			// 4 points there are 4 triples and the sum is divided by 5.
			int count = 1;
			for (int i = 0; i < ncents; i++)
			{
				for (int j = i + 1; j < ncents; j++)
				{
					for (int k = j + 1; k < ncents; k++)
					{
						CMVector planeV = PlaneNormal(pts[i], pts[j], pts[k]);
						// Each triple's normal is flipped to agree with the running sum, so
						// opposite windings do not cancel.
						if (count > 1 && Dot(meanClassOne, planeV) < 0)
							planeV.Invert();
						meanClassOne = Add(meanClassOne, planeV);
						count++;
					}
				}
			}
			// The result is a scaled sum, not normalized.
			return CopyWithScale(meanClassOne, 1.0 / count);
		}

		private static void LineSegmentBoundingBox(CMVector ptA, CMVector ptB, ref CMVector minVec, ref CMVector maxVec)
		{
			minVec.X = (ptA.X < ptB.X) ? ptA.X : ptB.X;
			minVec.Y = (ptA.Y < ptB.Y) ? ptA.Y : ptB.Y;
			minVec.Z = (ptA.Z < ptB.Z) ? ptA.Z : ptB.Z;

			maxVec.X = (ptA.X > ptB.X) ? ptA.X : ptB.X;
			maxVec.Y = (ptA.Y > ptB.Y) ? ptA.Y : ptB.Y;
			maxVec.Z = (ptA.Z > ptB.Z) ? ptA.Z : ptB.Z;
		}

		/// <summary>
		/// Determines whether two line segments defined by 4 vectors intersect.
		/// </summary>
		/// <param name="ptA"></param>
		/// <param name="ptB"></param>
		/// <param name="ptC"></param>
		/// <param name="ptD"></param>
		/// <returns></returns>
		public static bool LineSegmentsIntersect(CMVector ptA, CMVector ptB, CMVector ptC, CMVector ptD)
		{
			// Use a bounding box to speed things up. 

			CMVector minA = new CMVector();
			CMVector maxA = new CMVector();
			LineSegmentBoundingBox(ptA, ptB, ref minA, ref maxA);

			CMVector minB = new CMVector();
			CMVector maxB = new CMVector();
			LineSegmentBoundingBox(ptC, ptD, ref minB, ref maxB);

			// An axis-aligned box overlap test; segments whose boxes are apart cannot meet.
			if (!(minA.X <= maxB.X && maxA.X >= minB.X && minA.Y <= maxB.Y && maxA.Y >= minB.Y &&
			      minA.Z <= maxB.Z && maxA.Z >= minB.Z))
				return false;

			CMVector vecA = SubtractVector(ptB, ptA);
			CMVector vecB = SubtractVector(ptD, ptC);

			// Parallel and collinear overlapping segments are both reported as not intersecting.
			if (VectorsAreParallel(vecA, vecB))
				return false;

			CMVector planeNorm = PlaneNormal(ptA, ptB, ptC);
			// D must lie within 0.1 of plane ABC. Skew segments that pass farther apart are not
			// counted as intersecting.
			double distD = SignedDistanceToPlane(ptD, ptA, planeNorm);
			if (Math.Abs(distD) < 0.1)
			{
				CMVector AC = SubtractVector(ptC, ptA);
				CMVector AD = SubtractVector(ptD, ptA);

				// The two cross products dotted together are negative if C and D lie on opposite sides of AB
				CMVector cpAC = Cross(AC, vecA);
				CMVector cpAD = Cross(AD, vecA);

				if (Dot(cpAC, cpAD) >= 0)
					return false;

				// Final check: compare the distance from ptA to the midpoint of CD with the length of AB
				CMVector vecCD = SubtractVector(Average(ptC, ptD), ptA);

				double lA = vecA.Magnitude();
				double lCD = vecCD.Magnitude();
				return (lA > lCD) && (Dot(vecA, vecCD) > 0);
			}
			return false;
		}

		public static CMVector CentroidForVectors(List<CMVector> vertices)
		{
			CMVector vec = new CMVector(0, 0, 0);
			foreach (CMVector v1 in vertices)
				vec = Add(vec, v1);

			// An empty list divides by zero, giving NaN components. Unlike CentroidForPoints,
			// there is no guard.
			return CopyWithScale(vec, 1.0 / vertices.Count);
		}


		/// <summary>
		/// Calculates the centroid point for a list of vectors
		/// </summary>
		/// <param name="pts"></param>
		/// <returns></returns>
		public static CMVector CentroidForPoints(List<CMVector> pts)
		{
			CMVector centroid = new CMVector();
			// An empty list returns the origin rather than dividing by zero.
			if (pts.Count < 1)
				return centroid;

			foreach (CMVector p in pts)
				centroid = Add(centroid, p);

			return CopyWithScale(centroid, 1.0 / pts.Count);
		}


		/// <summary>
		/// Calculates the angle in degrees between 2 vectors. 
		/// </summary>
		/// <param name="A"></param>
		/// <param name="B"></param>
		/// <returns></returns>
		public static double IncludedAngle(CMVector A, CMVector B)
		{
			double dp = A.Dot(B);
			double rA = A.Magnitude();

			if (rA > 0.0)
			{
				double rB = B.Magnitude();

				if (rB > 0.0)
				{
					double cosr = dp / (rA * rB);

					// This clamp stops rounding just past ±1 from turning Acos into NaN.
					if (cosr <= -1.0)
						return 180.0;
					if (cosr >= 1.0)
						return 0.0;

					return CMMath.RadToDeg * Math.Acos(cosr);
				}
			}
			// double.MinValue marks a zero-length input; callers must check for it, because it is
			// not a valid angle.
			return double.MinValue;
		}

		/// <summary>
		/// Converts Miller indices for a reciprocal lattice plane to a vector in the direct lattice. 
		/// </summary>
		/// <param name="h"></param>
		/// <param name="k"></param>
		/// <param name="l"></param>
		/// <param name="directMetricTensor">Direct Metric Tensor for unit cell</param>
		/// <returns></returns>
		public static CMVector CMLatticeVectorFromHKL(int h, int k, int l, CMMatrix directMetricTensor)
		{
			// Integer indices are widened to double, so this matches LatticeVectorFromHKL's path.
			return CMLatticeVectorFromPlane(new CMVector(h, k, l), directMetricTensor);
		}

		/// <summary>
		/// Calculates the vector in the direct unit cell (multiples of 'a','b', and 'c' axes corresponds 
		/// to the normal vector of a plane in reciprocal space.
		/// </summary>
		/// <param name="plane"></param>
		/// <param name="directMetricTensor"></param>
		/// <returns></returns>
		public static CMVector CMLatticeVectorFromPlane(CMVector plane, CMMatrix directMetricTensor)
		{
			// Internally lazy, we simply calculate what the differnt vector cross products would be using the same coordinates. 
			// The direct metric tensor scalars will do the rest of the work. 
			CMVector a = new CMVector(1, 0, 0);
			CMVector b = new CMVector(0, 1, 0);
			CMVector c = new CMVector(0, 0, 1);

			CMVector bCrossc = LatticeVectorCrossProduct(b, c, directMetricTensor);
			CMVector cCrossa = LatticeVectorCrossProduct(c, a, directMetricTensor);
			CMVector aCrossb = LatticeVectorCrossProduct(a, b, directMetricTensor);

			CMVector results = new CMVector();

			// b.dot.c
			results.U = plane.H * bCrossc.U + plane.K * cCrossa.U + plane.L * aCrossb.U;
			results.V = plane.H * bCrossc.V + plane.K * cCrossa.V + plane.L * aCrossb.V;
			results.W = plane.H * bCrossc.W + plane.K * cCrossa.W + plane.L * aCrossb.W;

			// Make sure the dot product of the new plane vector with the original coordinates is positive. 
			if (plane.H * results.U + plane.K * results.Y + plane.L * results.W < 0.0)
				results = CopyWithScale(results, -1.0);

			return results;
		}

		public static bool VectorsAreWithinTolerance(CMVector vecA, CMVector vecB, double maxDifference)
		{
			return(Math.Abs(vecA.X - vecB.X) < maxDifference 
				&& Math.Abs(vecA.Y - vecB.Y) < maxDifference 
				&& Math.Abs(vecA.Z - vecB.Z) < maxDifference);
		}


		/// <summary>
		/// Determines whether the components of two vectors have the same sign
		/// </summary>
		/// <param name="A"></param>
		/// <param name="B"></param>
		/// <returns></returns>
		public static bool EqualSigns(CMVector A, CMVector B)
		{
			// This returns true when all components match in sign, or when all differ. Math.Sign
			// of 0 is 0, so a zero component matches only another zero.
			if ((Math.Sign(A.X) == Math.Sign(B.X)) && (Math.Sign(A.Y) == Math.Sign(B.Y)) && (Math.Sign(A.Z) == Math.Sign(B.Z)))
				return true;
			if ((Math.Sign(A.X) != Math.Sign(B.X)) && (Math.Sign(A.Y) != Math.Sign(B.Y)) && (Math.Sign(A.Z) != Math.Sign(B.Z)))
				return true;
			return false;
		}

		/// <summary>
		/// Returns the average of two vectors. 
		/// </summary>
		/// <param name="vecA"></param>
		/// <param name="vecB"></param>
		/// <returns></returns>
		public static CMVector Average(CMVector vecA, CMVector vecB)
		{
			return new CMVector { X = 0.5 * (vecA.X + vecB.X), Y = 0.5 * (vecA.Y + vecB.Y), Z = 0.5 * (vecA.Z + vecB.Z) };
		}


		/// <summary>
		/// Calculates the distance from a point to a line defined by two other vectors. 
		/// </summary>
		/// <param name="A"></param>
		/// <param name="B"></param>
		/// <param name="C"></param>
		/// <returns></returns>
		public static double DistanceToLine(CMVector A, CMVector B, CMVector C)
		{
			CMVector AB = SubtractVector(B, A);
			CMVector AC = SubtractVector(C, A);
			// The cross product's magnitude is the parallelogram area; dividing by the base |AB|
			// gives the height. If A equals B, this divides by zero.
			return Cross(AB, AC).Magnitude() / AB.Magnitude();
		}

		/// <summary>
		/// Calculates the distance from a point to a plane specified by two other points.
		/// </summary>
		/// <param name="pt">Test point</param>
		/// <param name="ptOnPlane">Point on plane</param>
		/// <param name="planeNorm">Plane normal</param>
		/// <returns></returns>
		public static double SignedDistanceToPlane(CMVector pt, CMVector ptOnPlane, CMVector planeNorm)
		{
			// This is the same formula and sign convention as DistanceFromPointToPlane.
			return (ptOnPlane.X - pt.X) * planeNorm.X + (ptOnPlane.Y - pt.Y) * planeNorm.Y + (ptOnPlane.Z - pt.Z) * planeNorm.Z;
		}

		/// <summary>
		/// Calculates the angle subtended for three points. 
		/// </summary>
		/// <param name="ptA"></param>
		/// <param name="ptB"></param>
		/// <param name="ptC"></param>
		/// <returns>Angle, in degrees</returns>
		public static double PointsIncludedAngle(CMVector ptA, CMVector ptB, CMVector ptC)
		{
			// Both arms start at B, so the angle is the one at the middle point.
			CMVector AB = SubtractVector(ptA, ptB);
			CMVector CB = SubtractVector(ptC, ptB);
			return IncludedAngle(AB, CB);
		}

		public static bool PointInSphericalTriangle(CMVector P, CMVector A, CMVector B, CMVector C, CMVector O)
		{
			// Use the angle between AP and the SHKL vector (which goes from the unit cell origin to the center of triangle ABC). 
			// Check the angle between the triangle ABC plane normal and AP, and also the angle between that and the SHKL. 

			CMVector vSHKL = CentroidForVectors(new List<CMVector> { A, B, C });
			// Each side plane passes through the origin O and one edge. P is inside when, for
			// every side plane, it lies on the same side as the centroid of A, B and C.
			CMVector normal = PlaneNormal(A, B, O);

			// Get distance from unit cell centroid to triangle plane
			double xPlane = SignedDistanceToPlane(vSHKL, A, normal);
			// Math.Sign of 0 is 0, so a point exactly on a side plane is rejected unless the
			// centroid is also on it.
			if (Math.Sign(SignedDistanceToPlane(P, A, normal)) != Math.Sign(xPlane))
				return false;

			normal = PlaneNormal(A, C, O);
			xPlane = SignedDistanceToPlane(vSHKL, A, normal);
			if (Math.Sign(SignedDistanceToPlane(P, A, normal)) != Math.Sign(xPlane))
				return false;

			normal = PlaneNormal(B, C, O);
			xPlane = SignedDistanceToPlane(vSHKL, B, normal);
			if (Math.Sign(SignedDistanceToPlane(P, B, normal)) != Math.Sign(xPlane))
				return false;

			return true;
		}

		/// <summary>
		/// Determines the vector that are in the interval (0, 1] along each axis
		/// </summary>
		/// <param name="vecA"></param>
		/// <returns></returns>
		public static CMVector InsideCell(CMVector vecA)
		{
			return new CMVector(MathExtension.MoveIntoCell(vecA.X), MathExtension.MoveIntoCell(vecA.Y), MathExtension.MoveIntoCell(vecA.Z));
		}


		#region Indices Functions and Helpers
		private static double FloatModulo(double numerator, double denominator)
		{
			// Only the magnitude ratio is used, so signs do not matter. Remainders within 1e-5 of
			// zero or of a whole denominator are treated as exact multiples.
			double v1 = Math.Abs(numerator / denominator);
			double v2 = v1 - Math.Floor(v1);
			double v3 = v2 * denominator;
			// This compares the scaled remainder v3, while the next check uses the fraction v2, so
			// the two tolerances differ in scale.
			if (v3 < 0.00001)
				return 0.0;
			if (1.0 - v2 < 0.00001)
				return 0.0;
			return v3;
		}

		/// <summary>
		/// This looks for the largest divisor, tinyFloat/i with i from 1 to 99, that divides all
		/// three components, and scales the vector by it. For example, (0.5, 1.0, 1.5) is divided
		/// by 0.5, giving (1, 2, 3). Components below 1e-5 are skipped when choosing the smallest
		/// value.
		/// </summary>
		private static bool SimplifyComponentsAsFloats(this CMVector vec)
		{
			// First determine the smallest floating point value along each axis

			// Find the smallest float
			double tinyFloat = Double.MaxValue;
			int smIndex = 0;
			for (int i = 0; i < 3; i++)
			{
				double tempVal = Math.Abs(vec[i]);
				if (tempVal > 0.00001 && tempVal < tinyFloat)
				{
					tinyFloat = tempVal;
					smIndex = i;
				}
			}

			// Get indices not equal to it
			int index1, index2;
			switch (smIndex)
			{
				case 0:
					index1 = 1;
					index2 = 2;
					break;
				case 1:
					index1 = 0;
					index2 = 2;
					break;
				default:
					index1 = 0;
					index2 = 1;
					break;
			}

			bool foundDivisor = false;
			double testComp = tinyFloat;
			// If every component is near zero, tinyFloat stays at MaxValue. The search then fails,
			// or reports a divisor without rescaling anything useful.
			for (int i = 1; i < 100; i++)
			{
				testComp = tinyFloat / i;
				if ((FloatModulo(vec[smIndex], testComp) < 0.000001) &&
				    (FloatModulo(vec[index1], testComp) < 0.000001) &&
				    (FloatModulo(vec[index2], testComp) < 0.000001))
				{
					foundDivisor = true;
					break;
				}
			}

			if (foundDivisor)
			{
				// This changes vec in place. The caller passes a clone so the input is left
				// untouched.
				vec.X /= testComp;
				vec.Y /= testComp;
				vec.Z /= testComp;
			}
			return foundDivisor;
		}


        /// <summary>
        /// Converts floating point vector components to integers, then performs any simplifications possible. 
        /// </summary>
        /// <param name="vector"></param>
		public static CMVector SimplifyComponents(this CMVector vector)
		{
			// The simplest case is that we get rational floats without rounding - return with no true integers changes. 
			double xCoord = vector.X;
			double yCoord = vector.Y;
			double zCoord = vector.Z;

			// The float search works on a copy, so a failed search leaves the fallback reading the
			// original components.
			CMVector newVector = vector.Clone();

			if (newVector.SimplifyComponentsAsFloats())
				return newVector;

			// Four decimal places are kept; the cast truncates toward zero. Components beyond
			// about ±214748 overflow int.
			int x = (int)(10000.0 * xCoord);
			int y = (int)(10000.0 * yCoord);
			int z = (int)(10000.0 * zCoord);

			CMIntVector iVec = new CMIntVector(x, y, z);

			// Find the smallest integer
			int tinyInteger = Int32.MaxValue;
			int smIndex = 0;
			for (int i = 0; i < 3; i++)
			{
				int tempVal = Math.Abs(iVec[i]);
				if (tempVal > 0 && tempVal < tinyInteger)
				{
					tinyInteger = tempVal;
					smIndex = i;
				}
			}

			// Get indices not equal to it
			int index1, index2;
			switch (smIndex)
			{
				case 0:
					index1 = 1;
					index2 = 2;
					break;
				case 1:
					index1 = 0;
					index2 = 2;
					break;
				default:
					index1 = 0;
					index2 = 1;
					break;
			}

			bool foundDivisor = false;
			int testComp = tinyInteger;
			// Candidate divisors start at the smallest nonzero component, then its half, then
			// count down by one. A remainder of tinyInteger-1 is treated as near-divisible to
			// absorb truncation. If all components are zero, testComp is Int32.MaxValue and the
			// loop is skipped.
			while (!foundDivisor && testComp > 1)
			{
				if (iVec[smIndex] % testComp == 0)
				{
					int difference0 = Math.Abs(iVec[index1] % testComp);
					if (difference0 == 0 || difference0 == (tinyInteger - 1))
					{
						int difference1 = Math.Abs(iVec[index2] % testComp);
						if (difference1 == 0 || difference1 == (tinyInteger - 1))
						{
							foundDivisor = true;
							break;
						}
					}
				}

				if (testComp == tinyInteger)
					testComp = testComp / 2;
				else
					testComp--;
			}

			// In case there's no divisors found, round to the nearest integer with this algorithm: 
			for (int i = 0; i < 3; i++)
			{
				// testComp is at least 1 here unless the smallest component was 1, so division is
				// defined. A remainder above 1 rounds away from zero, though the sign taken is
				// that of the quotient, which is 0 for small values.
				int difference0 = Math.Abs(iVec[i] % testComp);
				iVec[i] = iVec[i] / testComp;
				if (difference0 > 1)
					iVec[i] += Math.Sign(iVec[i]);
			}
			return new CMVector(iVec.X, iVec.Y, iVec.Z);
		}

		#endregion  // Indices Functions and Helpers


		#region  Math  Functions

		/// <summary>
		/// Calculates the torsion angle (the angle between the ABC plane and the BCD plane.
		/// </summary>
		/// <param name="ptA"></param>
		/// <param name="ptB"></param>
		/// <param name="ptC"></param>
		/// <param name="ptD"></param>
		/// <returns></returns>
		public static double TorsionAngle(CMVector ptA, CMVector ptB, CMVector ptC, CMVector ptD)
		{
			double angle = 0.0;
			double thetaB = PointsIncludedAngle(ptA, ptB, ptC);
			double thetaC = PointsIncludedAngle(ptB, ptC, ptD);

			thetaB *= CMMath.DegToRad;
			thetaC *= CMMath.DegToRad;

			// Bail out now if either angle is 0 or too close to it, as the angle will be indeterminate. 
			if (Math.Abs(Math.Sin(thetaB)) < 0.00001 || Math.Abs(Math.Sin(thetaC)) < 0.00001)
				return 0.0;

			// The algorithm uses the distances along the plane normals to find a point on each plane that's optimal, relative to a third point. 
			double dAB = VectorDistance(ptA, ptB);
			double dBC = VectorDistance(ptB, ptC);
			double dCD = VectorDistance(ptC, ptD);

			// Coincident neighbouring points also give 0 instead of NaN.
			if (dAB * dBC * dCD < 0.00001)
				return 0.0;

			// Find optimal point on ABC plane, relative to D
			CMVector BA = SubtractVector(ptA, ptB);
			CMVector BC = SubtractVector(ptC, ptB);

			CMVector optABC = new CMVector();
			CMVector optBCD = new CMVector();
			for (int i = 0; i < 3; i++)
			{
				// These are the feet of the perpendiculars from A and D onto line BC. Both vectors
				// below are then perpendicular to BC, and the angle between them is the dihedral
				// angle.
				optABC[i] = ptB[i] + dAB * Math.Cos(thetaB) / dBC * (ptC[i] - ptB[i]);
				optBCD[i] = ptC[i] + dCD * Math.Cos(thetaC) / dBC * (ptB[i] - ptC[i]);
			}

			CMVector ABC = SubtractVector(ptA, optABC);
			CMVector BCD = SubtractVector(ptD, optBCD);

			// The 1e-5 sine guard above keeps these magnitudes nonzero.
			double cosr = Dot(ABC, BCD) / (ABC.Magnitude() * BCD.Magnitude());

			if (cosr > 1.0)
				angle = 0.0;
			else if (cosr < -1.0)
				angle = 180.0;
			else
				angle = CMMath.RadToDeg * Math.Acos(cosr);

			// The sign follows the handedness of D relative to the ABC plane normal. This gives
			// the signed -180 to 180 torsion convention.
			if (Dot(Cross(BC, BA), BCD) < 0.0)
				angle *= -1.0;

			return angle;
		}

		#endregion		// Math Functions


		#region 2D  Methods

		public static double DistanceBetweenPoints(Point ptA, Point ptB)
		{
			double d = DistanceSqBetweenPoints(ptA, ptB);
			// The guard skips Sqrt on zero; a sum of squares is never negative otherwise.
			if (d > 0.0)
				return Math.Sqrt(d);
			return 0.0;
		}

		public static double DistanceSqBetweenPoints(Point ptA, Point ptB)
		{
			double xSq = (ptA.X - ptB.X) * (ptA.X - ptB.X);
			double ySq = (ptA.Y - ptB.Y) * (ptA.Y - ptB.Y);
			return xSq + ySq;

		}

		/// <summary>
		/// Determines whether a point lies in a triangle defined by three points
		/// </summary>
		/// <param name="ptA"></param>
		/// <param name="ptB"></param>
		/// <param name="ptC"></param>
		/// <param name="pt"></param>
		/// <returns></returns>
		public static bool TriangleContainsPoint(Point ptA, Point ptB, Point ptC, Point pt)
		{
			// This duplicates the 2D PointLiesInTriangle barycentric test, with the same
			// strict-interior behaviour and zero-area division.
			double test = 0.5 * (-ptB.Y * ptC.X + ptA.Y * (-ptB.X + ptC.X) + ptA.X * (ptB.Y - ptC.Y) + ptB.X * ptC.Y);

			double s = 1 / (2 * test) *
			    (ptA.Y * ptC.X - ptA.X * ptC.Y + (ptC.Y - ptA.Y) * pt.X + (ptA.X - ptC.X) * pt.Y);

			double t = 1 / (2 * test) *
				(ptA.X * ptB.Y - ptA.Y * ptB.X + (ptA.Y - ptB.Y) * pt.X + (ptB.X - ptA.X) * pt.Y);

			return (s > 0 && t > 0 && 1 - s - t > 0);
		}

		public static double MagnitudeForPoint(Point pt)
		{
			double mag = (pt.X * pt.X) + (pt.Y * pt.Y);
			
			if (mag > 0.0)
				mag = Math.Sqrt(mag);
			return mag;
		}

		public static Point DifferenceBetweenPoints(Point ptA, Point ptB)
		{
			return new System.Windows.Point(ptA.X - ptB.X, ptA.Y - ptB.Y);
		}

		public static Point CopyPointWithScale(Point pt, double scale)
		{
			return new System.Windows.Point(pt.X * scale, pt.Y * scale);
		}

		public static Point NormalizePoint(System.Windows.Point pt)
		{
			double length = MagnitudeForPoint(pt);
			if (length > 0.0)
			{
				double divisor = 1.0 / length;
				return CopyPointWithScale(pt, divisor);
			}
			// A zero point returns (1,1) rather than a unit vector. Callers that need unit length
			// must check for a zero input first.
			return new System.Windows.Point(1.0, 1.0);
		}


		public static double AngleBetweenPoints(Point ptA, Point ptB, Point ptC)
		{
			Point BA = DifferenceBetweenPoints(ptA, ptB);
			Point BC = DifferenceBetweenPoints(ptC, ptB);
			CMVector v1 = new CMVector(BA.X, BA.Y, 0);
			CMVector v2 = new CMVector(BC.X, BC.Y, 0);
			return CymeTec.CMVectorMath.IncludedAngle(v1, v2);
		}

		#endregion		// 2D Methods



		#region  Vector Methods

		public static CMVector Add(this CMVector v1, CMVector v2)
		{
			double x1 = v1.X, y1 = v1.Y, z1 = v1.Z;
			double x2 = v2.X, y2 = v2.Y, z2 = v2.Z;
			return new CMVector(x1 + x2, y1 + y2, z1 + z2);
		}

		public static double Dot(this CMVector v, CMVector other)
		{
			return v.X * other.X + v.Y * other.Y + v.Z * other.Z;
		}

		public static CMVector Cross(this CMVector v, CMVector other)
		{
			return new CMVector
			{
				X = v.Y * other.Z - v.Z * other.Y, 
				Y = v.Z * other.X - v.X * other.Z, 
				Z = v.X * other.Y - v.Y * other.X
			};
		}

		public static CMVector Divide(this CMVector v1, double divisor)
		{
			return new CMVector(v1.X / divisor, v1.Y / divisor, v1.Z / divisor);
		}

		public static CMVector Divide(this CMVector v1, CMVector v2)
		{
			// Division is per component; zero components of v2 give Infinity or NaN, not an
			// exception.
			return new CMVector(v1.X / v2.X, v1.Y / v2.Y, v1.Z / v2.Z);
		}


		/// <summary>
		/// Returns the zero-based index of vector component with the smallest value. 
		/// </summary>
		/// <param name="vec"></param>
		/// <returns></returns>
		public static int SmallestIndex(this CMIntVector vec)
		{
			return MathExtension.SmallestOfThree(vec.X, vec.Y, vec.Z);
		}

		/// <summary>
		/// Indicates whether the vector components are all zero
		/// </summary>
		/// <param name="vector"></param>
		/// <returns></returns>
		public static bool IsZero(this CMVector vector)
		{
			if (vector.X == 0.0 && vector.Y == 0.0 && vector.Z == 0.0)
				return true;
			return false;
		}

		/// <summary>
		/// Indicates whether the length of a vector is essentially zero
		/// </summary>
		/// <param name="vec"></param>
		/// <returns></returns>
		public static bool IsEmpty(this CMVector vec)
		{
			// This is a squared-length test, so it means a length below 1e-3.
			return (((vec.X * vec.X) + (vec.Y * vec.Y) + (vec.Z * vec.Z)) < 0.000001);
		}

		/// <summary>
		/// Tests whether an integer matrix consist of a diagonal of -1, and all other components of zero
		/// </summary>
		/// <param name="matrix"></param>
		/// <returns></returns>
		public static bool IsInversion(this CMIntMatrix matrix)
		{
			if (matrix.Matrix[0, 0] == -1 && matrix.Matrix[1, 1] == -1 && matrix.Matrix[2, 2] == -1 &&
				matrix.Matrix[0, 1] == 0 && matrix.Matrix[0, 2] == 0 && matrix.Matrix[1, 0] == 0 &&
				matrix.Matrix[1, 2] == 0 && matrix.Matrix[2, 0] == 0 && matrix.Matrix[2, 1] == 0)
				return true;
			return false;
		}

		/// <summary>
		/// Tests whether a matrix is an identity matrix (i.e.: consists of all 1's in the diagonal; all other components are zero).
		/// </summary>
		/// <param name="matrix"></param>
		/// <returns></returns>
		public static bool IsIdentity(this CMIntMatrix matrix)
		{
			if (matrix.Matrix[0, 0] == 1 && matrix.Matrix[1, 1] == 1 && matrix.Matrix[2, 2] == 1 &&
				matrix.Matrix[0, 1] == 0 && matrix.Matrix[0, 2] == 0 && matrix.Matrix[1, 0] == 0 &&
				matrix.Matrix[1, 2] == 0 && matrix.Matrix[2, 0] == 0 && matrix.Matrix[2, 1] == 0)
				return true;
			return false;
		}

		public static bool AreEqual(this CMVector vec, CMVector vecB)
		{
			if (vec.X == vecB.X && vec.Y == vecB.Y && vec.Z == vecB.Z)
				return true;
			return false;
		}

		/// <summary>
		/// Determines whether the components of to integer vectors are the same
		/// </summary>
		/// <param name="vec"></param>
		/// <param name="vecB"></param>
		/// <returns></returns>
		public static bool AreEqual(this CMIntVector vec, CMIntVector vecB)
		{
			if (vec.X == vecB.X && vec.Y == vecB.Y && vec.Z == vecB.Z)
				return true;
			return false;
		}

		/// <summary>
		/// Determines whether vector components are exactly rational, taking 1e-6 to be the limit for the 
		/// difference
		/// </summary>
		/// <param name="vec"></param>
		/// <returns></returns>
		public static bool HasRationalIndices(this CMVector vec)
		{
			for (int i = 0; i < 3; i++)
			{
				double c = vec[i];
				if (Math.Abs(c - MathExtension.NearestInteger(c)) > 0.000001)
					return false;
			}
			return true;
		}


		/// <summary>
		/// Multiplies a vector by a matrix, using postmultiplication ([mat] * vec), i.e.: 
		/// x_c1 * mat[0][0] + x_c2 * mat[0][1] + x_c3 * mat[0][2]
		/// NOTE:  We consider the internal representation of a matrix to be [row][column]
		/// </summary>
		/// <param name="vecA"></param>
		/// <param name="mat"></param>
		/// <returns></returns>
		public static CMVector MultiplyMatrix(this CMVector vecA, CDMatrixRec<int> mat)
		{
			// This is a row-times-vector product: each output component is one matrix row dotted
			// with the input.
			return new CMVector
			{
				X1 = vecA.X1 * mat.Matrix[0, 0] + vecA.X2 * mat.Matrix[0, 1] + vecA.X3 * mat.Matrix[0, 2],
				X2 = vecA.X1 * mat.Matrix[1, 0] + vecA.X2 * mat.Matrix[1, 1] + vecA.X3 * mat.Matrix[1, 2],
				X3 = vecA.X1 * mat.Matrix[2, 0] + vecA.X2 * mat.Matrix[2, 1] + vecA.X3 * mat.Matrix[2, 2]
			};
		}

		public static CMVector MultiplyMatrix(this CMVector vecA, CDMatrixRec<double> mat)
		{
			return new CMVector
			{
				X1 = vecA.X1 * mat.Matrix[0, 0] + vecA.X2 * mat.Matrix[0, 1] + vecA.X3 * mat.Matrix[0, 2],
				X2 = vecA.X1 * mat.Matrix[1, 0] + vecA.X2 * mat.Matrix[1, 1] + vecA.X3 * mat.Matrix[1, 2],
				X3 = vecA.X1 * mat.Matrix[2, 0] + vecA.X2 * mat.Matrix[2, 1] + vecA.X3 * mat.Matrix[2, 2]
			};
		}

		/// <summary>
		/// Determines the vector that's the "closest approximation" of two other vectors. The decision algorithm is:
		/// 	1) Use the vector with the lowest sum of (absolute value) vector indices magnitudes
		/// 	if (1) is equal, 2) the vector with the lowest sum of the signs of the components
		/// 	if (2) is equal, 3) the vector with the lowest sum of vector indices magnitudes.
		/// 	if (3) is equal, 4) the vector with the lowest sum of the vector indices
		/// </summary>
		/// <param name="plane1"></param>
		/// <param name="plane2"></param>
		/// <returns></returns>
		public static CMIntVector WithBestIndices(CMIntVector plane1, CMIntVector plane2)
		{
			CMIntVector result = new CMIntVector();
			bool choosePlane2 = false;
			int sum1 = 0, sum2 = 0;

			// The comparison is lexicographic on |H|, then |K|, then |L|, then the sign sum, then
			// the raw H, K, L. When choosePlane2 is true, plane2 is returned.
			if (Math.Abs(plane1.H) == Math.Abs(plane2.H))
			{
				if (Math.Abs(plane1.K) == Math.Abs(plane2.K))
				{
					if (Math.Abs(plane1.L) == Math.Abs(plane2.L))
					{
						sum1 = Math.Sign(plane1.H) + Math.Sign(plane1.K) + Math.Sign(plane1.L);
						sum2 = Math.Sign(plane2.H) + Math.Sign(plane2.K) + Math.Sign(plane2.L);
						if (sum1 == sum2)
						{
							if (plane1.H == plane2.H)
							{
								if (plane1.K == plane2.K)
									choosePlane2 = (plane1.L < plane2.L);	
								else
									choosePlane2 = (plane1.K < plane2.K);
							}
							else
							{
								choosePlane2 = (plane1.H < plane2.H);	
							}
						}
						else
						{
							choosePlane2 = (sum2 < sum1);
						}
					}
					else
					{
						choosePlane2 = (Math.Abs(plane2.L) < Math.Abs(plane1.L));
					}
				}
				else
				{
					choosePlane2 = (Math.Abs(plane2.K) < Math.Abs(plane1.K));
				}
			}
			else
			{
				choosePlane2 = (Math.Abs(plane2.H) < Math.Abs(plane1.H));
			}
			if (choosePlane2)
			{
				result.H = plane2.H;
				result.K = plane2.K;
				result.L = plane2.L;
			}
			else
			{
				result.H = plane1.H;
				result.K = plane1.K;
				result.L = plane1.L;
			}
			return result;
		}

		/// <summary>
		/// Makes any vector have rational indices
		/// </summary>
		/// <param name="vulgarIndices"></param>
		/// <returns></returns>
		public static CMVector MakeRationalIndices(CMVector vulgarIndices)
		{
			CMIntVector wsScaledIndices = new CMIntVector();
			int wnZerosNo = 0;
			for (int i = 0; i < 3; i++)
			{
				// Components are truncated to thousandths. This means scaled values, such as 1000
				// for 1.0, are returned unless a reduction branch below applies.
				wsScaledIndices[i] = (int)(1000.0 * vulgarIndices[i]);
				if (wsScaledIndices[i] == 0)
					wnZerosNo = wnZerosNo + 1;
			}
			// With one nonzero component, it becomes ±1, for example (0, 0.002, 0) gives (0,1,0).
			if (wnZerosNo == 2)
			{
				for (int i = 0; i < 3; i++)
				{
					if (wsScaledIndices[i] != 0)
					{
						wsScaledIndices[i] = wsScaledIndices[i] / Math.Abs(wsScaledIndices[i]);
						break;
					}
				}
			}
			else if (wnZerosNo == 1)
			{
				int[] wnNonZeroIndices = new int[2];
				int n = 0;
				for (int i = 0; i < 3; i++)
				{
					if (wsScaledIndices[i] != 0)
						wnNonZeroIndices[n++] = wsScaledIndices[i];
				}
				// Two equal-magnitude components become ±1; unequal pairs stay scaled by 1000.
				if (Math.Abs(wnNonZeroIndices[0]) == Math.Abs(wnNonZeroIndices[1]))
				{
					for (int i = 0; i < 3; i++)
					{
						if (wsScaledIndices[i] != 0)
							wsScaledIndices[i] = wsScaledIndices[i] / Math.Abs(wsScaledIndices[i]);
					}
				}
			}
			else if (wnZerosNo == 0)
			{
				// With three nonzero components, all equal in magnitude, they reduce to ±1. The zero
				// vector takes no branch and stays zero.
				if ((Math.Abs(wsScaledIndices.X) == Math.Abs(wsScaledIndices.Y)) && (Math.Abs(wsScaledIndices.Y) == Math.Abs(wsScaledIndices.Z)))
				{
					wsScaledIndices.X = wsScaledIndices.X / Math.Abs(wsScaledIndices.X);
					wsScaledIndices.Y = wsScaledIndices.Y / Math.Abs(wsScaledIndices.Y);
					wsScaledIndices.Z = wsScaledIndices.Z / Math.Abs(wsScaledIndices.Z);
				}
			}

			return new CMVector(wsScaledIndices.X, wsScaledIndices.Y, wsScaledIndices.Z);
		}

		/// <summary>
		/// Returns a new vector that is the original vector scaled by a specified factor used for each component.
		/// </summary>
		/// <param name="vecA"></param>
		/// <param name="scale"></param>
		/// <returns></returns>
		public static CMVector CopyWithScale(this CMVector vecA, double scale)
		{
			return new CMVector(scale * vecA.X, scale * vecA.Y, scale * vecA.Z);
		}

		/// <summary>
		/// Subtracts the components of one vector from those of another.
		/// </summary>
		/// <param name="vecA"></param>
		/// <param name="vecB"></param>
		/// <returns></returns>
		public static CMVector SubtractVector(this CMVector vecA, CMVector vecB)
		{
			return new CMVector { X = vecA.X - vecB.X, Y = vecA.Y - vecB.Y, Z = vecA.Z - vecB.Z };
		}

		/// <summary>
		/// Calculates the distance between two vector points.
		/// </summary>
		/// <param name="ptA"></param>
		/// <param name="ptB"></param>
		/// <returns></returns>
		public static double VectorDistance(this CMVector ptA, CMVector ptB)
		{
			CMVector diff = SubtractVector(ptA, ptB);
			return diff.Magnitude();
		}

		/// <summary>
		/// Calculates the squared value of the distance between two vector points.
		/// </summary>
		/// <param name="ptA"></param>
		/// <param name="ptB"></param>
		/// <returns></returns>
		public static double VectorDistanceSquared(this CMVector ptA, CMVector ptB)
		{
			CMVector diff = SubtractVector(ptA, ptB);
			return (diff.X * diff.X) + (diff.Y * diff.Y) + (diff.Z * diff.Z);
		}

		/// <summary>
		/// Normalizes the vector by setting it's length to one..
		/// </summary>
		/// <param name="vec"></param>
		/// <returns></returns>
		public static void NormalizeInPlace(this CMVector vec)
		{
			double magnitude = vec.Magnitude();
			// A zero vector divides by zero here, giving NaN, unlike Normalize.
			vec.X = vec.X / magnitude;
			vec.Y = vec.Y / magnitude;
			vec.Z = vec.Z / magnitude;
			return;
		}

		/// <summary>
		/// Normalizes the vector by setting it's length to one..
		/// </summary>
		/// <param name="vec"></param>
		/// <returns></returns>
		public static CMVector Normalize(this CMVector vec)
		{
			double mag = vec.Magnitude();
			if (mag > 0.0)
			{
				double divisor = 1.0 / mag;
				return vec.CopyWithScale(divisor);
			}
			// A zero vector returns (1,1,1), which is not unit length. Several callers rely on
			// this not throwing.
			return new CMVector(1.0, 1.0, 1.0);
		}

		/// <summary>
		/// Negates all vector components.
		/// </summary>
		/// <param name="vec"></param>
		public static void Invert(this CMVector vec)
		{
			vec.X = -vec.X;
			vec.Y = -vec.Y;
			vec.Z = -vec.Z;
		}

		/// <summary>
		/// Converts Miller indices for a reciprocal lattice plane to a vector in the direct lattice. 
		/// </summary>
		/// <param name="h"></param>
		/// <param name="k"></param>
		/// <param name="l"></param>
		/// <param name="directMetricTensor">Direct Metric Tensor for unit cell</param>
		/// <returns></returns>
		public static CMVector LatticeVectorFromHKL(double h, double k, double l, CMMatrix directMetricTensor)
		{
			return LatticeVectorFromPlane(new CMVector(h, k, l), directMetricTensor);
		}

		/// <summary>
		/// Calculates the vector in the direct unit cell (multiples of 'a','b', and 'c' axes corresponds 
		/// to the normal vector of a plane in reciprocal space.
		/// </summary>
		/// <param name="plane"></param>
		/// <param name="directMetricTensor"></param>
		/// <returns></returns>
		public static CMVector LatticeVectorFromPlane(CMVector plane, CMMatrix directMetricTensor)
		{
			// Internally lazy, we simply calculate what the differnt vector cross products would be using the same coordinates. 
			// The direct metric tensor scalars will do the rest of the work. 
			CMVector a = new CMVector(1, 0, 0);
			CMVector b = new CMVector(0, 1, 0);
			CMVector c = new CMVector(0, 0, 1);

			CMVector bCrossc = LatticeVectorCrossProduct(b, c, directMetricTensor);
			CMVector cCrossa = LatticeVectorCrossProduct(c, a, directMetricTensor);
			CMVector aCrossb = LatticeVectorCrossProduct(a, b, directMetricTensor);

			CMVector results = new CMVector();

			// b.dot.c
			results.U = plane.H * bCrossc.U + plane.K * cCrossa.U + plane.L * aCrossb.U;
			results.V = plane.H * bCrossc.V + plane.K * cCrossa.V + plane.L * aCrossb.V;
			results.W = plane.H * bCrossc.W + plane.K * cCrossa.W + plane.L * aCrossb.W;

			// Make sure the dot product of the new plane vector with the original coordinates is positive. 
			if (plane.H * results.U + plane.K * results.V + plane.L * results.W < 0.0)
			{
				results.U *= -1.0;
				results.V *= -1.0;
				results.W *= -1.0;
			}
			return results;
		}

		public static CMVector LatticeVectorCrossProduct(CMVector vecA, CMVector vecB, CMMatrix mt)
		{
			CMVector invA = vecA.MultiplyMatrix(mt);
			CMVector invB = vecB.MultiplyMatrix(mt);
			// The factor 1/sqrt(det G) is the inverse cell volume, so this turns the index cross
			// product into reciprocal-basis components. A non-positive determinant makes this NaN.
			double det = -1.0 / Math.Sqrt(mt.Determinant());

			return CopyWithScale(invA * invB, det);

		}

		/// <summary>
		/// Determines the orientation matrix corresponding to a given direct metric tensor.
		/// </summary>
		/// <param name="mt"></param>
		/// <returns></returns>
		private static CMMatrix OrientationMatrixWithMetricTensor(CMMatrix mt)
		{
			// Normalize the c axis
			CMVector C = new CMVector(0, 0, 1);
			// Unit length here is measured in the cell metric, v·G·v = 1, not in Cartesian terms.
			C = NormalizeLatticeVector(C, mt);
			CMVector Cprime = C.MultiplyMatrix(mt);

			// Calculate a vector orthogonal to 'C', the initial vector
			CMVector A = new CMVector();

			// Square the equations for orthogonality, subtract one from the other, 
			// and the resulting equation is solved by 'A = _|_ C'
			// The choice of 0 and 1 make 'A' the normalized cross product of 'Z' and 'C'. 
			// NOTE:  'A' lies in the plane of 'Z' and 'C', and is orthogonal to both
			if (Math.Abs(Cprime.X) > 0.00001)
			{
				A.X = -Cprime.Y;
				A.Y = Cprime.X;
				A.Z = 0.0;
			}
			else
			{
				A.X = 0.0;
				A.Y = Cprime.Z;
				A.Z = -Cprime.Y;
			}

			A = NormalizeLatticeVector(A, mt);

			// The cross product of 'A' and 'C' lies in the plane of 'Z' and 'C', and is orthogonal to 'A'
			CMVector B = LatticeVectorCrossProduct(A, C, mt);

			// Build orientation matrix
			CMMatrix mat = new CMMatrix();
			for (int i = 0; i < 3; i++)
			{
				// Columns hold B, A and C as a Cartesian frame; the inverse maps lattice
				// coordinates into it.
				mat.Matrix[i, 0] = B[i];
				mat.Matrix[i, 1] = A[i];
				mat.Matrix[i, 2] = C[i];
			}

			CMMatrix invMat = new CMMatrix();

			CMMatrixMath.Invert(mat, out invMat);

			return invMat;
		}

		public static double LatticeVectorsIncludedAngle(CMVector vecA, CMVector vecB, CMMatrix mt)
		{
			// To calculate the angle between the vectors, convert the metric tensor to a B-matrix
			CMMatrix oMat = OrientationMatrixWithMetricTensor(mt);
			CMVector rotA = vecA.MultiplyMatrix(oMat);
			CMVector rotB = vecB.MultiplyMatrix(oMat);
			return VectorsIncludedAngle(rotA, rotB);
		}

		/// <summary>
		/// Calculates the included angle between plane normals defined by two integer triple indices in the direct lattice.
		/// </summary>
		/// <param name="plane1"></param>
		/// <param name="plane2"></param>
		/// <param name="directMetricTensor"></param>
		/// <returns></returns>
		public static double LatticePlanesIncludedAngle(CMVector plane1, CMVector plane2, CMMatrix directMetricTensor)
		{
			CMVector vb = LatticeVectorFromHKL(plane1.H, plane1.K, plane1.L, directMetricTensor);
			CMVector rb = LatticeVectorFromHKL(plane2.H, plane2.K, plane2.L, directMetricTensor);
			return LatticeVectorsIncludedAngle(vb, rb, directMetricTensor);
		}

		/// <summary>
		/// Given the vector A (a, b, c) in direct space, convert to unit vector in the direction of vec A
		/// given the metric tensor MT.  
		/// </summary>
		/// <param name="vecA"></param>
		/// <param name="mt"></param>
		/// <returns></returns>
		private static CMVector NormalizeLatticeVector(CMVector vecA, CMMatrix mt)
		{
			CMVector temp = vecA.MultiplyMatrix(mt);
			// xA is v·G·v, the squared lattice length; a zero vector or non-positive result gives
			// Infinity or NaN.
			double xA = vecA.X * temp.X + vecA.Y * temp.Y + vecA.Z * temp.Z;
			return vecA.CopyWithScale(1.0 / Math.Sqrt(xA));
		}

		/// <summary>
		/// Determines the lattice vector magnitude for a vector whose components are in 'direct' form (i.e.: multiples of
		/// the unit cell axes), given the direct matrix (A Matrix).
		/// </summary>
		/// <param name="vec"></param>
		/// <param name="mt"></param>
		/// <returns></returns>
		public static double LatticeVectorMagnitude(CMVector vec, CMMatrix mt)
		{
			CMVector rotZ = CMMatrixMath.MultiplyVector(mt, vec);
			double mag = VectorDotProduct(vec, rotZ);

			if (mag > 0.0)
				return Math.Sqrt(mag);
			return 0.0;
		}

		public static double Determinant(this CMMatrix mat)
		{
			return mat.Matrix[0, 0] * (mat.Matrix[1, 1] * mat.Matrix[2, 2] - mat.Matrix[1, 2] * mat.Matrix[2, 1])
			       + mat.Matrix[0, 1] * (mat.Matrix[1, 2] * mat.Matrix[2, 0] - mat.Matrix[1, 0] * mat.Matrix[2, 2])
			       + mat.Matrix[0, 2] * (mat.Matrix[1, 0] * mat.Matrix[2, 1] - mat.Matrix[1, 1] * mat.Matrix[2, 0]);
		}

		/// <summary>
		/// Determines whether the components of two vectors are the same.
		/// </summary>
		/// <param name="vecA"></param>
		/// <param name="vecB"></param>
		/// <param name="maxDifference"></param>
		/// <returns></returns>
		public static bool AreWithinTolerance(CMVector vecA, CMVector vecB, double maxDifference)
		{
			if (Math.Abs(vecA.X - vecB.X) < maxDifference && Math.Abs(vecA.Y - vecB.Y) < maxDifference 
				&& Math.Abs(vecA.Z - vecB.Z) < maxDifference)
				return true;
			return false;
		}


		/// <summary>
		/// Indicates whether vector components lie within two other vectors that define an inclusive range.
		/// </summary>
		/// <param name="vec"></param>
		/// <param name="rangeMin"></param>
		/// <param name="rangeMax"></param>
		public static bool InRange(this CMVector vec, CMVector rangeMin, CMVector rangeMax)
		{
			if (vec.X < rangeMin.X || vec.X > rangeMax.X ||
				vec.Y < rangeMin.Y || vec.Y > rangeMax.Y ||
				vec.Z < rangeMin.Z || vec.Z > rangeMax.Z)
				return false;
			return true;
		}

		public static bool IsInsideCell(this CMVector vec)
		{
			if (vec.X < 0 || vec.Y < 0 || vec.Z < 0)
				return false;
			if (vec.X < 1 && vec.Y < 1 && vec.Z < 1)
				return true;
			return false;
		}


		/// <summary>
		/// Indicates whether vector components lie within (inclusive) two other vectors that define a range.
		/// </summary>
		/// <param name="vec"></param>
		/// <param name="rangeMin"></param>
		/// <param name="rangeMax"></param>
		public static bool InRange(this CMIntVector vec, CMIntVector rangeMin, CMIntVector rangeMax)
		{
			if (vec.X < rangeMin.X || vec.X > rangeMax.X || vec.Y < rangeMin.Y || vec.Y > rangeMax.Y
				|| vec.Z < rangeMin.Z || vec.Z > rangeMax.Z)
				return false;
			return true;
		}

		public static double VectorDotProduct(CMVector vecA, CMVector vecB)
		{
			double a = vecA.X * vecB.X;
			double b = vecA.Y * vecB.Y;
			double c = vecA.Z * vecB.Z;
			return a + b + c;
		}

		private static double VectorsIncludedAngle(CMVector vecA, CMVector vecB)
		{
			// -999.9 is returned when either vector has zero length.
			double angle = -999.9;
			double crossProduct = VectorDotProduct(vecA, vecB);
			double magA = vecA.Magnitude();
			if (magA > 0.0)
			{
				double magB = vecB.Magnitude();
				if (magB > 0.0)
				{
					double n = crossProduct / (magA * magB);
					if (n > 1.0)
						angle = 0.0;
					else if (n < -1.0)
						angle = 180.0;
					else
						angle = CMMath.RadToDeg * Math.Acos(n);
				}
			}
			return angle;
		}

		/// <summary>
		/// Used in Jacaobi.  Performs the Jacobi rotation on an array.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="i"></param>
		/// <param name="j"></param>
		/// <param name="k"></param>
		/// <param name="l"></param>
		/// <param name="s"></param>
		/// <param name="tau"></param>
		/// <remarks>Numerical Recipes Algorithm</remarks>
		private static void Rotate(double[,] a, int i, int j, int k, int l, double s, double tau)
		{
			// This is the Jacobi rotation applied to element pair (i,j) and (k,l), with s = sin
			// and tau = s/(1+cos).
			double g = a[i, j];
			double h = a[k, l];
			a[i, j] = g - s * (h + g * tau);
			a[k, l] = h + s * (g - h * tau);
		}

		/// <summary>
		/// Diagonalizes a symmetric 3x3 Tensor (NOTE: This routine uses zero as the starting
		/// index for array values. The original fortran version used 1.
		/// </summary>
		/// <remarks>Numerical Recipes Algorithm, originally a Jabobi Rotation.</remarks>
		/// <param name="a">Symmetric 3x3 Matrix (2-Dimensional Array)</param>
		/// <param name="d">The squared values of the eigenvalues for the 3x3 Tensor</param>
		/// <param name="v">The eigenvectors for the 3x3 Tensor</param>
		public static void DiagonalizeTensor(double[,] a, double[] d, double[,] v)
		{
			// The matrix is copied into 1-based 4x4 arrays because Jacobian indexes from 1. Row
			// and column 0 are unused. Copying also means the caller's matrix is not destroyed.
			double[,] dm = new double[4, 4];
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
					dm[i + 1, j + 1] = a[i, j];
			}
			int nrot = 0;
			double[] rm = new double[4];
			double[,] cm = new double[4, 4];

			Jacobian(dm, rm, cm, ref nrot);

			for (int i = 0; i < 3; i++)
			{
				d[i] = rm[i + 1];
				// The eigenvectors are the columns of v, matching how the best-fit methods read
				// v[row, index].
				for (int j = 0; j < 3; j++)
					v[i, j] = cm[i + 1, j + 1];
			}
		}

		/// <summary>
		/// Used internally by DiagonalizeTensor.
		/// </summary>
		/// <remarks>Numerical Recipes Algorithm.</remarks>
		/// <param name="a">square 3x3 symmetric tensor matrix, to be diagonalized (destroyed in the process)</param>
		/// <param name="d">3-vector of eigenvalues (of squares, to uniquely determine orientation)</param>
		/// <param name="v">eigenvectors corresponding to eigenvalues in d</param>
		/// <param name="nrot">Number of rotations to diagnonalize the tensor (typically 6-10)</param>
		private static void Jacobian(double[,] a, double[] d, double[,] v, ref int nrot)
		{
			double sm, theta, h, t, c, s, tau;
			double[] bm = new double[4];
			double[] z = new double[4];
			int ip, col, row, sweep;

			// Initialize v to the identity matrix
			const int n = 3;

			for (row = 1; row <= n; row++)
			{
				for (col = 1; col <= n; col++)
					v[row, col] = 0.0;
				v[row, row] = 1.0;
			}

			// Initialize eigenvalues to the diagonal
			for (row = 1; row <= n; row++)
			{
				bm[row] = d[row] = a[row, row];
				z[row] = 0.0;
			}

			// set initial value
			nrot = 0;
			double b;
			// There are at most 50 sweeps. If the off-diagonal sum never reaches exactly 0, the
			// values after the last sweep are kept without error.
			for (sweep = 1; sweep <= 50; sweep++)
			{
				sm = 0.0;

				for (row = 1; row <= n - 1; row++)
				{
					// sum values outside diagonal
					for (col = row + 1; col <= n; col++)
						sm = sm + Math.Abs(a[row, col]);
				}

				// Successful
				if (sm == 0)
					return;

				// Set threshold
				if (sweep < 4)
					b = 0.2 * sm / (n * n);
				else
					b = 0.0;

				for (row = 1; row <= n - 1; row++)
				{
					for (col = row + 1; col <= n; col++)
					{
						tau = 100.0 * Math.Abs(a[row, col]);

						// rotate if decimal places are lost
						if (sweep > 4 && (Math.Abs(d[row]) + tau == Math.Abs(d[row]))
						            && (Math.Abs(d[col]) + tau) == Math.Abs(d[col]))
						{
							a[row, col] = 0.0;
							continue;
						}

						if (Math.Abs(a[row, col]) <= b)
							continue;
						
						// values at which rotation is performed are:
						h = d[col] - d[row];
						// When h dwarfs the element, t ≈ a/h avoids overflow in theta*theta.
						if (Math.Abs(h) + tau == Math.Abs(h))
						{
							t = a[row, col] / h;
						}
						else
						{
							theta = 0.5 * h / a[row, col];
							t = 1.0 / (Math.Abs(theta) + Math.Sqrt(1.0 + theta * theta));

							// Check sign
							if (theta < 0.0)
								t = -t; 
						}

						c = 1.0 / Math.Sqrt(1.0 + t * t);
						s = t * c;
						tau = s / (1.0 + c);
						h = t * a[row, col];
						z[row] = z[row] - h;
						z[col] = z[col] + h;
						d[row] = d[row] - h;
						d[col] = d[col] + h;
						a[row, col] = 0.0;

						// rotate
						for (ip = 1; ip <= row - 1; ip++)
							Rotate(a, ip, row, ip, col, s, tau);
						for (ip = row + 1; ip <= col - 1; ip++)
							Rotate(a, row, ip, ip, col, s, tau);
						for (ip = col + 1; ip <= n; ip++)
							Rotate(a, row, ip, col, ip, s, tau);
						for (ip = 1; ip <= n; ip++)
							Rotate(v, ip, row, ip, col, s, tau);
						nrot = nrot + 1;
					}
				}

				// Post rotation adjustment and reinit of a part of the data 
				for (row = 1; row <= n; row++)
				{
					// Rotation updates are accumulated in z and folded into bm once per sweep,
					// which limits rounding drift in d.
					bm[row] = bm[row] + z[row];
					d[row] = bm[row];
					z[row] = 0.0;
				}
			}
		}

		#endregion		//  Vector Methods

		#region Polar Methods
		public static double Bearing(this CMVector vec)
		{
			CMVector v = Normalize(vec);
			double range = Math.Sqrt(v.X * v.X + v.Y * v.Y);
			double brg = 0.0;
			if (range > 0.01)
			{
				// Dividing by the XY range gives the bearing of the horizontal projection, so it
				// is independent of elevation.
				brg = CMMath.RadToDeg * Math.Acos(v.X / range);
				if (v.Y < 0.0)
					brg = 360.0 - brg;
			}
			return brg;
		}

		public static double Elevation(this CMVector vec)
		{
			CMVector v = Normalize(vec);
			// Asin of the unit Z component gives elevation in -90 to 90 degrees.
			return CMMath.RadToDeg * Math.Asin(v.Z);
		}

		public static CMVector CMVectorFromElevationAndBearing(double elevation, double bearing)
		{
			// Decipher the vector octant from the bearing
			CMVector cmVector = new CMVector(0.0, 0.0, 0.0);
			CMIntVector octant = new CMIntVector(1, 1, 1);

			// Rounding here only counts whole turns for the wraparound. For example, a bearing of
			// 725 rounds to 725, and 725/360 = 2 turns, leaving 5.
			int whole360s = MathExtension.NearestInteger(bearing);
			if (bearing < 0.0)
			{
				bearing += 360 * (1 + Math.Abs(whole360s) / 360);
			}
			else if (bearing > 360.0)
			{
				bearing -= 360 * (whole360s / 360);
			}

			// Clamp elevation to valid range
			if (elevation < 0.0)
				elevation = 0.0;
			else if (elevation > 90.0)
				elevation = 90.0;

			// Convert to radians and solve for Z component
			elevation = MathExtension.DegreesToRadians(elevation);
			cmVector.Z = Math.Sin(elevation);

			// Adust coordinate signs to reflect bearing
			if (bearing > 90.0 && bearing < 270.0)
				octant.X = -1;

			if (bearing > 180.0)
				octant.Y = -1;

			// The exact-angle branches avoid Tan at 90 and 270, where it is infinite, and give
			// clean axis values.
			if ((bearing == 90.0) || (bearing == 270.0))
			{
				cmVector.X = 0.0;
				cmVector.Y = Math.Sqrt(1.0 - cmVector.Z * cmVector.Z);
			}
			else if ((bearing == 0.0) || (bearing == 180) || (bearing == 360))
			{
				cmVector.Y = 0.0;
				cmVector.X = Math.Sqrt(1.0 - cmVector.Z * cmVector.Z);
			}
			else
			{
				// Convert bearing to radians, then divide
				bearing = MathExtension.DegreesToRadians(bearing);
				// From x² + y² = cos²(elev) and y = x·tan(bearing). The magnitudes are taken here,
				// and the octant signs are applied afterwards.
				cmVector.X = Math.Sqrt((1 - Math.Sin(elevation) * Math.Sin(elevation)) / (1 + Math.Tan(bearing) * Math.Tan(bearing)));
				// Rounding can make the radicand slightly negative, which would give NaN.
				cmVector.Y = Math.Sqrt(1.0 - cmVector.Z * cmVector.Z - cmVector.X * cmVector.X);
			}

			cmVector.X *= octant.X;
			cmVector.Y *= octant.Y;
			return cmVector;
		}

		/// <summary>
		/// Calculates the bearing (i.e.: in degrees) for a vector in 2-space.
		/// </summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		public static double BearingForPoint(System.Windows.Point pt)
		{
			System.Windows.Point v = NormalizePoint(pt);
			double range = Math.Sqrt(v.X * v.X + v.Y * v.Y);
			double brg = 0.0;
			if (range > 0.01)
			{
				brg = CMMath.RadToDeg * Math.Acos(v.X / range);
				if (v.Y < 0.0)
					brg = 360.0 - brg;
			}
			return brg;
		}
		#endregion		//  Polar Methods


	}
}
