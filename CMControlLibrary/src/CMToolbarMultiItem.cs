/*
 * Groups child toolbar items in a List that callers can read and modify directly. AddItem appends
 * without raising PropertyChanged, so additions are not announced to bindings.
 */
using System;
using System.Collections.Generic;

namespace CMControlLibrary
{
    public class CMToolbarMultiItem : CMToolbarItem
    {
        private List<CMIToolBarItem> items;

        public List<CMIToolBarItem> Items
        {
            get { return this.items; }
            private set
            {
                if (object.Equals(this.items, value))
                    return;

                this.items = value;
                this.OnPropertyChanged("Items");
            }
        }

        public CMToolbarMultiItem() { this.Items = new List<CMIToolBarItem>(); }

        public void AddItem(CMIToolBarItem item) { this.Items.Add(item); }
    }
}
