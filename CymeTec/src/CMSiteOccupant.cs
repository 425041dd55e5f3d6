/*
 * Pairs a Symbol string with an Occupancy double, and provides exact equality, a shallow clone,
 * and two comparison methods for sorting occupants by occupancy.
 */
using System;

namespace CymeTec
{
    public class CMSiteOccupant: ICloneable
    {
        public string Symbol { get; set; }
        public double Occupancy { get; set; }
        public CMSiteOccupant(string symbol, double occupancy)
        {
            Symbol = symbol;
            Occupancy = occupancy;
        }

        public bool IsEqualToOccupant(CMSiteOccupant otherOccupant)
        {
            // The Symbol comparison is ordinal and case-sensitive, and Occupancy must match
            // exactly. A null Symbol on this instance throws.
            return Symbol.Equals(otherOccupant.Symbol) && Occupancy == otherOccupant.Occupancy;
        }

        #region clone

        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion

        #region comparing

        /// <summary>
        /// Fits Comparison&lt;CMSiteOccupant&gt;, for example in List.Sort. Example: 0.3 against
        /// 0.7 returns -1, so 0.3 sorts first. A NaN occupancy fails both tests and compares as
        /// equal to anything.
        /// </summary>
        public static int CompareByOccupancyAscending(CMSiteOccupant theOccupant, CMSiteOccupant occupant)
        {
            if (occupant.Occupancy > theOccupant.Occupancy)
                return -1;
            if (occupant.Occupancy < theOccupant.Occupancy)
                return 1;
            return 0;
        }

        /// <summary>
        /// Mirror of the ascending comparer: 0.3 against 0.7 returns 1, which puts 0.7 first.
        /// </summary>
        public static int CompareByOccupancyDescending(CMSiteOccupant theOccupant, CMSiteOccupant occupant)
        {
            if (occupant.Occupancy > theOccupant.Occupancy)
                return 1;
            if (occupant.Occupancy < theOccupant.Occupancy)
                return -1;
            return 0;
        }

        #endregion
    }
}
