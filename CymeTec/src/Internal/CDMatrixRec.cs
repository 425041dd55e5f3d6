using System;

namespace CymeTec.Internal
{
    /// <summary>
    /// A 3x3 matrix of type T, zero-filled when made.
    /// </summary>
    [Serializable]
    public class CDMatrixRec<T>
    {
        public T[,] Matrix { get; private set; }

        public CDMatrixRec()
        {
            Matrix = new T[3, 3];
        }

        public virtual object Clone()
        {
            CDMatrixRec<T> copy = new CDMatrixRec<T>();
            Array.Copy(Matrix, copy.Matrix, 9);
            return copy;
        }
    }
}
