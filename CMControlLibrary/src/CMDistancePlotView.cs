using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CymeTec;

namespace CMControlLibrary
{
	#region CMDistancePlotView
	/// <summary>
	/// Plot view whose x range pans and zooms but stays within XMinLimit and XMaxLimit.
	/// </summary>
	public class CMDistancePlotView : CMPlotView
	{
		private double xMinLimit;

		private double xMaxLimit;

		public double XMinLimit
		{
			get
			{
				return this.xMinLimit;
			}
			set
			{
				if (this.xMinLimit != value)
				{
					this.xMinLimit = value;
					this.OnPropertyChanged("XMinLimit");
				}
			}
		}

		public double XMaxLimit
		{
			get
			{
				return this.xMaxLimit;
			}
			set
			{
				if (this.xMaxLimit != value)
				{
					this.xMaxLimit = value;
					this.OnPropertyChanged("XMaxLimit");
				}
			}
		}

		const double kZoomFraction = 0.05;
		const double kScrollFraction = 0.01;

		public CMDistancePlotView()
		{
			// Limits come from the initial range, and panning may reach twice the initial XMax.
			XMinLimit = XMin;
			XMaxLimit = 2 * XMax;
		}

		public void ExpandYWithFactor(double magnification)
		{
			// Factors within machine epsilon of 1 are skipped. A factor above 1 lowers YMax,
			// stretching values vertically.
			if (Math.Abs(magnification - 1) > MathExtension.MachineEpsilon)
			{
				YMax /= magnification;
				InvalidateVisual();
			}
		}

		public void ExpandXWithFactor(double magnification, double cenFrac)
		{
			// Zooming out is refused once the range already covers both limits.
			if (magnification < 1 && XMin <= XMinLimit && XMax >= XMaxLimit)
				return;

			double width = (XMax - XMin) / magnification;
			// Zooming in stops at a thousandth of the limit span.
			if (width < (XMaxLimit - XMinLimit) / 1000)
				return;

			// xPos keeps its screen fraction. Example: range 0 to 100, cenFrac 0.25 and
			// magnification 2 give xPos 25 and range 12.5 to 62.5.
			double xPos = cenFrac * XMax + (1 - cenFrac) * XMin;
			double dist = xPos - XMin;
			XMin = xPos - (dist / magnification);
			if (XMin < XMinLimit)
			{
				XMin = XMinLimit;
			}
			XMax = XMin + width;
			// Past the right limit the range shifts back at the same width, then is clipped on the
			// left.
			if (XMax > XMaxLimit)
			{
				XMax = XMaxLimit;
				XMin = XMax - width;
				if (XMin < XMinLimit)
				{
					XMin = XMinLimit;
				}
			}
			InvalidateVisual();
		}

		public void ScrollX(double deltaX)
		{
			double newDeltaX = deltaX;
			// A shift past a limit is shortened to reach it. If that crosses the other limit,
			// nothing moves.
			if (deltaX > 0)
			{
				if (XMax + deltaX > XMaxLimit)
				{
					newDeltaX = XMaxLimit - XMax;
					if (XMin + newDeltaX < XMinLimit)
						newDeltaX = 0;
				}
			}
			else if (deltaX < 0)
			{
				if (XMin + deltaX < XMinLimit)
				{
					newDeltaX = XMinLimit - XMin;
					if (XMax + newDeltaX > XMaxLimit)
						newDeltaX = 0;
				}
			}
			if (Math.Abs(newDeltaX) > MathExtension.MachineEpsilon)
			{
				XMin += newDeltaX;
				XMax += newDeltaX;
				InvalidateVisual();
			}
		}

		/// <summary>
		/// Large icon Zoom out button was clicked, zoom out by a factor of 5%.
		/// </summary>
		public void ZoomOut()
		{
			double magnification = 1 / (1 + kZoomFraction);
			ExpandXWithFactor(magnification, 0.5);
		}

		/// <summary>
		/// Large icon Zoom in button was clicked, zoom in by a factor of 5%.
		/// </summary>
		public void ZoomIn()
		{
			double magnification = 1 + kZoomFraction;
			ExpandXWithFactor(magnification, 0.5);
		}

		/// <summary>
		/// Large icon scroll left button was clicked, scroll left by a factor of 1% of visible distance.
		/// </summary>
		public void ScrollLeft()
		{
			double shift = kScrollFraction * (XMax - XMin);
			ScrollX(-shift);
		}

		/// <summary>
		/// Large icon scroll right button was clicked, scroll right by a factor of 1% of visible distance.
		/// </summary>
		public void ScrollRight()
		{
			double shift = kScrollFraction * (XMax - XMin);
			ScrollX(shift);
		}

	}
	#endregion
}
