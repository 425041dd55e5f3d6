using System.Windows;

namespace CMControlLibrary
{
    /// <summary>
    /// An item that can stand on the toolbar. Alignment says which part of the toolbar it sits in.
    /// </summary>
    public interface CMIToolBarItem
    {
        HorizontalAlignment Alignment { get; set; }
    }
}
