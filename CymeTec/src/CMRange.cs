/*
 * Holds a double interval as settable Min and Max values with a shallow clone; the constructor
 * does not check that Min is at most Max.
 */
namespace CymeTec
{
    public class CMRange: CMIClone<CMRange>
    {
        public double Min { get; set; }
        public double Max { get; set; }

        public CMRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        #region cloning

        public CMRange Clone()
        {
            return (CMRange)MemberwiseClone();
        }

        #endregion
    }
}
