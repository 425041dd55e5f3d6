/*
 * Menu entry that shows and toggles a toolbar item's visibility. Checked starts from Visible, the
 * command flips Visible, and the Visible change flows back into Checked through PropertyChanged.
 * Text is copied once and does not follow later changes.
 */
using System;
using System.ComponentModel;

namespace CMControlLibrary
{
    public class CMToolbarMenuItem : CMToolbarMenuOption
    {
        private CMToolbarItem toolbarItem;

        public CMToolbarItem ToolbarItem
        {
            get { return this.toolbarItem; }
            private set
            {
                if (object.Equals(this.toolbarItem, value))
                    return;

                this.toolbarItem = value;
                this.OnPropertyChanged("ToolbarItem");
            }
        }

        public CMToolbarMenuItem(CMToolbarItem toolbarItem)
        {
            this.ToolbarItem = toolbarItem;
            // toolbarItem must be non-null; it is read here right after assignment.
            this.Text = this.ToolbarItem.Text;
            this.Checked = this.ToolbarItem.Visible;

            this.ToolbarItem.PropertyChanged += CMToolbarMenuItem_PropertyChanged;

            // Replaces the Checked-toggling command set by the base constructor, so Checked
            // changes only by mirroring Visible.
            this.CheckedCommand = new Prism.Commands.DelegateCommand<Object>((o) =>
            {
                this.ToolbarItem.Visible = !this.ToolbarItem.Visible;
            });
        }

        private void CMToolbarMenuItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Visible")
                this.Checked = this.ToolbarItem.Visible;
        }
    }
}
