/*
 * Spacer toolbar item titled "Space"; Clone returns a shallow copy that shares every field,
 * including PropertyChanged subscribers.
 */
namespace CMControlLibrary
{
    using System;

    public class CMSpaceToolbarItem : CMToolbarItem, System.ICloneable
    {
        public CMSpaceToolbarItem()
        {
            this.Text = "Space";
        }

        #region ICloneable Members

        public Object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
