/*
 * Compares CMIntVector instances by their X, Y and Z values instead of by reference, so equal
 * vectors match as keys in hash-based collections.
 */
using System.Collections.Generic;

namespace CymeTec
{
    /// <summary>
    /// XOR ignores component order, so (1, 2, 3) and (3, 2, 1) share a hash; that is allowed,
    /// because only equal vectors must hash alike.
    /// </summary>
    public class CDVectorRecEqualityComparer : IEqualityComparer<CMIntVector>
    {
        // Vectors are equal if their contents are equal.
        public bool Equals(CMIntVector v1, CMIntVector v2)
        {
            // Check for null values basically.
            if (v2 == null && v1 == null) { return true; }
            else if (v1 == null | v2 == null) { return false; }

            if (v1.X == v2.X && v1.Y == v2.Y && v1.Z == v2.Z) { return true; }
            else { return false; }
        }

        // If Equals() returns true for a pair of objects
        // then GetHashCode() must return the same value for these objects.
        public int GetHashCode(CMIntVector v)
        {
            // This is extremely easy to do right thanks to XOR.
            return (v.X ^ v.Y ^ v.Z).GetHashCode();
        }
    }
}
