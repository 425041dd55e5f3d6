/*
 * Shows a light direction as a point on a circular disc and lets the user drag that point to
 * change it. The LightVector dependency property holds the shared state. Mouse handlers turn the
 * pointer position into a unit vector and assign it, the property callback queues an arrange, and
 * every arrange pass rebuilds the whole drawing. Inside the disc the vector rises out of the
 * screen like a point on a hemisphere; outside it lies flat and points toward the pointer.
 * DrawExtensions supplies the elliptical arcs used to show the bearing.
 */
using CymeTec;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace CMControlLibrary
{
	// ---------------------------------------------------------------------------
	/// <summary>
	/// Interaction logic for CMStereogram.xaml
	/// </summary>
	public partial class CMStereogram
		: UserControl
	{
		// ---------------------------------------------------------------------------
		#region kMarkerRadius
		const double kMarkerRadius = 5;
		#endregion

		// ---------------------------------------------------------------------------
		#region kBorderPixels
		const double kBorderPixels = 7;
		#endregion

		// ---------------------------------------------------------------------------
		#region LightVector
		public CMVector LightVector
		{
			get { return (CMVector)GetValue(LightVectorProperty); }
			set { SetValue(LightVectorProperty, value); }
		}

		/// <summary>
		/// Defaults to (0, 0, 1), straight out of the screen, which Draw places at the centre of
		/// the disc. Two-way binding by default lets drags flow back to a bound source.
		/// </summary>
		public static readonly DependencyProperty LightVectorProperty =
			DependencyProperty.Register("LightVector", typeof(CMVector), typeof(CMStereogram),
				new FrameworkPropertyMetadata(new CMVector(0, 0, 1), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(LightVectorChangedCallback)));


		/// <summary>
		/// Runs on every change, including those made by UpdateVectorWithPoint during a drag, so
		/// the mouse handlers never draw directly.
		/// </summary>
		static public void LightVectorChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CMStereogram lView = d as CMStereogram;
			if (lView != null)
				lView.Update();
		}
		#endregion

		// ---------------------------------------------------------------------------
		#region readonly CMColor kHiliteColorRec
		readonly CMColor kHiliteColorRec = new CMColor(0.227, 0.616, 0.98, 1.0);
		#endregion

		// ---------------------------------------------------------------------------
		#region IsMouseDown	
		bool IsMouseDown;
		#endregion

		// ---------------------------------------------------------------------------
		#region LineColor
		SolidColorBrush LineColor;
		#endregion

		// ---------------------------------------------------------------------------
		#region HiColor
		SolidColorBrush HiColor;
		#endregion

		// ---------------------------------------------------------------------------
		#region Construction

		public CMStereogram()
		{
			InitializeComponent();
			IsMouseDown = false;

			// Create colors
			HiColor = new SolidColorBrush(Color.FromScRgb((float)kHiliteColorRec.Alpha, (float)kHiliteColorRec.Red, (float)kHiliteColorRec.Green, (float)kHiliteColorRec.Blue));
			LineColor = Brushes.DarkGray;
			// Frozen brushes are immutable, so they can be shared by every element Draw creates on
			// each pass.
			HiColor.Freeze();
			LineColor.Freeze();
		}
		#endregion

		// ---------------------------------------------------------------------------
		#region Update
		public void Update()
		{
			// Queues InvalidateArrange on the control's dispatcher instead of calling it at once,
			// so the layout pass, and Draw with it, runs later from the queue.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(InvalidateArrange));
		}
		#endregion

		// ---------------------------------------------------------------------------
		#region Drawing

		void Draw()
		{
			// Builds the complete picture on a new Canvas and replaces Content with it, so nothing
			// from the previous pass is kept. Children are added in drawing order, rim first and
			// marker last, so the marker stays on top.
			Canvas lCanvas = new Canvas();

			// Circle		
			double lRad = Radius();
			Point lPoint = CircleCentre();
			Ellipse lEllipse = new Ellipse();
			lEllipse.Width = lEllipse.Height = lRad * 2.0;
			lEllipse.Stroke = LineColor;
			lEllipse.Fill = Brushes.White;
			lCanvas.Children.Add(lEllipse);

			// Light vector
			CMVector lLV = CMVectorMath.Normalize(LightVector);
			// Projects the unit vector straight down onto the disc, negating Y because screen Y
			// grows downward. For r = 50, the vector (0.6, 0, 0.8) lands 30 pixels right of
			// centre, and (0, 1, 0) lands on the rim straight above.
			Point lPt = new Point(lPoint.X + lRad * lLV.X, lPoint.Y - lRad * lLV.Y);
			Line lLine = new Line();
			lLine.X1 = lPt.X; lLine.Y1 = lPt.Y;
			lLine.X2 = lPoint.X; lLine.Y2 = lPoint.Y;
			lLine.Stroke = LineColor;
			lCanvas.Children.Add(lLine);

			// Angle
			double lAngle = CMVectorMath.Bearing(lLV);
			CMVector lLV2 = CMVectorMath.CMVectorFromElevationAndBearing(0.0, lAngle);
			Line lLineH = new Line();
			lLineH.X1 = lPt.X; lLineH.Y1 = lPt.Y;
			lLineH.X2 = lPoint.X + lRad * lLV2.X; lLineH.Y2 = lPoint.Y - lRad * lLV2.Y;
			lLineH.Stroke = HiColor;
			lCanvas.Children.Add(lLineH);

			// Angle detail
			double lAngleH = -lAngle;
			// The bearing is used here as degrees. This highlighted arc sweeps from angle 0, the
			// rightmost rim point, by the negated bearing. The next arc sweeps 360 minus the
			// bearing from the same start. For a bearing of 30 the two arcs cover -30 and 330
			// degrees and end at the same point.
			var lArcGeometry = DrawExtensions.CreateArcDrawingGeometry(CircleRect(), 0.0, lAngleH);
			Path lBearingPath = new Path { Stroke = HiColor };
			lBearingPath.Data = lArcGeometry;
			lCanvas.Children.Add(lBearingPath);

			//Full circle
			var lFullArc = DrawExtensions.CreateArcDrawingGeometry(CircleRect(), 0.0, 360.0 + lAngleH);
			Path lFullArcBearingPath = new Path { Stroke = LineColor };
			lFullArcBearingPath.Data = lFullArc;
			lCanvas.Children.Add(lFullArcBearingPath);
				
			SolidColorBrush lFillColor = Brushes.White;
			if (IsMouseDown)
				lFillColor = new SolidColorBrush(Color.FromArgb(255, 222, 222, 222));
				
			// Marker							 
			Ellipse lMarkerEllipse = new Ellipse();
			lMarkerEllipse.Width = lMarkerEllipse.Height = kMarkerRadius * 2;			
			lMarkerEllipse.Stroke = LineColor;
			lMarkerEllipse.Fill = lFillColor;
			DropShadowEffect lEffect = new DropShadowEffect
			{
				BlurRadius = 5.0,
				Color = Colors.LightGray,
				ShadowDepth = 1.0
			};
			lMarkerEllipse.Effect = lEffect;
			// Canvas positions set the top-left corner, so the marker is shifted by its radius to
			// centre it on lPt.
			Canvas.SetLeft(lMarkerEllipse, lPt.X - kMarkerRadius);
			Canvas.SetTop(lMarkerEllipse, lPt.Y - kMarkerRadius);

			lCanvas.Children.Add(lMarkerEllipse);

			Content = lCanvas;
		}
		#endregion

		// ---------------------------------------------------------------------------
		#region ArrangeOverride
		protected override Size ArrangeOverride(Size finalSize)
		{
			// Drawing happens on every arrange pass, so anything that invalidates arrange, such as
			// Update or OnLostMouseCapture, causes a complete rebuild.
			Draw();

			return base.ArrangeOverride(finalSize);
		}
		#endregion

		// ---------------------------------------------------------------------------
		#region Mouse Event Handlers
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			IsMouseDown = true;
			// Capture keeps mouse moves and the button-up coming while the pointer is outside the
			// control, so dragging past the rim still updates the vector.
			this.CaptureMouse();
			RedrawWithEvent(e);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			IsMouseDown = false;
			this.ReleaseMouseCapture();
			RedrawWithEvent(e);
		}

		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			base.OnLostMouseCapture(e);
			// Capture lost without a button-up, e.g. to another window, ends the drag too.
			IsMouseDown = false;
			InvalidateArrange();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (IsMouseDown)
				RedrawWithEvent(e);
		}

		Rect CircleRect()
		{
			// Uses the Width and Height properties rather than the arranged size, so the drawing
			// depends on both being set on the control.
			return new Rect(new Size(Width, Height));
		}

		double Radius()
		{
			Rect lRect = CircleRect();
			return 0.5 * lRect.Size.Width;
		}

		Point CircleCentre()
		{
			Rect lRect = CircleRect();
			return new Point(lRect.Width * 0.5, lRect.Height * 0.5);
		}

		void RedrawWithEvent(MouseEventArgs theEvent)
		{
			Point lPt = theEvent.GetPosition(this);
			Point lCenter = CircleCentre();
			
			// Get loc of mouse pt as from center of circle
			Point lMousePt = new Point(lPt.X - lCenter.X, lPt.Y - lCenter.Y);
			UpdateVectorWithPoint(lMousePt);
		}

		void UpdateVectorWithPoint(Point pt)
		{
			double lRad = Radius();
			// Z starts at 1 only as a flag. Any offset coordinate beyond the radius clears it,
			// which skips the hemisphere step and leaves the vector in the screen plane.
			double lZ = 1.0;

			// Bounds check x and y
			if (pt.X > lRad)
				lZ = 0.0;
			else if (pt.X < -lRad)
				lZ = 0.0;
			if (pt.Y > lRad)
				lZ = 0.0;
			else if (pt.Y < -lRad)
				lZ = 0.0;

			if (lZ > 0.0)
			{
				// Distance from center along light (go around edges if that
				// straight line is too short for radius)
				double lDistSq = lRad * lRad - pt.X * pt.X - pt.Y * pt.Y;
				
				// Inside the disc the point is lifted onto a hemisphere of radius r. With r = 50
				// and offset (30, 0), r² - x² - y² = 1600, so Z = 40, and normalizing gives (0.6,
				// 0, 0.8). On or outside the rim Z stays 0: offset (30, -40) gives (0.6, 0.8, 0)
				// after the Y flip.
				if (lDistSq > 0.0)
					lZ = Math.Sqrt(lDistSq);
				else
					lZ = 0.0;
			}

			// Normalize - if not exactly at center
			double lNorm = 1.0 / Math.Sqrt(pt.X * pt.X + pt.Y * pt.Y + lZ * lZ);

			// y flip accounts for different coordinate systems (wpf vs math-world)
			LightVector = new CMVector(pt.X * lNorm, -pt.Y * lNorm, lZ * lNorm);		
		}
		#endregion
	}

	/////////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// Canvas extensions for drawing arcs
	/// </summary>
	public static class DrawExtensions
	{
		/// <summary>
		/// Returns an open arc along the ellipse inscribed in rect, from startDegrees running
		/// sweepDegrees further. Angles start at the rect's right-middle point. Because screen Y
		/// points down, a positive sweep turns clockwise on screen: start 0 with sweep 90 ends at
		/// the bottom-middle point.
		/// </summary>
		public static StreamGeometry CreateArcDrawingGeometry(Rect rect, double startDegrees, double sweepDegrees)
		{
			double startRadians = startDegrees * Math.PI / 180.0;
			double sweepRadians = sweepDegrees * Math.PI / 180.0;
			double x = rect.Width / 2.0;
			double y = rect.Height / 2.0;
			

			// Compute the start point on the ellipse.
			double startX = rect.X + x + Math.Cos(startRadians) * x;
			double startY = rect.Y + y + Math.Sin(startRadians) * y;

			// Compute the end point on the ellipse using the start and sweep angle.
			double endX = rect.X + x + Math.Cos(startRadians + sweepRadians) * x;
			double endY = rect.Y + y + Math.Sin(startRadians + sweepRadians) * y;

			// Create the arc geometry.
			StreamGeometry geometry = new StreamGeometry();
			using (StreamGeometryContext ctx = geometry.Open())
			{
				// With start 0, as in Draw, this only asks whether the sweep exceeds 180 degrees.
				// Sweeps of -30 and 330 share both end points and differ only in this flag and in
				// the direction.
				bool isLargeArc = Math.Abs(sweepDegrees - startDegrees) > 180.0;
				SweepDirection sweepDirection = sweepDegrees < 0.0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;

				// Neither filled nor closed, so only the stroke appears, drawn with the brush of
				// the Path that holds this geometry.
				ctx.BeginFigure(new Point(startX, startY), false/* is filled */, false /* is closed */);
				ctx.ArcTo(new Point(endX, endY), new Size(x, y), 0, isLargeArc, sweepDirection, true /* is stroked */, false /* is smooth join */);
			}
			return geometry;
		}
	}
}
