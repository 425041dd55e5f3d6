/*
 * Double-valued 3D vector on CDVectorRec<double> that adds length calculations, subtraction and
 * multiplication operators, fixed-format text output and cloning. The operators cast both operands
 * down to CDVectorRec<double> so the base record's arithmetic runs, then copy the result into a
 * new CMVector.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization.Formatters.Binary;
using CymeTec.Internal;

namespace CymeTec
{
    [Serializable]
    public class CMVector : CDVectorRec<double>, CMIClone<CMVector>
    {
        /// <summary>
        /// Unlike CMIntVector's parameterless constructor, this one passes explicit zeros to the
        /// base.
        /// </summary>
        public CMVector () : base(0.0, 0.0, 0.0)
        {
        }

        public CMVector (double x, double y, double z) : base(x, y, z)
        {
        }

        public CMVector (CDVectorRec<double> v) : base(v.X, v.Y, v.Z)
        {
        }

        /// <summary>
        /// Returns the magnitude of the vector, or zero if all three values are zero
        /// </summary>
        public double Magnitude ()
        {
            if (X == 0.0 && Y == 0.0 && Z == 0.0) return 0.0;
            // For (3, 4, 0): 9 + 16 + 0 = 25, and the root is 5.
            return Math.Sqrt (X*X + Y*Y + Z*Z);
        }

        /// <summary>
        /// This is a square and tends to avoid a root extraction operation.
        /// That can be important because root extraction is expensive.
        /// </summary>
        public double MagnitudeSquared ()
        {
            // For (3, 4, 0) this gives 25, so comparing it against a squared limit avoids the
            // root.
            return X*X + Y*Y + Z*Z;
        }


        /// <summary>
        /// Finds the difference vector of two vectors
        /// </summary>
        public static CMVector operator - (CMVector v1, CMVector v2)
        {
            // Without the casts the call would resolve to this same operator and recurse; the
            // casts select the base record's operator, and its result is wrapped as a CMVector.
            return new CMVector ((CDVectorRec<double>)v1 - (CDVectorRec<double>)v2);
        }

        public static CMVector operator * (CMVector v1, CMVector v2)
        {
            return new CMVector ((CDVectorRec<double>)v1 * (CDVectorRec<double>)v2);
        }

        /// <summary>
        /// Returns a comma-separated string of X, Y and Z values with 3 digits
        /// after the decimal point
        /// </summary>
        override public string ToString ()
        {
            // InvariantCulture keeps the decimal point a period on any locale, so (1, 2.5, -3)
            // prints as "1.000, 2.500, -3.000".
            return string.Format (CultureInfo.InvariantCulture, "{0:F3}, {1:F3}, {2:F3}", X, Y, Z);
        }

        public CMVector Clone ()
        {
            return new CMVector ((CDVectorRec<double>)this.DeepClone ());
        }
    }
}
