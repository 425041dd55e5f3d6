using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CMControlLibrary.Toolbar
{ 
    public partial class MultiToolbarItem : UserControl
    {
        #region Public Properties
        public IEnumerable<CMIToolBarItem> ToolbarItems
        {
            get { return (IEnumerable<CMIToolBarItem>)GetValue(ToolbarItemsProperty); }
            set { SetValue(ToolbarItemsProperty, value); }
        }

        public static readonly DependencyProperty ToolbarItemsProperty =
            DependencyProperty.Register("ToolbarItems", typeof(IEnumerable<CMIToolBarItem>),
            typeof(MultiToolbarItem), new PropertyMetadata(null, OnToolbarItemsChanged));

        /// <summary>
        /// Does nothing. Buttons are built only on Loaded, so changing ToolbarItems afterwards does
        /// not rebuild them.
        /// </summary>
        public static void OnToolbarItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion


        public MultiToolbarItem()
        {
            InitializeComponent();
            Loaded += MultiToolbarItem_Loaded;
            
        }

        private void MultiToolbarItem_Loaded(object sender, RoutedEventArgs e)
        {
            GenerateItems();            
        }

        public void GenerateItems()
        {
            // A null or empty list leaves the grid untouched.
            if (ToolbarItems == null || !ToolbarItems.Any()) return;

            // Loaded comes again after each unload, so the buttons of the last one are removed first.
            Grid.Children.Clear();
            Grid.ColumnDefinitions.Clear();

            var i = 0;

            foreach(var toolbarItem in ToolbarItems)
            {
                Grid.ColumnDefinitions.Add(new ColumnDefinition());

                var button = new ToolbarToggleButton();

                // The right edge is left off so neighbouring buttons share one border line. Only
                // the last button gets all four sides.
                button.BorderThickness = new Thickness(1, 1, 0, 1);

                // Set the toggle button's alignment based on the immediate child position.           
                if (i == 0)
                {
                    // A single item takes this branch, so it never gets the Right position, but as
                    // the last button it gets the full border.
                    button.Position = HorizontalAlignment.Left;
                    if (ToolbarItems.Count() == 1)
                        button.BorderThickness = new Thickness(1, 1, 1, 1);
                }
                else if (i == ToolbarItems.Count() - 1)
                {
                    // This is the last item - hence set it to right alignment.
                    button.Position = HorizontalAlignment.Right;

                    //need to change the border thickness to keep the border visible
                    button.BorderThickness = new Thickness(1, 1, 1, 1);
                }               

                button.DataContext = toolbarItem;

                // Uses the current index as the column, then advances it.
                button.SetValue(Grid.ColumnProperty, i++);

                Grid.Children.Add(button);
            }

            // Set all the buttons to the same width based on the max width of the button.
            Grid.UpdateLayout();

            // Layout is forced first so ActualWidth holds measured widths. The cast assumes the
            // grid holds only toggle buttons.
            var maxWidth = Grid.Children.Cast<ToolbarToggleButton>().Max(b => b.ActualWidth);

            foreach( var item in Grid.Children)
            {
                var itemToolbarToggleButton = item as ToolbarToggleButton;

                if (itemToolbarToggleButton != null) itemToolbarToggleButton.Width = maxWidth;
            }
           
        }
    }
}
