/*
 * Integer 3D vector on CDVectorRec<int> that can be built empty, from three components or from any
 * CDVectorRec<int>, and cloned into a separate CMIntVector.
 */
using System;
using CymeTec.Internal;

namespace CymeTec
{
    [Serializable]
    public class CMIntVector : CDVectorRec<int>, CMIClone<CMIntVector>
    {
        public CMIntVector ()
        {
        }

        public CMIntVector (int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public CMIntVector (CDVectorRec<int> v) : base (v.X, v.Y, v.Z)
        {
        }
        
        public CMIntVector Clone ()
        {
            // The cast lets the copy constructor rewrap DeepClone's result as a CMIntVector.
            return new CMIntVector ((CDVectorRec<int>)this.DeepClone ());
        }
    }
}
