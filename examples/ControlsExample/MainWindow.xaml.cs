/*
 * A demonstration window that exposes a toolbar and a site-occupancy model for XAML binding. It
 * fills the named plot with two sampled curves and adds toolbar items that zoom, switch the plot
 * type and toggle the legend.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CMControlLibrary;
using CymeTec;
using Prism.Commands;

namespace ControlsExample
{
    public partial class MainWindow : Window
    {
        public CMToolbar Toolbar { get; private set; }

        public VMSiteOccupancy<VMOccupant> Sites { get; private set; }

        public MainWindow()
        {
            Toolbar = new CMToolbar();
            Sites = new VMSiteOccupancy<VMOccupant>(
                new List<VMOccupant> { new VMOccupant { Site = "Fe", Occupancy = 0.6 }, new VMOccupant { Site = "Mn", Occupancy = 0.4 } },
                null, () => new VMOccupant { Site = "New" });
            // Set before InitializeComponent so bindings to Toolbar and Sites find this window
            // when the XAML loads.
            DataContext = this;
            InitializeComponent();

            // plot is the element named in the XAML; its view must be a CMDistancePlotView, or
            // this cast throws.
            CMDistancePlotView view = (CMDistancePlotView)plot.PlotView;
            view.XAxisLabel = "Distance";
            view.XAxisUnits = "Å";
            view.YAxisLabel = "Count";
            view.ShowLegend = true;
            CMPlot first = Curve("First", new CMColor(0.1, 0.3, 0.9), x => 1.2 + Math.Sin(x));
            // Marks the first curve's maximum: 1.2 + sin(pi/2) = 2.2.
            first.Labels.Add(new CMPlotLabel { Text = "Peak", Point = new Point(Math.PI / 2, 2.2) });
            view.Plots = new List<CMPlot> { first, Curve("Second", new CMColor(0.9, 0.3, 0.1), x => 0.6 + 0.5 * Math.Cos(x / 2)) };
            // Called after Plots is assigned, so the scale covers both curves.
            view.AutoScaleY();

            Toolbar.AddItem(new CMToolbarItem { Text = "Zoom In", ExecuteCommand = new DelegateCommand(view.ZoomIn) });
            Toolbar.AddItem(new CMToolbarItem { Text = "Zoom Out", ExecuteCommand = new DelegateCommand(view.ZoomOut) });
            Toolbar.AddItem(new CMSpaceToolbarItem());
            CMToolbarMultiItem plotType = new CMToolbarMultiItem { Text = "Plot Type" };
            plotType.AddItem(new CMToolbarItem { Text = "Line", ExecuteCommand = new DelegateCommand(() => view.PlotType = CMPlotType.kPlotTypeLine) });
            plotType.AddItem(new CMToolbarItem { Text = "Area", ExecuteCommand = new DelegateCommand(() => view.PlotType = CMPlotType.kPlotTypeArea) });
            plotType.AddItem(new CMToolbarItem { Text = "Histogram", ExecuteCommand = new DelegateCommand(() => view.PlotType = CMPlotType.kPlotTypeHistogram) });
            Toolbar.AddItem(plotType);
            CMToolbarTwoStatesItem legend = new CMToolbarTwoStatesItem { Text = "Legend", IsChecked = true, Alignment = HorizontalAlignment.Right };
            // Assigned after construction so the lambda can read the item's own IsChecked when it
            // runs.
            legend.ExecuteCommand = new DelegateCommand(() => view.ShowLegend = legend.IsChecked);
            Toolbar.AddItem(legend);
            // Called last, once every item is added.
            Toolbar.CommitDefaultToolbar();
        }

        /// <summary>
        /// Samples y from 0 to 24 in steps of 0.25, which is exact in binary, giving 97 points
        /// including both ends.
        /// </summary>
        static CMPlot Curve(string title, CMColor color, Func<double, double> y)
        {
            CMPlot plot = new CMPlot { Title = title, Color = color, Opacity = 0.6, LineWidth = 2 };
            for (double x = 0; x <= 24; x += 0.25)
                plot.Points.Add(new Point(x, y(x)));
            return plot;
        }
    }
}
