/*
 * Toolbar item whose checkable options behave as a single-choice list: checking one unchecks the
 * rest, and SelectedText follows the last option checked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace CMControlLibrary
{
    public class CMToolbarContextualListItem : CMToolbarItem
    {
        private string selectedText;
        private List<CMIToolbarMenuItem> Items;
        /// <summary>
        /// Guards the handler against re-entry, since unchecking the other options fires their
        /// PropertyChanged back into it.
        /// </summary>
        private bool Updating;

        public ReadOnlyCollection<CMIToolbarMenuItem> ContextMenuItems
        {
            get { return Items.AsReadOnly(); }
        }

        public string SelectedText
        {
            get { return this.selectedText; }
            private set
            {
                if (string.Equals(this.selectedText, value, StringComparison.Ordinal))
                    return;

                this.selectedText = value;
                this.OnPropertyChanged("SelectedText");
            }
        }

        public CMToolbarContextualListItem()
        {
            Items = new List<CMIToolbarMenuItem>();
            Updating = false;
        }

        public void AddItem(string header, ICommand command, bool ischeck)
        {
            CMToolbarMenuOption item = new CMToolbarMenuOption(header, command);
            item.Checkable = true;
            Items.Add(item);
            // Subscribed before Checked is set, so an initial ischeck of true already runs the
            // handler. Adding "A" checked and then "B" checked leaves only B checked and
            // SelectedText "B".
            item.PropertyChanged += CMToolbarContextualListItem_PropertyChanged;
            item.Checked = ischeck;
        }

        private void CMToolbarContextualListItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Updating)
                return;

            Updating = true;

            CMToolbarMenuOption changedItem = sender as CMToolbarMenuOption;

            // Unchecking never clears SelectedText, so it keeps the text of the last option that
            // was checked.
            if (e.PropertyName == "Checked" && changedItem.Checked)
            {
                // Items holds only options added by AddItem, so the cast in this loop holds.
                foreach (CMToolbarMenuOption uncheckedItem in Items.Except(new List<CMToolbarMenuOption> { changedItem }))
                    uncheckedItem.Checked = false;

                SelectedText = changedItem.Text;
            }

            Updating = false;
        }
    }
}
