/*
 * Bindable menu entry with Text, Checked, Checkable and a command; each setter ignores equal
 * values and otherwise raises PropertyChanged. The parameterless constructor supplies a command
 * that flips Checked, while the other constructor stores the caller's command and leaves Checked
 * to be changed elsewhere.
 */
using Prism.Commands;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace CMControlLibrary
{
    public class CMToolbarMenuOption : CMIToolbarMenuItem, INotifyPropertyChanged
    {
        private string text;
        private ICommand checkedCommand;
        private bool ischecked;
        private bool ischeckable;

        public string Text
        {
            get { return this.text; }
            set
            {
                if (string.Equals(this.text, value, StringComparison.Ordinal))
                    return;

                this.text = value;
                this.OnPropertyChanged("Text");
            }
        }

        public ICommand CheckedCommand
        {
            get { return this.checkedCommand; }
            // Only subclasses can swap the command, as CMToolbarMenuItem does.
            protected set
            {
                if (object.Equals(this.checkedCommand, value))
                    return;

                this.checkedCommand = value;
                this.OnPropertyChanged("CheckedCommand");
            }
        }

        public bool Checked
        {
            get { return ischecked; }
            set
            {
                // The early return here is what keeps CMToolbarContextualListItem's unchecking
                // loop from firing for options that are already unchecked.
                if (ischecked == value)
                    return;

                ischecked = value;
                this.OnPropertyChanged("Checked");
            }
        }

        public bool Checkable
        {
            get { return ischeckable; }
            set
            {
                if (ischeckable == value)
                    return;

                ischeckable = value;
                this.OnPropertyChanged("Checkable");
            }
        }

        public CMToolbarMenuOption()
        {
            // The command parameter is ignored; each execution just inverts Checked.
            this.CheckedCommand = new DelegateCommand<Object>((o) =>
            {
                this.Checked = !this.Checked;
            });
            // Already false by default, so this raises nothing.
            this.Checkable = false;
        }

        public CMToolbarMenuOption(string text, ICommand checkedCommand)
        {
            this.Text = text;
            // Stored as given, null included; nothing here ties it to Checked.
            this.CheckedCommand = checkedCommand;
            this.Checkable = false;
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Same notification pattern as CMToolbarItem; NonSerialized keeps the event's backing
        /// field, and so its subscribers, out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
