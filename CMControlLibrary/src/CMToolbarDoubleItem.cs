/*
 * Adds a second toolbar item, Item1, beside this one; assigning it raises PropertyChanged("Item1")
 * unless an Equals-equal value is set again. Its type selects DoubleItemTemplate.
 */
using System;

namespace CMControlLibrary
{
    // Toolbar button, with two "sub-buttons".
    public class CMToolbarDoubleItem : CMToolbarItem
    {
        private CMToolbarItem item1;

        public CMToolbarItem Item1
        {
            get { return item1; }
            set
            {
                if (object.Equals(item1, value))
                    return;

                item1 = value;
                this.OnPropertyChanged("Item1");
            }
        }

        public CMToolbarDoubleItem()
        {
        }
    }
}
