/*
 * Picks a menu entry's template by type; any other item, a null item, or a missing parent control
 * gets null.
 */
using System.Windows;
using System.Windows.Controls;

namespace CMControlLibrary
{
    public class CMToolbarMenuItemTemplateSelector : ItemContainerTemplateSelector
    {
        public DataTemplate MenuOption { get; set; }

        public DataTemplate MenuOptionContextual { get; set; }

        public DataTemplate MenuOptionSeparator { get; set; }

        public override DataTemplate SelectTemplate(object item, ItemsControl parentItemsControl)
        {
            if (parentItemsControl != null && item != null)
            {
                // CMToolbarMenuItem is also a CMToolbarMenuOption, so it must be tested first or
                // it would get MenuOption.
                if (item is CMToolbarMenuItem)
                    return MenuOptionContextual;

                if (item is CMToolbarMenuOption)
                    return MenuOption;

                if (item is CMToolbarMenuItemSeparator)
                    return MenuOptionSeparator;
            }
            return null;
        }
    }
}
