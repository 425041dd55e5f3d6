using System.Windows;
using System.Windows.Controls.Primitives;

namespace CMControlLibrary
{
    public partial class ToolbarCustomization : Window
    {
        public ToolbarCustomization()
        {
            InitializeComponent();
        }


        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is CMToolbarCustomize)
            {
                // The dialog result mirrors whether the model's OK command can run, and the
                // command turns the markers into item alignments.
                DialogResult = (DataContext as CMToolbarCustomize).OkCommand.CanExecute(null);
                if (DialogResult == true)
                    (DataContext as CMToolbarCustomize).OkCommand.Execute(null);
            }
            else
            {
                DialogResult = true;
            }
        }
    }
}
