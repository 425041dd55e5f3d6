/*
 * Holds three double coefficients and an integer Focus, with parameterless defaults of 0.75, 0.5,
 * 1.0 and 30. The class offers a tolerant equality check and a memberwise clone, and is marked
 * Serializable.
 */
using System;

namespace CymeTec
{
    [Serializable]
    public class CMReflectivity : CMIClone<CMReflectivity>
    {
        #region Constructors

        public CMReflectivity()
        {
            Ambient = 0.75;
            Diffuse = 0.5;
            Specular = 1.0;
            Focus = 30;
        }
        public CMReflectivity(double ambient, double diffuse, double specular, int focus)
        {
            Ambient = ambient;
            Diffuse = diffuse;
            Specular = specular;
            Focus = focus;
        }

        #endregion

        #region Properties
        public double Ambient { get; set; }
        public double Diffuse { get; set; }
        public double Specular { get; set; }
        public int Focus { get; set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// Compares this with rec2
        /// </summary>
        public bool AreEqual(CMReflectivity rec2)
        {
            // Focus must match exactly, while the three doubles may each differ by less than
            // 0.001, so 0.5 and 0.5009 count as equal. A null rec2 throws.
            if (this.Focus == rec2.Focus &&
                Math.Abs(this.Ambient - rec2.Ambient) < 0.001 &&
                Math.Abs(this.Diffuse - rec2.Diffuse) < 0.001 &&
                Math.Abs(this.Specular - rec2.Specular) < 0.001)
                return true;
            return false;
        }

        #endregion

        #region CMIClone

        /// <summary>
        /// All four properties are value types, so the memberwise copy shares no state with the
        /// source.
        /// </summary>
        public virtual CMReflectivity Clone()
        {
            return (CMReflectivity)MemberwiseClone();
        }

        #endregion
    }
}
