using System.Collections.Generic;

namespace CymeTec
{
    public class CDVectorRecEqualityComparer : IEqualityComparer<CMIntVector>
    {
        // Vectors are equal if their contents are equal.
        public bool Equals(CMIntVector v1, CMIntVector v2)
        {
            // Check for null values basically.
            if (v2 == null && v1 == null) { return true; }
            else if (v1 == null | v2 == null) { return false; }

            dynamic x1 = v1.X;
            dynamic y1 = v1.Y;
            dynamic z1 = v1.Z;
            dynamic x2 = v2.X;
            dynamic y2 = v2.Y;
            dynamic z2 = v2.Z;
            if (x1 == x2 && y1 == y2 && z1 == z2) { return true; }
            else { return false; }
        }

        // If Equals() returns true for a pair of objects
        // then GetHashCode() must return the same value for these objects.
        public int GetHashCode(CMIntVector v)
        {
            // This is extremely easy to do right thanks to XOR.
            dynamic x = v.X;
            dynamic y = v.Y;
            dynamic z = v.Z;
            return (x ^ y ^ z).GetHashCode();
        }
    }
}
