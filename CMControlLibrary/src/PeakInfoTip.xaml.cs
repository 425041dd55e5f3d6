/*
 * User control whose mouse-down handler flips its expander's IsExpanded, so each press of any
 * mouse button opens or closes it.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace CMControlLibrary
{
    public partial class PeakInfoTip : UserControl
    {
        public PeakInfoTip()
        {
            InitializeComponent();
        }


        #region MOUSE EVENTS
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            expander.IsExpanded = !expander.IsExpanded;
        }
        #endregion
    }
}
