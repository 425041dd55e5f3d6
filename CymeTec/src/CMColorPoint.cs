/*
 * Groups a color with a point and a normal vector as settable properties.
 */
namespace CymeTec
{
    public class CMColorPoint
    {
        public CMColor ColorRec { get; set; }
        public CMVector Point { get; set; }
        public CMVector Normal { get; set; }
    }
}
