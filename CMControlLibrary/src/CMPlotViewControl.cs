using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CymeTec;
using CMWpfUtils;

namespace CMControlLibrary
{
	/// <summary>
	/// Draws a CMPlotView: axes with tick labels, grid, zero lines, axis labels, title, the plots
	/// with their labels, the legend and the cursor. A double-click reports the data point to the
	/// view, a press on the shown cursor line drags it, and any other press goes to
	/// OnSingleLeftClick.
	/// </summary>
	public class CMPlotViewControl : UserControl
	{
		const double kGap = 4;              // Space between text and lines, in pixels.
		const double kTickLength = 4;
		const double kCursorGrab = 4;       // A press this close to the cursor line drags it.
		const double kArrowLength = 12;     // Distance from a label's anchor to its box.

		static readonly Pen GridPen = MakePen(Color.FromRgb(225, 225, 225), 1);
		static readonly Pen ZeroPen = MakePen(Colors.DarkGray, 1);
		static readonly Pen AxisPen = MakePen(Colors.Gray, 1);
		static readonly Pen CursorPen = MakePen(Colors.Red, 1);
		static readonly Brush ShadowBrush = MakeBrush(Color.FromArgb(64, 0, 0, 0), 1);

		CMPlotView plotView;

		#region Properties
		/// <summary>
		/// The view drawn here. Setting it hands this control to the view and redraws on each of
		/// its changes.
		/// </summary>
		public CMPlotView PlotView
		{
			get { return plotView; }
			set
			{
				if (plotView == value)
					return;
				if (plotView != null)
					plotView.PropertyChanged -= PlotView_PropertyChanged;
				plotView = value;
				if (plotView != null)
				{
					plotView.SetView(this);
					plotView.PropertyChanged += PlotView_PropertyChanged;
				}
				InvalidateVisual();
			}
		}

		public bool ShowCursor
		{
			get { return PlotView.ShowCursor; }
			set { PlotView.ShowCursor = value; }
		}

		public double XMin { get { return PlotView.XMin; } }

		public double XMax { get { return PlotView.XMax; } }

		/// <summary>
		/// True while the cursor line is being dragged.
		/// </summary>
		public bool DragCursor { get; private set; }

		/// <summary>
		/// The plot area inside the axes, as laid out by the last draw.
		/// </summary>
		public Rect GraphBounds { get; private set; }

		/// <summary>
		/// How long the last draw took.
		/// </summary>
		public TimeSpan PlotTime { get; private set; }
		#endregion

		public CMPlotViewControl()
		{
			GraphBounds = new Rect(0, 0, 1, 1);
		}

		void PlotView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (CheckAccess())
				InvalidateVisual();
			else
				Dispatcher.BeginInvoke(new Action(InvalidateVisual));
		}

		#region Coordinates
		public double XValueForPoint(double x)
		{
			return XMin + (x - GraphBounds.Left) / GraphBounds.Width * (XMax - XMin);
		}

		double YValueForPoint(double y)
		{
			return PlotView.YMin + (GraphBounds.Bottom - y) / GraphBounds.Height * (PlotView.YMax - PlotView.YMin);
		}

		/// <summary>
		/// The point on the x axis at the given x value.
		/// </summary>
		public Point PointForXValue(double x)
		{
			return PointForValue(x, PlotView.YMin);
		}

		Point PointForValue(double x, double y)
		{
			return new Point(GraphBounds.Left + (x - XMin) / (XMax - XMin) * GraphBounds.Width,
				GraphBounds.Bottom - (y - PlotView.YMin) / (PlotView.YMax - PlotView.YMin) * GraphBounds.Height);
		}
		#endregion

		#region Mouse
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			if (PlotView == null)
				return;
			Point ptAt = e.GetPosition(this);
			if (e.ClickCount == 2)
			{
				PlotView.DoubleClickNotification(new Point(XValueForPoint(ptAt.X), YValueForPoint(ptAt.Y)));
			}
			else if (ShowCursor && Math.Abs(ptAt.X - PointForXValue(PlotView.XCursor).X) <= kCursorGrab)
			{
				DragCursor = true;
				CaptureMouse();
			}
			else
			{
				OnSingleLeftClick(e);
			}
		}

		/// <summary>
		/// A single press that is not on the cursor line.
		/// </summary>
		protected virtual void OnSingleLeftClick(MouseButtonEventArgs e)
		{
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (DragCursor)
				PlotView.XCursor = Math.Max(XMin, Math.Min(XMax, XValueForPoint(e.GetPosition(this).X)));
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			if (DragCursor)
			{
				DragCursor = false;
				ReleaseMouseCapture();
			}
		}
		#endregion

		#region Drawing
		protected override void OnRender(DrawingContext dc)
		{
			Stopwatch watch = Stopwatch.StartNew();
			base.OnRender(dc);
			Size size = RenderSize;
			// Transparent, so the whole control takes the mouse but copies stay see-through.
			dc.DrawRectangle(Brushes.Transparent, null, new Rect(size));
			CMPlotView view = PlotView;
			if (view == null || !(view.XMax > view.XMin) || !(view.YMax > view.YMin))
				return;

			double lineHeight = MakeText("0", view.Font).Height;
			double top = kGap;
			if (view.ShowPlotTitle)
				top += MakeText(view.PlotTitle, view.TitleFont).Height + kGap;
			double bottom = kGap + kTickLength + (view.ShowXAxisLabels ? 2 * (lineHeight + kGap) : 0);
			double height = Math.Max(1, size.Height - top - bottom);

			List<double> yTicks = Ticks(view.YMin, view.YMax, height);
			List<FormattedText> yLabels = yTicks.Select(t => MakeText(FormatTick(t), view.Font)).ToList();
			double left = kGap + kTickLength;
			if (view.ShowYAxisLabels)
				left += yLabels.Select(t => t.Width).DefaultIfEmpty(0).Max() + lineHeight + 2 * kGap;
			double right = kGap + MakeText(FormatTick(view.XMax), view.Font).Width / 2;
			GraphBounds = new Rect(left, top, Math.Max(1, size.Width - left - right), height);
			Rect bounds = GraphBounds;
			List<double> xTicks = Ticks(view.XMin, view.XMax, bounds.Width);

			if (view.ShowGrid)
			{
				foreach (double x in xTicks.Select(t => PointForXValue(t).X))
					dc.DrawLine(GridPen, new Point(x, bounds.Top), new Point(x, bounds.Bottom));
				foreach (double y in yTicks.Select(t => PointForValue(0, t).Y))
					dc.DrawLine(GridPen, new Point(bounds.Left, y), new Point(bounds.Right, y));
			}
			if (view.ShowZeroLines)
			{
				Point zero = PointForValue(0, 0);
				if (view.XMin < 0 && view.XMax > 0)
					dc.DrawLine(ZeroPen, new Point(zero.X, bounds.Top), new Point(zero.X, bounds.Bottom));
				if (view.YMin < 0 && view.YMax > 0)
					dc.DrawLine(ZeroPen, new Point(bounds.Left, zero.Y), new Point(bounds.Right, zero.Y));
			}

			List<CMPlot> plots = (view.Plots ?? new List<CMPlot>()).Where(p => p != null && p.Visible).ToList();
			dc.PushClip(new RectangleGeometry(bounds));
			foreach (CMPlot plot in plots)
				DrawPlot(dc, view, plot);
			dc.Pop();

			// Axes with their ticks and tick labels.
			dc.DrawRectangle(null, AxisPen, bounds);
			for (int i = 0; i < yTicks.Count; i++)
			{
				double y = PointForValue(0, yTicks[i]).Y;
				dc.DrawLine(AxisPen, new Point(bounds.Left - kTickLength, y), new Point(bounds.Left, y));
				if (view.ShowYAxisLabels)
					dc.DrawText(yLabels[i], new Point(bounds.Left - kTickLength - kGap - yLabels[i].Width, y - yLabels[i].Height / 2));
			}
			foreach (double t in xTicks)
			{
				double x = PointForXValue(t).X;
				dc.DrawLine(AxisPen, new Point(x, bounds.Bottom), new Point(x, bounds.Bottom + kTickLength));
				if (view.ShowXAxisLabels)
				{
					FormattedText label = MakeText(FormatTick(t), view.Font);
					dc.DrawText(label, new Point(x - label.Width / 2, bounds.Bottom + kTickLength + kGap));
				}
			}

			// Axis labels, with the units on the x axis.
			if (view.ShowXAxisLabels)
			{
				string caption = string.IsNullOrEmpty(view.XAxisUnits) ? view.XAxisLabel : string.Format("{0} ({1})", view.XAxisLabel, view.XAxisUnits);
				FormattedText text = MakeText(caption, view.Font);
				dc.DrawText(text, new Point(bounds.Left + (bounds.Width - text.Width) / 2, bounds.Bottom + kTickLength + lineHeight + 2 * kGap));
			}
			if (view.ShowYAxisLabels)
			{
				FormattedText text = MakeText(view.YAxisLabel, view.Font);
				Point centre = new Point(kGap + text.Height / 2, bounds.Top + bounds.Height / 2);
				dc.PushTransform(new RotateTransform(-90, centre.X, centre.Y));
				dc.DrawText(text, new Point(centre.X - text.Width / 2, centre.Y - text.Height / 2));
				dc.Pop();
			}
			if (view.ShowPlotTitle)
			{
				FormattedText text = MakeText(view.PlotTitle, view.TitleFont);
				dc.DrawText(text, new Point((size.Width - text.Width) / 2, kGap));
			}

			List<Rect> labelFrames = new List<Rect>();
			foreach (CMPlot plot in plots)
				DrawLabels(dc, view, plot, labelFrames);
			if (view.ShowLegend)
				DrawLegend(dc, view, plots, bounds);
			if (view.ShowCursor && view.XCursor >= view.XMin && view.XCursor <= view.XMax)
			{
				double x = PointForXValue(view.XCursor).X;
				dc.DrawLine(CursorPen, new Point(x, bounds.Top), new Point(x, bounds.Bottom));
			}
			PlotTime = watch.Elapsed;
		}

		/// <summary>
		/// Draws one plot by the view's PlotType: a line, an area down to zero (also for a plot
		/// that asks to be filled from zero), or histogram bars HistogramInterval wide.
		/// </summary>
		void DrawPlot(DrawingContext dc, CMPlotView view, CMPlot plot)
		{
			List<Point> points = plot.Points.Where(p => !double.IsNaN(p.X) && !double.IsNaN(p.Y)).ToList();
			if (points.Count == 0)
				return;
			Brush brush = MakeBrush(ToColor(plot.Color), plot.Opacity);
			Pen pen = new Pen(brush, plot.LineWidth);
			pen.Freeze();

			if (view.PlotType == CMPlotType.kPlotTypeHistogram)
			{
				double half = view.HistogramInterval / 2;
				foreach (Point p in points)
					dc.DrawRectangle(brush, null, new Rect(PointForValue(p.X - half, 0), PointForValue(p.X + half, p.Y)));
			}
			else
			{
				if (view.PlotType == CMPlotType.kPlotTypeArea || plot.FillFromZero)
				{
					StreamGeometry area = new StreamGeometry();
					using (StreamGeometryContext ctx = area.Open())
					{
						ctx.BeginFigure(PointForValue(points[0].X, 0), true, true);
						ctx.PolyLineTo(points.Select(p => PointForValue(p.X, p.Y)).ToList(), true, true);
						ctx.LineTo(PointForValue(points[points.Count - 1].X, 0), true, true);
					}
					area.Freeze();
					dc.DrawGeometry(brush, null, area);
				}
				StreamGeometry line = new StreamGeometry();
				using (StreamGeometryContext ctx = line.Open())
				{
					ctx.BeginFigure(PointForValue(points[0].X, points[0].Y), false, false);
					ctx.PolyLineTo(points.Skip(1).Select(p => PointForValue(p.X, p.Y)).ToList(), true, true);
				}
				line.Freeze();
				dc.DrawGeometry(null, pen, line);
			}

			if (plot.MarkerStyle == CMMarkerStyle.kMarkerStyleCircle)
			{
				foreach (Point p in points)
					dc.DrawEllipse(brush, null, PointForValue(p.X, p.Y), plot.MarkerSize / 2, plot.MarkerSize / 2);
			}
		}

		/// <summary>
		/// Draws each label in a box above its anchor and stores the box in its Frame. With
		/// HideOverlappingLabels, a label whose box overlaps one already drawn is left out.
		/// </summary>
		void DrawLabels(DrawingContext dc, CMPlotView view, CMPlot plot, List<Rect> drawn)
		{
			foreach (CMPlotLabel label in plot.Labels.Where(l => !string.IsNullOrEmpty(l.Text)))
			{
				Color color = ToColor(label.Color);
				FormattedText text = MakeText(label.Text, view.Font);
				text.SetForegroundBrush(MakeBrush(color, 1));
				Point anchor = PointForValue(label.Point.X, label.Point.Y);
				double width = (label.Rotate ? text.Height : text.Width) + 2 * kGap;
				double height = (label.Rotate ? text.Width : text.Height) + 2 * kGap;
				double lift = label.ShowArrowHead ? kArrowLength : kGap;
				Rect frame = new Rect(anchor.X - width / 2, anchor.Y - lift - height, width, height);
				if (view.HideOverlappingLabels && drawn.Any(r => r.IntersectsWith(frame)))
					continue;
				drawn.Add(frame);
				label.Frame = frame;

				Pen pen = MakePen(color, 1);
				if (label.ShowShadow)
					dc.DrawRectangle(ShadowBrush, null, Rect.Offset(frame, 3, 3));
				if (label.ShowFrame)
					dc.DrawRectangle(Brushes.White, null, frame);
				if (label.ShowOutline)
					dc.DrawRectangle(null, pen, frame);
				if (label.ShowArrowHead)
				{
					dc.DrawLine(pen, new Point(anchor.X, frame.Bottom), anchor);
					StreamGeometry head = new StreamGeometry();
					using (StreamGeometryContext ctx = head.Open())
					{
						ctx.BeginFigure(anchor, true, true);
						ctx.LineTo(new Point(anchor.X - 3, anchor.Y - 6), true, false);
						ctx.LineTo(new Point(anchor.X + 3, anchor.Y - 6), true, false);
					}
					head.Freeze();
					dc.DrawGeometry(pen.Brush, null, head);
				}
				Point centre = new Point(frame.Left + frame.Width / 2, frame.Top + frame.Height / 2);
				if (label.Rotate)
					dc.PushTransform(new RotateTransform(-90, centre.X, centre.Y));
				dc.DrawText(text, new Point(centre.X - text.Width / 2, centre.Y - text.Height / 2));
				if (label.Rotate)
					dc.Pop();
			}
		}

		/// <summary>
		/// A box in the top right corner of the graph naming each plot beside a sample of its line.
		/// </summary>
		void DrawLegend(DrawingContext dc, CMPlotView view, List<CMPlot> plots, Rect bounds)
		{
			const double sample = 20;
			List<FormattedText> titles = plots.Select(p => MakeText(p.Title, view.Font)).ToList();
			if (titles.Count == 0)
				return;
			double rowHeight = titles.Max(t => t.Height);
			double width = sample + 3 * kGap + titles.Max(t => t.Width);
			Rect box = new Rect(bounds.Right - width - kGap, bounds.Top + kGap, width, titles.Count * rowHeight + 2 * kGap);
			dc.DrawRectangle(Brushes.White, AxisPen, box);
			for (int i = 0; i < plots.Count; i++)
			{
				double y = box.Top + kGap + i * rowHeight;
				dc.DrawLine(new Pen(MakeBrush(ToColor(plots[i].Color), plots[i].Opacity), Math.Max(2, plots[i].LineWidth)),
					new Point(box.Left + kGap, y + rowHeight / 2), new Point(box.Left + kGap + sample, y + rowHeight / 2));
				dc.DrawText(titles[i], new Point(box.Left + 2 * kGap + sample, y));
			}
		}

		/// <summary>
		/// Tick values at AxisUtilities.AxisInterval steps, for an axis drawn over the given pixels.
		/// </summary>
		static List<double> Ticks(double min, double max, double pixels)
		{
			List<double> ticks = new List<double>();
			double interval = AxisUtilities.AxisInterval(max - min, pixels / (max - min));
			if (!(interval > 0))
				return ticks;
			double first = Math.Ceiling(min / interval - 1e-9);
			for (int i = 0; i < 1000; i++)
			{
				double t = (first + i) * interval;
				if (t > max + interval * 1e-9)
					break;
				ticks.Add(t);
			}
			return ticks;
		}

		static string FormatTick(double value)
		{
			return value.ToString("G6", CultureInfo.CurrentCulture);
		}

		FormattedText MakeText(string text, CMFont font)
		{
			return new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
				new Typeface(font.FamilyName), font.Size, MakeBrush(font.Color, 1), VisualTreeHelper.GetDpi(this).PixelsPerDip);
		}

		/// <summary>
		/// The colour's channels; a plot's transparency comes from its Opacity.
		/// </summary>
		static Color ToColor(CMColor color)
		{
			return Color.FromScRgb(1.0f, (float)color.Red, (float)color.Green, (float)color.Blue);
		}

		static Brush MakeBrush(Color color, double opacity)
		{
			SolidColorBrush brush = new SolidColorBrush(color) { Opacity = opacity };
			brush.Freeze();
			return brush;
		}

		static Pen MakePen(Color color, double width)
		{
			Pen pen = new Pen(MakeBrush(color, 1), width);
			pen.Freeze();
			return pen;
		}
		#endregion
	}
}
