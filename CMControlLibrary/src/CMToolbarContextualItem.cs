/*
 * Toolbar item holding an ordered list of menu entries: command options, separators, and other
 * contextual items wrapped as visibility toggles. Entries can only be added through the Add
 * methods.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prism.Commands;
using System.Windows.Input;

namespace CMControlLibrary
{
    public class CMToolbarContextualItem : CMToolbarItem
    {
        private List<CMIToolbarMenuItem> Items;

        public ReadOnlyCollection<CMIToolbarMenuItem> ContextMenuItems
        {
            // A live read-only view; later additions show up in it but raise no PropertyChanged.
            get { return Items.AsReadOnly(); }
        }

        public CMToolbarContextualItem()
        {
            Items = new List<CMIToolbarMenuItem>();
        }

        public void AddItem(string header, ICommand command)
        {
            Items.Add(new CMToolbarMenuOption(header, command));
        }

        public void AddSeparator()
        {
            Items.Add(new CMToolbarMenuItemSeparator());
        }

        public void AddContextualItem(CMToolbarContextualItem item)
        {
            Items.Add(new CMToolbarMenuItem(item));
        }

    }
}
