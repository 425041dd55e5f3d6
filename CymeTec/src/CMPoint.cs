using System;

namespace CymeTec
{
	/// <summary>
	/// Double precision implementation of a Point class
    /// </summary>
	public class CMPoint
	{
        public double X { get; set; }
        public double Y { get; set; }

		public CMPoint()
		{
			// Explicit start at the origin; doubles would otherwise already default to zero.
			X=Y=0;
		}
	}
}
