/*
 * Holds the state of a 2D plot for a WPF control: axis ranges, axis and title text, display
 * switches, fonts and the list of CMPlot series to draw. Every public property setter ignores a
 * value equal to the current one and otherwise raises PropertyChanged, so a bound view hears only
 * real changes. A UserControl attached through SetView is the target of InvalidateVisual,
 * SaveAsXPS, CopyToClipboard and Print, so SetView has to run before these have anything to
 * render. AutoScaleXY and AutoScaleY scan every point of every series to reset the axis ranges and
 * then ask the attached control to redraw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Microsoft.Win32;
using System.Printing;
using System.Windows.Documents;
using CymeTec;
using CMWpfUtils;

namespace CMControlLibrary
{
    /// <summary>
    /// Class that represents a plot view 2D axis.
    /// </summary>
    public class CMPlotView : INotifyPropertyChanged
    {
        #region Private Variables

        /// <summary>
        /// Axis limits in data units; the constructor starts them at 0 to 24 on X and 0 to 1 on Y,
        /// and the auto-scale methods replace them from the series data.
        /// </summary>
        private double m_xMin;
        private double m_xMax;
        private double m_yMin;
        private double m_yMax;

        private string m_xAxisLabel;
        private string m_yAxisLabel;
        private string m_xAxisUnits;
        private string m_plotTitle;

        private bool m_showPlotTitle;
        private bool m_showLegend;
        private bool m_showGrid;
        private bool m_showCursor;
        private bool m_showZeroLines;
        private bool m_showXAxisLabels;
        private bool m_showYAxisLabels;

        private double m_histogramInterval;
        private double m_xCursor;

        /// <summary>
        /// Series to draw; the constructor seeds it with one default CMPlot, and both auto-scale
        /// methods walk every series in it.
        /// </summary>
        private List<CMPlot> m_Plots;

        private CMPlotType m_plotType;

        private CMFont m_font;
        private CMFont m_titleFont;

        private bool m_bHideOverlappingLabels;

        /// <summary>
        /// The control attached by SetView; it stays null until then, and InvalidateVisual checks
        /// for that before doing anything.
        /// </summary>
        private UserControl PlotView = null;
        /// <summary>
        /// Captured in SetView from the attached control so InvalidateVisual can run the redraw on
        /// that control's UI thread even when called from another thread.
        /// </summary>
        private Dispatcher PlotViewDispatcher = null;

        private bool m_enabled;

        #endregion Private Variables

        #region Properties

        public double XMin
        {
            get { return m_xMin; }
            set
            {
                // The equality check suppresses redundant notifications; since NaN never equals
                // NaN, assigning NaN raises XMin every time, even when it is already NaN.
                if (m_xMin == value) return;
                m_xMin = value;
                OnPropertyChanged("XMin");
            }
        }

        public double XMax
        {
            get { return m_xMax; }
            set
            {
                if (m_xMax == value) return;

                m_xMax = value;
                OnPropertyChanged("XMax");
            }
        }

        public double YMin
        {
            get { return m_yMin; }
            set
            {
                if (m_yMin == value) return;

                m_yMin = value;
                OnPropertyChanged("YMin");
            }
        }

        public double YMax
        {
            get { return m_yMax; }
            set
            {
                if (m_yMax == value) return;

                m_yMax = value;
                OnPropertyChanged("YMax");
            }
        }

        public string XAxisLabel
        {
            get { return m_xAxisLabel; }
            set
            {
                // Ordinal comparison is case-sensitive, so changing "x" to "X" counts as a change
                // and notifies, while null compared with null counts as no change.
                if (string.Equals(m_xAxisLabel, value, StringComparison.Ordinal)) return;

                m_xAxisLabel = value;
                OnPropertyChanged("XAxisLabel");
            }
        }

        public string YAxisLabel
        {
            get { return m_yAxisLabel; }
            set
            {
                if (string.Equals(m_yAxisLabel, value, StringComparison.Ordinal)) return;

                m_yAxisLabel = value;
                OnPropertyChanged("YAxisLabel");
            }
        }

        public string XAxisUnits
        {
            get { return m_xAxisUnits; }
            set
            {
                if (string.Equals(m_xAxisUnits, value, StringComparison.Ordinal)) return;

                m_xAxisUnits = value;
                OnPropertyChanged("XAxisUnits");
            }
        }

        public string PlotTitle
        {
            get { return m_plotTitle; }
            set
            {
                if (string.Equals(m_plotTitle, value, StringComparison.Ordinal)) return;

                m_plotTitle = value;
                OnPropertyChanged("PlotTitle");
            }
        }

        public bool ShowPlotTitle
        {
            get { return m_showPlotTitle; }
            set
            {
                if (m_showPlotTitle == value) return;

                m_showPlotTitle = value;
                OnPropertyChanged("ShowPlotTitle");
            }
        }

        public bool ShowLegend
        {
            get { return m_showLegend; }
            set
            {
                if (m_showLegend == value) return;

                m_showLegend = value;
                OnPropertyChanged("ShowLegend");
            }
        }

        public bool ShowGrid
        {
            get { return m_showGrid; }
            set
            {
                if (m_showGrid == value) return;

                m_showGrid = value;
                OnPropertyChanged("ShowGrid");
            }
        }

        public bool ShowCursor
        {
            get { return m_showCursor; }
            set
            {
                if (m_showCursor == value) return;

                m_showCursor = value;
                OnPropertyChanged("ShowCursor");
            }
        }

        public bool ShowZeroLines
        {
            get { return m_showZeroLines; }
            set
            {
                if (m_showZeroLines == value) return;

                m_showZeroLines = value;
                OnPropertyChanged("ShowZeroLines");
            }
        }

        public bool ShowXAxisLabels
        {
            get { return m_showXAxisLabels; }
            set
            {
                if (m_showXAxisLabels == value) return;

                m_showXAxisLabels = value;
                OnPropertyChanged("ShowXAxisLabels");
            }
        }

        public bool ShowYAxisLabels
        {
            get { return m_showYAxisLabels; }
            set
            {
                if (m_showYAxisLabels == value) return;

                m_showYAxisLabels = value;
                OnPropertyChanged("ShowYAxisLabels");
            }
        }

        public double HistogramInterval
        {
            get { return m_histogramInterval; }
            set
            {
                if (m_histogramInterval == value) return;

                m_histogramInterval = value;
                OnPropertyChanged("HistogramInterval");
            }
        }

        public double XCursor
        {
            get { return m_xCursor; }
            set
            {
                if (m_xCursor == value) return;

                m_xCursor = value;
                OnPropertyChanged("XCursor");
            }
        }

        public List<CMPlot> Plots
        {
            get { return m_Plots; }
            set
            {
                // Object.Equals on two lists compares references, so assigning a new list notifies
                // even if it holds the same series, while adding to or removing from the current
                // list in place raises nothing.
                if (Object.Equals(m_Plots, value)) return;

                m_Plots = value;
                OnPropertyChanged("Plots");
            }
        }

        public CMPlotType PlotType
        {
            get { return m_plotType; }
            set
            {
                if (m_plotType == value) return;

                m_plotType = value;
                OnPropertyChanged("PlotType");
            }
        }

        public bool HideOverlappingLabels
        {
            get { return m_bHideOverlappingLabels; }
            set
            {
                if (m_bHideOverlappingLabels == value) return;

                m_bHideOverlappingLabels = value;
                OnPropertyChanged("HideOverlappingLabels");
            }
        }

        #endregion Properties

        #region Double-Click event

        /// <summary>
        /// Raised by DoubleClickNotification with whatever point the caller passes in.
        /// </summary>
        public event EventHandler<Point> DoubleClickAtPointEvent;

        #endregion Double-Click event

        #region Font-Related Properties

        public CMFont Font
        {
            get { return m_font; }
            set
            {
                // OnFontChanged runs before the Font notification, so by the time Font listeners
                // are called TitleFont has already been rebuilt and its own notification has been
                // raised.
                if (Object.Equals(m_font, value)) return;

                m_font = value;
                OnFontChanged();
                OnPropertyChanged("Font");
            }
        }

        public CMFont TitleFont
        {
            get { return m_titleFont; }
            // The setter is private because TitleFont is only ever derived from Font in
            // OnFontChanged.
            private set
            {
                if (Object.Equals(m_titleFont, value)) return;

                m_titleFont = value;
                OnPropertyChanged("TitleFont");
            }
        }

        #endregion Font-Related Properties

        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;

                m_enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        #region Constructors

        /// <summary>
        /// All defaults go through the property setters; PrepareTextAttributes comes last, and
        /// assigning Font there also builds TitleFont.
        /// </summary>
        public CMPlotView()
        {
            PlotType = CMPlotType.kPlotTypeArea;
            HistogramInterval = 1;
            XMin = 0;
            XMax = 24;
            YMin = 0;
            YMax = 1;
            Plots = new List<CMPlot>() { new CMPlot() };
            XCursor = 0;
            XAxisLabel = "x";
            YAxisLabel = "y";
            XAxisUnits = "cm-1";
            PlotTitle = "Vibrational Spectrum";
            ShowLegend = false;
            ShowZeroLines = true;
            ShowCursor = false;
            ShowPlotTitle = false;
            ShowGrid = true;
            ShowXAxisLabels = true;
            ShowYAxisLabels = true;
            Enabled = true;
            PrepareTextAttributes();
        }

        #endregion Constructors

        /// <summary>
        /// The null check skips raising the event when nothing has subscribed.
        /// </summary>
        public void DoubleClickNotification(Point pt)
        {
            // call event handler.
            if (DoubleClickAtPointEvent != null)
                DoubleClickAtPointEvent(this, pt);
        }

        /// <summary>
        /// The argument has to be a UserControl: anything else makes the cast yield null, and
        /// reading Dispatcher from it on the next line then throws.
        /// </summary>
        public void SetView(UIElement plotView)
        {
            PlotView = plotView as UserControl;
            PlotViewDispatcher = PlotView.Dispatcher;
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the caller waits until the UI thread has queued the
        /// redraw; when called on the UI thread itself the delegate runs directly.
        /// </summary>
        public void InvalidateVisual() {
            if (PlotView != null)
                PlotViewDispatcher.Invoke(new Action(() => {
                    PlotView?.InvalidateVisual();
                }));
        }

        private void OnFontChanged()
        {
            // The title font keeps the family of Font, uses gray, and is 1.4 times its size; the
            // default 10-point Arial gives a 14-point title.
            TitleFont = new CMFont(Font.FamilyName)
            {
                Color = System.Windows.Media.Colors.Gray,
                Size = Font.Size * 1.4
            };
        }

        private void PrepareTextAttributes()
        {
            // Assigning through the Font property rather than the field is what triggers
            // OnFontChanged and so creates TitleFont.
            Font = new CMFont("Arial") {
                Color = System.Windows.Media.Colors.Gray,
                Size = 10
            };
        }

        #region Drawing

        public void SaveAsXPS()
        {
            // The suggested file name is the plot title; if the dialog is cancelled, nothing is
            // written.
            SaveFileDialog dlg = new SaveFileDialog();

            dlg.RestoreDirectory = true;
            dlg.Filter = "XPS (*.xps)|*.xps";
            dlg.FilterIndex = 1;
            dlg.FileName = this.PlotTitle;

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                ImageUtils.RenderToXPS(PlotView, dlg.FileName);
            }
        }

        public void CopyToClipboard()
        {
            // Draws the plot and axes onto bitmap, except the white background.
            Size imageSize = PlotView.RenderSize;
            // The bitmap is rendered at the control's current on-screen size.
            RenderTargetBitmap bitmap = ImageUtils.RenderToBitmap(PlotView, imageSize.Width, imageSize.Height);

            // Adds the white background to the render target bitmap.
            int width = (int)imageSize.Width;
            // Casting truncates fractional layout sizes, for example 300.6 becomes 300, so the
            // background and the final image use whole-pixel dimensions.
            int height = (int)imageSize.Height;
            Size size = new Size(width, height);
            // Pbgra32 uses 4 bytes per pixel, so a 200 by 100 plot has 800-byte rows and a
            // 80,000-byte buffer.
            int stride = width * 4;
            byte[] pixels = new byte[height * stride];
            // Setting every byte to 255 gives full alpha with all channels at maximum, which in
            // premultiplied BGRA is opaque white.
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = 255;
            BitmapSource sbitmap = BitmapSource.Create(width, height, 96.0, 96.0, PixelFormats.Pbgra32, null, pixels, stride);
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            // Drawing order matters: the white background goes down first and the plot bitmap over
            // it, so areas the plot leaves transparent come out white on the clipboard.
            drawingContext.DrawImage(sbitmap, new Rect(size));
            drawingContext.DrawImage(bitmap, new Rect(size));
            drawingContext.Close();
            Clipboard.SetImage(ImageUtils.RenderToBitmap(drawingVisual,
                imageSize.Width, imageSize.Height));
        }

        public void Print()
        {
            PrintDialog printingDlg = new PrintDialog();

            // Display the dialog, returning false if the user hits cancel
            bool? result = printingDlg.ShowDialog();
            if (result == true)
            {
                UserControl toPrint = PlotView;
                // The control's last arrange rectangle is saved so its on-screen layout can be
                // restored after the print layout is applied.
                Rect extent = ImageUtils.GetPreviousArrangeRect(toPrint);
                RenderTargetBitmap bit = ImageUtils.RenderToBitmap(toPrint, toPrint.RenderSize.Width, toPrint.RenderSize.Height + extent.Top);

                PageImageableArea area = printingDlg.PrintQueue.GetPrintCapabilities(printingDlg.PrintTicket).PageImageableArea;
                // Taking the smaller ratio fits both dimensions and keeps the aspect ratio; for
                // example a 700 by 900 area and a 1000 by 600 plot give min(0.7, 1.5) = 0.7.
                double scale = Math.Min(area.ExtentWidth / toPrint.RenderSize.Width, area.ExtentHeight / toPrint.RenderSize.Height);
                Size extentSize = new Size(area.ExtentWidth, area.ExtentHeight);

                // A plot larger than the imageable area is shrunk into it for printing, then laid
                // out as before.
                Transform screenTransform = toPrint.LayoutTransform;
                // Clamping at 1.0 means a plot smaller than the page prints at its screen size and
                // is never enlarged.
                toPrint.LayoutTransform = new ScaleTransform(Math.Min(scale, 1.0), Math.Min(scale, 1.0));
                toPrint.Measure(extentSize);
                // The plot is laid out at the origin of the printer's imageable area so it is not
                // placed in the unprintable margin.
                toPrint.Arrange(new Rect(new Point(area.OriginWidth, area.OriginHeight), extentSize));

                printingDlg.PrintVisual(toPrint, this.PlotTitle);

                // Putting back the original transform and re-arranging into the saved rectangle
                // returns the on-screen view to its layout from before printing.
                toPrint.LayoutTransform = screenTransform;
                toPrint.Measure(extent.Size);
                toPrint.Arrange(extent);
            }
        }

        #endregion Drawing

        public void AutoScaleXY()
        {
            // Get max and min of X and Y values
            double yMax = Double.MinValue;
            double yMin = Double.MaxValue;
            double xMax = Double.MinValue;
            double xMin = Double.MaxValue;
            int count = 0;
            foreach (CMPlot plot in Plots)
                foreach (Point p in plot.Points)
                {
                    // A point is skipped if either coordinate is NaN; infinite values are not
                    // skipped and would widen the range.
                    if ((!double.IsNaN(p.X)) && (!double.IsNaN(p.Y)))
                    {
                        if (p.Y < yMin)
                            yMin = p.Y;
                        if (p.Y > yMax)
                            yMax = p.Y;
                        if (p.X < xMin)
                            xMin = p.X;
                        if (p.X > xMax)
                            xMax = p.X;
                        count++;
                    }
                }
            // With no usable points (no series, empty series, or all NaN) the ranges are left as
            // they are and no redraw is requested.
            if (count > 0)
            {
                // X gets the exact data span with no padding; if all X values are equal, for
                // example 5, the range becomes 4 to 6 so it never has zero width.
                if (xMax > xMin)
                {
                    this.XMin = xMin;
                    this.XMax = xMax;
                }
                else
                {
                    this.XMin = xMin - 1;
                    this.XMax = xMin + 1;
                }
                if (yMax > yMin)
                {
                    // Y is padded by 5% of its span on each side; data from 2 to 12 has span 10,
                    // giving 1.5 to 12.5.
                    this.YMin = yMin - 0.05 * (yMax - yMin);
                    this.YMax = yMax + 0.05 * (yMax - yMin);
                }
                else
                {
                    // Flat Y data, for example all 3, gets a range of 2 to 4 so the axis never has
                    // zero height.
                    this.YMin = yMin - 1;
                    this.YMax = yMin + 1;
                }
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Only the Y range changes; it is computed from all points in all series, not just those
        /// inside the current X range, and X limits stay as they are.
        /// </summary>
        public void AutoScaleY()
        {
            // Get max and min of Y values
            double yMax = Double.MinValue;
            double yMin = Double.MaxValue;
            int count = 0;
            foreach (CMPlot plot in Plots)
                foreach (Point p in plot.Points)
                {
                    if ((!double.IsNaN(p.X)) && (!double.IsNaN(p.Y)))
                    {
                        if (p.Y < yMin)
                            yMin = p.Y;
                        if (p.Y > yMax)
                            yMax = p.Y;
                        count++;
                    }
                }
            if (count > 0)
            {
                if (yMax > yMin)
                {
                    this.YMin = yMin - 0.05 * (yMax - yMin);
                    this.YMax = yMax + 0.05 * (yMax - yMin);
                }
                else
                {
                    this.YMin = yMin - 1;
                    this.YMax = yMin + 1;
                }
                this.InvalidateVisual();
            }
        }

        #region Change Notification Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the delegate to a local first means a handler removed on another thread between
        /// the null check and the call cannot leave a null to be invoked.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            // Reads the value from the event field into a local variable
            var handler = PropertyChanged;

            // Must check this, since there may be no subscribers
            if (handler != null)
            {
                // The sender is this view and the argument names the property, matching the
                // strings passed by each setter.
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion Change Notification Implementation
    }
}
