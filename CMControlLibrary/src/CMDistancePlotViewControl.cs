using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CMControlLibrary
{
	/// <summary>
	/// Control wrapper around the plot view, with support for the
	/// the panning with mouse down and scrolling with mouse wheel.
	/// </summary>
	public class CMDistancePlotViewControl : CMPlotViewControl
	{
		const int MOUSEWHEELDELTA = 120;
		const double PlotTimeSafetyFactor = 1.5;
		const double TouchTimeThreshold = 1.5;
		#region Member variables
		bool Dragging;              //Indicates if mouse is down on graph so it can be panned.
		bool HasDragged;            //Mouse has dragged while down.
		double DragStartPosition;   //The start x coordinate for the drag (to calculate how long we dragged)
		double DragDeltaX;          //Final distance to drag (typically 0).
		DateTime DragTime;          //Last time we dragged something the distance without redrawing.
		DateTime SaveTouchTime;     //Save time for consolidated handling of touch/mouse events.
		double SaveDeltaX;          //Save zoom factor for consolidated handling of touch/mouse events.
		double SaveDeltaY;          //Save zoom factor for consolidated handling of touch/mouse events.
		#endregion

		/// <summary>
		/// Null whenever PlotView is not a CMDistancePlotView.
		/// </summary>
		CMDistancePlotView DistancePlotView => PlotView as CMDistancePlotView;

		public CMDistancePlotViewControl()
		{
			SaveDeltaX = 1;
			PlotView = new CMDistancePlotView();
		}

	#region Event handlers
		/// <summary>
		/// Starts a pan only when the cursor itself is not being dragged. HasDragged lets mouse-up
		/// tell a plain click from a pan.
		/// </summary>
		protected override void OnSingleLeftClick(MouseButtonEventArgs e)
		{
			if (!DragCursor)
			{
				Dragging = true;
				HasDragged = false;
				DragStartPosition = e.GetPosition(this).X;
				DragDeltaX = 0;
				DragTime = DateTime.Now;
			}
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			Point ptAt = e.GetPosition(this);

			//This is not dragging so must have been sIngle click.
			Dragging = false;
			if (!DragCursor)
			{
				Mouse.OverrideCursor = null;
				// A press with no movement toggles the cursor, and showing it places it at the
				// clicked distance.
				if (!HasDragged)
				{
					if (ShowCursor)
					{
						ShowCursor = false;
						InvalidateVisual();
					}
					else
					{
						ShowCursor = true;
						PlotView.XCursor = XValueForPoint(ptAt.X);
						InvalidateVisual();
					}
				}
			}
			base.OnMouseLeftButtonUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			Point ptAt = e.GetPosition(this);
			if (Dragging)
			{
				double fDeltaX = ptAt.X - DragStartPosition;
				// Moving the start point means each event applies only the step since the previous
				// one.
				DragStartPosition = ptAt.X;
				// Pixels become axis units, negated so a drag to the right moves the view toward
				// lower distances. Example: a 200 px graph showing 0 to 1000, dragged 20 px right,
				// gives -100.
				double fDistanceMove = (XMax - XMin) / GraphBounds.Width * -fDeltaX + DragDeltaX;
				if (Math.Abs(fDistanceMove) > 0)
				{
					HasDragged = true;
					DateTime CurrentTime = DateTime.Now;
					DistancePlotView.ScrollX(fDistanceMove);
					DragTime = CurrentTime;
					DragDeltaX = 0;
				}
			}
			else
			{
				base.OnMouseMove(e);
			}
			e.Handled = true;
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			double fNewFactor = SaveDeltaX * (1 + e.Delta / MOUSEWHEELDELTA);
			double fNewDelta = e.Delta + SaveDeltaY;
			TimeSpan oSinceLastTouch = DateTime.Now - SaveTouchTime;
			// Zooms only once the safety window since the last applied wheel event has passed.
			// Earlier events are accumulated instead.
			if (oSinceLastTouch.TotalMilliseconds > (PlotTimeSafetyFactor * PlotTime.TotalMilliseconds))
			{
				if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) == true)
				{
					Point ptAt = e.GetPosition(this);
					// The pointer x is made relative to the plotted range's left edge, so the zoom
					// centres on the distance under it. Each notch zooms by 10%.
					Point ptOffset = PointForXValue(XMin);
					ptAt.X -= ptOffset.X;
					DistancePlotView.ExpandXWithFactor(1 + Math.Sign(e.Delta) * 0.1, ptAt.X / GraphBounds.Width);
				}
				else
				{
					// Example: a delta of 120 on a 600 px graph gives factor 1.2.
					double fFractionalDelta = fNewDelta / GraphBounds.Height;
					DistancePlotView.ExpandYWithFactor(1 + fFractionalDelta);
				}
				SaveTouchTime = DateTime.Now;
				SaveDeltaX = 1;
				SaveDeltaY = 0;
			}
			else
			{
				SaveDeltaX = fNewFactor;
				SaveDeltaY = fNewDelta;
			}
		}
		#endregion
	}
}
