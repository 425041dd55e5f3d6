using System.Windows.Media;

namespace CMWpfUtils
{
    /// <summary>
    /// A font family with its size in device-independent units and its colour.
    /// </summary>
    public class CMFont
    {
        public string FamilyName { get; set; }

        public double Size { get; set; }

        public Color Color { get; set; }

        public CMFont(string familyName)
        {
            FamilyName = familyName;
            Size = 12;
            Color = Colors.Black;
        }
    }
}
