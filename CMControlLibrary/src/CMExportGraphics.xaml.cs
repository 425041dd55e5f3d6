/*
 * WPF user control whose constructor only loads its layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace CMControlLibrary
{
	public partial class CMExportGraphics : UserControl
	{
		public CMExportGraphics()
		{
			InitializeComponent();
		}
	}
}
