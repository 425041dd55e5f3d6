/*
 * Orders strings so that runs of digits compare by numeric value, by splitting each string into
 * alternating text and number parts. The split parts are cached per string in a dictionary that
 * lasts as long as the comparer. Compare needs that cache, so the instance must not be used after
 * Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CymeTec
{
    /// <summary>
    /// This IComparer "Naturally sorts" strings like "Text1, Text2, Text10, Text30, Text200"
    /// instead of the typical computer sort of "Text1, Text10, Text2, Text200, Text30".
    /// Spaces are ignored, and the split strings are cached until the comparer is disposed.
    /// </summary>
    /// <remarks>
    /// Use it like this:
    /// 
    ///  using (NewNaturalComparer eltor = new NewNaturalComparer())
    ///  {
    ///    Data.Sort(delegate(ListSource x, ListSource y) { return eltor.Compare(x.Name, y.Name); });
    ///  }
    /// </remarks>

    public class NewNaturalComparer : Comparer<string>, IDisposable
    {
        /// <summary>
        /// Keyed by the original string, before spaces are removed. It grows with every distinct
        /// string compared, and Dictionary is not thread-safe, so one instance should not be used
        /// from several threads at once.
        /// </summary>
        Dictionary<string, string[]> table;

        public 
        NewNaturalComparer()
        {
            table = new Dictionary<string, string[]>();
        }

        public void 
        Dispose()
        {
            table.Clear();
            table = null;
        }

        public override int Compare(string x, string y)
        {
            // Equal strings return 0 without touching the cache.
            if (x == y)
                return 0;

            string[] xParts, yParts;
            if (!table.TryGetValue(x, out xParts))
            {
                // The capturing group keeps the digit runs in the result, so "Text10b" splits into
                // "Text", "10", "b", and "10a" splits into "", "10", "a" with an empty leading
                // part.
                xParts = Regex.Split(x.Replace(" ", ""), "([0-9]+)");
                table.Add(x, xParts);
            }
            if (!table.TryGetValue(y, out yParts))
            {
                yParts = Regex.Split(y.Replace(" ", ""), "([0-9]+)");
                table.Add(y, yParts);
            }

            // Even positions always hold text, possibly empty, and odd positions hold digit runs,
            // so text meets text and numbers meet numbers; "Text2" against "Text10" compares "2"
            // with "10".
            for (int i = 0; i < xParts.Length && i < yParts.Length; i++)
            {
                if (xParts[i] != yParts[i])
                {
                    // Numbers that differ only in leading zeros leave it to the later parts.
                    int partResult = PartCompare(xParts[i], yParts[i]);
                    if (partResult != 0)
                        return partResult;
                }
            }
            // The shorter string comes first.
            if (yParts.Length > xParts.Length)
            {
                // All shared parts matched, so the string with fewer parts sorts first; "a" gives
                // one part and "a1" gives three ("a", "1", ""), so "a" comes first.
                return -1;
            }
            else if (xParts.Length > yParts.Length)
            {
                return 1;
            }
            else
            {
                // Also reached when strings differ only by leading zeros, such as "x01" and "x1",
                // so distinct strings can compare as 0.
                return 0;
            }
        }

        /// <summary>
        /// Parts that both parse as long compare numerically, so 2 comes before 10. Text parts,
        /// empty parts and digit runs too long for a long fall back to culture-sensitive string
        /// comparison.
        /// </summary>
        private static int PartCompare(string left, string right)
        {
            long x;
            if (!long.TryParse(left, out x))
                return left.CompareTo(right);

            long y;
            if (!long.TryParse(right, out y))
                return left.CompareTo(right);

            return x.CompareTo(y);
        }
    }
}
