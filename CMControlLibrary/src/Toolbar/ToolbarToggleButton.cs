using System.Windows;
using System.Windows.Controls.Primitives;

namespace CMControlLibrary.Toolbar
{
    /// <summary>
    /// One button of a MultiToolbarItem. It shows the toolbar item in its DataContext, and
    /// Position says where it stands in the group, so that only the outer corners are rounded.
    /// </summary>
    public class ToolbarToggleButton : ToggleButton
    {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position",
            typeof(HorizontalAlignment), typeof(ToolbarToggleButton), new FrameworkPropertyMetadata(HorizontalAlignment.Center));

        static ToolbarToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolbarToggleButton),
                new FrameworkPropertyMetadata(typeof(ToolbarToggleButton)));
        }

        public HorizontalAlignment Position
        {
            get { return (HorizontalAlignment)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }
    }
}
