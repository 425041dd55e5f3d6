/*
 * Lays out toolbar children in three horizontal groups: left items packed from the left edge,
 * right items packed so the group ends at the right edge, and centered or stretched items packed
 * as one block centered between them. The first pass sums each group's desired width, and the
 * second arranges each child at its group's running offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CMControlLibrary
{
    public class CMToolBarPanel : ToolBarPanel
    {
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var children = InternalChildren;

            var isHorizontal = Orientation == Orientation.Horizontal;

            var rectLeft = new Rect(arrangeSize);

            var rectCenter = new Rect(arrangeSize);

            var rectRight = new Rect(arrangeSize);

            var offsetLeft = 0d;

            var offsetCenter = 0d;

            var offsetRight = 0d;

            var desiredCenterSize = 0d;

            var desiredLeftSize = 0d;

            var desiredRightSize = 0d;

            for (int i = 0, count = children.Count; i < count; i++)
            {
                var child = (FrameworkElement)children[i];

                var alignment = child.HorizontalAlignment;

                // An item whose DataContext is a CMIToolBarItem takes that item's alignment
                // instead of its own HorizontalAlignment, and both passes resolve it the same way
                // so the summed widths match the placements.
                var toolbarItem = child.DataContext as CMIToolBarItem;

                if (toolbarItem != null)
                {
                    alignment = toolbarItem.Alignment;
                }

                // Stretch is grouped with Center, so a stretched item gets only its desired width.
                if (alignment == HorizontalAlignment.Center || alignment == HorizontalAlignment.Stretch)
                {
                    desiredCenterSize += child.DesiredSize.Width;
                }
                else if (alignment == HorizontalAlignment.Left)
                {
                    desiredLeftSize += child.DesiredSize.Width;
                }
                else if (alignment == HorizontalAlignment.Right)
                {
                    desiredRightSize += child.DesiredSize.Width;
                }
            }

            // Centers the center block in the space left between the left and right groups; for
            // example, width 300, left 60, right 40 and center 100 give 60 + 100 - 50 = 110.
            rectCenter.X = desiredLeftSize + (arrangeSize.Width - desiredRightSize - desiredLeftSize) * 0.5 - desiredCenterSize * 0.5;

            // A center block wider than the free space starts right after the left group rather
            // than overlapping it.
            if (rectCenter.X < desiredLeftSize)
            {
                rectCenter.X = desiredLeftSize;
            }

            // Starts the right group so that its last item ends at the right edge.
            rectRight.X = arrangeSize.Width - desiredRightSize;

            for (int i = 0, count = children.Count; i < count; i++)
            {
                // Align each ToolbarItem based upon its horizontal alignment
                var child = (FrameworkElement)children[i];

                var alignment = child.HorizontalAlignment;

                var toolbarItem = child.DataContext as CMIToolBarItem;

                if (toolbarItem != null)
                {
                    alignment = toolbarItem.Alignment;
                }

                if (!isHorizontal)
                {
                    continue;
                }

                if (alignment == HorizontalAlignment.Center || alignment == HorizontalAlignment.Stretch)
                {
                    // X advances by the previous item's width, which is zero for the first item,
                    // so the items in a group sit side by side.
                    rectCenter.X += offsetCenter;
                    // Expand the rectangle by the desired width of the previous item
                    offsetCenter = child.DesiredSize.Width;
                    rectCenter.Width = offsetCenter;
                    // The height is the panel's height, or a taller child's desired height.
                    rectCenter.Height = Math.Max(arrangeSize.Height, child.DesiredSize.Height);

                    child.Arrange(rectCenter);
                }
                else if (alignment == HorizontalAlignment.Left)
                {
                    rectLeft.X += offsetLeft;
                    // Expand the rectangle by the desired width of the previous item
                    offsetLeft = child.DesiredSize.Width;
                    rectLeft.Width = offsetLeft;
                    rectLeft.Height = Math.Max(arrangeSize.Height, child.DesiredSize.Height);
                    child.Arrange(rectLeft);
                }
                else if (alignment == HorizontalAlignment.Right)
                {
                    rectRight.X += offsetRight;
                    // Expand the rectangle by the desired width of the previous item
                    offsetRight = child.DesiredSize.Width;
                    rectRight.Width = offsetRight;
                    rectRight.Height = Math.Max(arrangeSize.Height, child.DesiredSize.Height);

                    child.Arrange(rectRight);
                }
            }

            // The panel reports using the whole arrange size.
            return arrangeSize;
        }
    }
}
