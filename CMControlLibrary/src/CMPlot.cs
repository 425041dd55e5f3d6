using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using CymeTec;

namespace CMControlLibrary
{
    /// <summary>
    /// The text and anchor for a single annotation on a plot.
    /// </summary>
    public class CMPlotLabel
    {
        public string Text { get; set; }

        // Needed for Log-scale axes:
        public DataPoint DataPoint { get; set; }

        // The actual position of the anchor, in coordinate-space.
        public Point Point { get; set; }

        // The total frame of the drawn label
        public Rect Frame { get; set; }

        public CMColor Color { get; set; }

        // Whether text should be rotated 90 degrees
        public Boolean Rotate { get; set; }
        
        // Whether a pointer should be drawn to the anchor
        public Boolean ShowArrowHead { get; set; }
        
        // Whether the frame of the label box should be drawn
        public Boolean ShowFrame { get; set; }
        
        // Whether the outline of the label box should be drawn
        public Boolean ShowOutline { get; set; }
        
        // Whether the label should have a "shadow" drawn beneath it trailing towards the bottom-right.
        public Boolean ShowShadow { get; set; }
        
        // Where in relation to the anchor point the label box should be drawn.
        public CMLabelAlignment Alignment { get; set; }

        /// <summary>
        /// By default a label sits above its anchor, with a pointer and an outline but no frame,
        /// shadow or rotation.
        /// </summary>
        public CMPlotLabel()
        {
            Point = new Point();
            Text = null;
            ShowArrowHead = true;
            ShowOutline = true;
            ShowFrame = false;
            ShowShadow = false;
            Rotate = false;
            Alignment = CMLabelAlignment.Top;
            Color = new CymeTec.CMColor(0.0, 0.0, 0.0, 1.0);

            DataPoint = new DataPoint();
            Frame = new Rect();
        }
    }

    /// <summary>
    /// One data series with its drawing style and labels.
    /// </summary>
    public class CMPlot
    {
        #region Properties

        public Boolean FillFromZero { get; set; }
        public Boolean Visible { get; set; }
        public List<Point> Points { get; set; }
        public List<CMPlotLabel> Labels { get; set; }
        public double LineWidth { get; set; }
        public CMLineStyle LineStyle { get; set; }
        public CMMarkerStyle MarkerStyle { get; set; }
        public double MarkerSize { get; set; }
        public CMColor Color { get; set; }
        public double Opacity { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Bounds are inclusive. Passing 0 for both bounds means no limit.
        /// </summary>
        public double YMaxInRange(double xMin, double xMax)
        {
            Boolean bFound = false;
            double yMax = double.MinValue;
            // Searches all points rather than only the single X value 0.
            if ((xMin == 0) && (xMax == 0)) {
                xMin = double.MinValue;
                xMax = double.MaxValue;
            }
            foreach (Point p in Points)
            {
                if ((p.X < xMin) || (p.X > xMax))
                    continue;
                // NaN Y values never compare greater, so they are never picked.
                if (p.Y > yMax)
                {
                    bFound = true;
                    yMax = p.Y;
                }
            }
            // Returns 0 both when no point lies in range and when the true maximum is 0.
            if (bFound)
                return yMax;
            else
                return 0;
        }

        /// <summary>
        /// Linearly interpolates Y at x. With fewer than two points it returns 0.
        /// </summary>
        public double YValueAtX(double x)
        {
            if (Points.Count < 2)
                return 0;

            Point aPoint = Points.First();
            double minX = aPoint.X;
            double minY = aPoint.Y;
            aPoint = Points.Last();
            double maxX = aPoint.X;
            double maxY = aPoint.Y;
            List<Point> points = Points;
            // The swap and the reversed list let the rest work whichever end holds the smaller X.
            if (maxX < minX)
            {
                double xx = maxX;
                maxX = minX;
                minX = xx;
                double yy = maxY;
                maxY = minY;
                minY = yy;
                points = Enumerable.Reverse(Points).ToList();
            }
            // Outside the data, the Y of the nearest end is returned rather than extrapolated.
            if (x < minX)
                return minY;
            if (x > maxX)
                return maxY;
            // Guesses the index as if X were evenly spaced. With 11 points at X = 0, 10, ... 100
            // and x = 37, k = 3.7, which truncates to 3.
            int k = (int)((x - minX) / (maxX - minX) * (points.Count - 1));    // First guess
            if (k < 0 || k >= points.Count)
                return 0;
            aPoint = points[k];
            double testX = aPoint.X;
            int lo = k;
            int hi = k;
            // Adust hi and lo until they span x
            if (testX < x)
            {
                lo = k;
                hi = k + 1;
                for (int i = hi; i < points.Count; i++)
                {
                    aPoint = points[i];
                    if (aPoint.X < x)
                        lo = i;
                    else
                    {
                        hi = i;
                        break;
                    }
                }
            }
            else if (testX > x)
            {
                hi = k;
                lo = k - 1;
                for (int i = lo; i >= 0; i--)
                {
                    aPoint = points[i];
                    if (aPoint.X < x)
                    {
                        lo = i;
                        break;
                    }
                    else
                        hi = i;
                }
            }
            else
                return aPoint.Y;
            // Now points[lo].X <= x <= points[hi].X, so interpolate
            Point lopt = points[lo];
            Point hipt = points[hi];
            // In the example, f = (37 − 30) / (40 − 30) = 0.7 of the way from Points[3] to
            // Points[4].
            double f = (x - lopt.X) / (hipt.X - lopt.X);
            return lopt.Y + f * (hipt.Y - lopt.Y);
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// The default series is visible, solid, one unit wide, with no markers and no points.
        /// </summary>
        public CMPlot()
        {
            // Set-up defaults

            Title = "Plot";
            Visible = true;
            FillFromZero = false;
            LineWidth = 1;
            LineStyle = CMLineStyle.kLineStyleSolid;
            MarkerStyle = CMMarkerStyle.kMarkerStyleNone;
            MarkerSize = 4;
            Color = new CymeTec.CMColor((byte)0, (byte)0, (byte)0, (byte)1);
            Opacity = 1;
            Points = new List<Point>();
            Labels = new List<CMPlotLabel>();
        }

        #endregion Constructor

    }
}
