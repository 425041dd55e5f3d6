/*
 * Generic three-component vector with interchangeable axis names and index access. Subtraction and
 * cross product are computed through dynamic, so they work for any T whose - and * operators exist
 * at run time.
 */
using System;

namespace CymeTec.Internal
{
    /// <summary>
    /// Three components of type T. X1/X2/X3, H/K/L and U/V/W are other names for X, Y and Z.
    /// </summary>
    [Serializable]
    public class CDVectorRec<T>
    {
        public T X { get; set; }
        public T Y { get; set; }
        public T Z { get; set; }

        public CDVectorRec()
        {
        }

        public CDVectorRec(T x, T y, T z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public T X1 { get { return X; } set { X = value; } }
        public T X2 { get { return Y; } set { Y = value; } }
        public T X3 { get { return Z; } set { Z = value; } }

        public T H { get { return X; } set { X = value; } }
        public T K { get { return Y; } set { Y = value; } }
        public T L { get { return Z; } set { Z = value; } }

        public T U { get { return X; } set { X = value; } }
        public T V { get { return Y; } set { Y = value; } }
        public T W { get { return Z; } set { Z = value; } }

        /// <summary>
        /// Index 0 to 2 maps to X, Y and Z; any other index throws IndexOutOfRangeException.
        /// </summary>
        public T this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: X = value; break;
                    case 1: Y = value; break;
                    case 2: Z = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Component difference v1 - v2
        /// </summary>
        public static CDVectorRec<T> operator -(CDVectorRec<T> v1, CDVectorRec<T> v2)
        {
            // The operators bind at run time: a T without them throws RuntimeBinderException, and
            // a null operand throws NullReferenceException.
            dynamic x1 = v1.X, y1 = v1.Y, z1 = v1.Z;
            return new CDVectorRec<T>((T)(x1 - v2.X), (T)(y1 - v2.Y), (T)(z1 - v2.Z));
        }

        /// <summary>
        /// Cross product v1 x v2
        /// </summary>
        public static CDVectorRec<T> operator *(CDVectorRec<T> v1, CDVectorRec<T> v2)
        {
            dynamic x1 = v1.X, y1 = v1.Y, z1 = v1.Z;
            // Example: (1, 0, 0) x (0, 1, 0) gives (0*0 - 0*1, 0*0 - 1*0, 1*1 - 0*0) = (0, 0, 1).
            // Order matters, since swapping the operands negates the result.
            return new CDVectorRec<T>((T)(y1 * v2.Z - z1 * v2.Y), (T)(z1 * v2.X - x1 * v2.Z), (T)(x1 * v2.Y - y1 * v2.X));
        }

        public CDVectorRec<T> DeepClone()
        {
            // Returns a new vector with the same component values; components of a reference type
            // are shared, not copied.
            return new CDVectorRec<T>(X, Y, Z);
        }
    }
}
