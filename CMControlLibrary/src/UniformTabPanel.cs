using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CMControlLibrary
{
    /// <summary>
    /// Lays children out in one row. Each column is the panel width divided by the child count, or
    /// wider when a child needs more room.
    /// </summary>
    public class UniformTabPanel : Panel
    {
        double _rowHeight;

        /// <summary>
        /// Keyboard settings are overridden once for the type, so every instance behaves as a
        /// single tab stop.
        /// </summary>
        static UniformTabPanel()
        {
            // When the user presses TAB to change focus, he doesn't want to move around in the panel,
            // he wants to skip over it. Set up the panel so it behaves as one "tab stop". 
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(
                typeof(UniformTabPanel),
                new FrameworkPropertyMetadata(KeyboardNavigationMode.Once));
            // When he hits an arrow key inside the panel, he does want to move around. So set the
            // initial state for directional navigation to "Cycle", which means the user will get
            // trapped (and not leave the panel) when he presses an arrow key
            KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(
                typeof(UniformTabPanel),
                new FrameworkPropertyMetadata(KeyboardNavigationMode.Cycle));
        }
        protected override Size MeasureOverride(Size availableSize)
        {
            double maxWidth = 0;
            _rowHeight = 0;
            double requiredWidth = 0;

            //Allow all child elements to measure themselves.
            //Accumulate the max row height and the running total width throughout
            //the loop.
            foreach (UIElement element in this.Children)
            {
                element.Measure(availableSize);
                // These sizes leave out the child's margins.
                Size desiredSize = GetDesiredSizeLessMargin(element);
                _rowHeight = Math.Max(_rowHeight, desiredSize.Height);
                requiredWidth += desiredSize.Width;
                maxWidth = Math.Max(maxWidth, desiredSize.Width);
            }
                        
            // Asks for every child at the widest child's width so the tabs can be equal. Example:
            // widths 40, 70 and 55 ask for 210.
            requiredWidth = maxWidth * Children.Count;

            return new Size(requiredWidth, _rowHeight);
        }
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Point currentLocation = new Point();
            // With no children the panel arranges to zero width, as it measures.
            var columnwidth = (Children.Count > 0) ? arrangeSize.Width / Children.Count : 0;

            foreach(UIElement element in this.Children)            
            {
                // Column width only grows. A wider child sets the width for itself and for every
                // child after it.
                if(element.DesiredSize.Width >= columnwidth)
                {
                    columnwidth = element.DesiredSize.Width;
                }

                element.Arrange(new Rect(currentLocation, new Size(columnwidth, _rowHeight)));
                currentLocation.X += columnwidth;
            }           

            // Reports the final column width times the child count. Example: 300 wide, 3 children
            // and none over 100 gives 300.
            arrangeSize.Width = columnwidth * Children.Count;     
            arrangeSize.Height = _rowHeight;

            return arrangeSize;
        }

        /// <summary>
        /// Desired size minus margins, floored at zero on each axis.
        /// </summary>
        private Size GetDesiredSizeLessMargin(UIElement element)
        {
            Thickness margin = (Thickness)element.GetValue(FrameworkElement.MarginProperty);
            return new Size(
              Math.Max(0, element.DesiredSize.Width - (margin.Left + margin.Right)),
              Math.Max(0, element.DesiredSize.Height - (margin.Top + margin.Bottom)));
        }      
    }
}
