/*
 * List helpers: one deep-copies a list by cloning each element through ICloneable or CMIClone<T>,
 * and one makes a new empty list of the element type.
 */
using System.Collections.Generic;
using System.Linq;

namespace CymeTec
{
    public static class EnumerableExtensions
    {
        public static IList<T> Clone<T>(this IList<T> listToClone) where T : System.ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }
        
        public static IList<T> CMClone<T>(this IList<T> listToClone) where T : CMIClone<T>
        {
            return listToClone.Select(item => item.Clone()).ToList();
        }
        
        /// <summary>
        /// The collection's contents are never read and it only fixes T, so a fresh empty
        /// List&lt;T&gt; comes back every time.
        /// </summary>
        public static List<T> Empty<T>(this IEnumerable<T> collection)
        {
            return Enumerable.Empty<T>().ToList();
        }
    }
}
