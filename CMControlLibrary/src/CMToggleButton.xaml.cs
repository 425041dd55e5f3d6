/*
 * Toggle button with its own default style key and a context menu that is placed relative to the
 * element that opened it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CMControlLibrary
{
    public partial class CMToggleButton : ToggleButton
    {
        static CMToggleButton()
        {
            // Without this, WPF would look up ToggleButton's theme style instead of the one keyed
            // to this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CMToggleButton),
                new FrameworkPropertyMetadata(typeof(CMToggleButton)));
        }

        public CMToggleButton()
        {
            this.InitializeComponent();
        }

        private void contextMenu_Opened(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element.ContextMenu != null)
            {
                element.ContextMenu.PlacementTarget = element;
            }
        } 
    }
}
