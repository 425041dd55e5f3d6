/*
 * Code-behind for a user control whose named XAML parts are driven from here. AddDeleteVisible and
 * LockOccupancyText are write-only pass-throughs to those parts, SiteWidth is a bindable
 * dependency property, and the context menu handler places menus relative to their owner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CMControlLibrary
{
    public partial class CMSiteOccupancy : UserControl
    {
        /// <summary>
        /// Defaults to 30.0 when nothing sets or binds it.
        /// </summary>
        public static readonly DependencyProperty SiteWidthProperty = DependencyProperty.Register("SiteWidth",
            typeof(double), typeof(CMSiteOccupancy), new PropertyMetadata(30.0));

        public bool AddDeleteVisible
        {
            set
            {
                // Collapsed rather than Hidden, so the buttons give up their layout space when
                // turned off.
                if (value)
                    AddDeleteButtons.Visibility = Visibility.Visible; 
                else
                    AddDeleteButtons.Visibility = Visibility.Collapsed;
            }
        }

        public double SiteWidth
        {
            get { return (double) GetValue(SiteWidthProperty); }
            set { SetValue(SiteWidthProperty, value);}
        }

        public string LockOccupancyText
        {
            set { lockOccupancy.Content = value; }
        }

        public CMSiteOccupancy()
        {
            this.InitializeComponent();
        }   

        private void contextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Pins the menu to whichever element raised Opened, so it opens next to that element.
            FrameworkElement element = sender as FrameworkElement;
            element.ContextMenu.PlacementTarget = element;
        }
    }
}
