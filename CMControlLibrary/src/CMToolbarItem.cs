/*
 * Base view model for toolbar entries. Each setter ignores values equal to the current one and
 * otherwise raises PropertyChanged for the property and for any computed property built from it,
 * such as Image and Tooltip from Text. The static ImageRoot and ImagePrefix are shared by all
 * items for building image paths.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace CMControlLibrary
{
    // Standard toolbar button.
    public class CMToolbarItem : CMIToolBarItem, INotifyPropertyChanged
    {
        private string text;
        private string imagePath;
        private bool visible;
        private HorizontalAlignment alignment;
        private ICommand executeCommand;
        private bool overflow;

        /// <summary>
        /// Shared by every item and by CMToolbarTwoStatesItem.CheckedImage; changing either raises
        /// no PropertyChanged, so images that are already bound are not refreshed.
        /// </summary>
        public static string ImageRoot { get; set; }

        public static string ImagePrefix { get; set; }

        public string Text
        {
            get { return this.text; }
            set
            {
                if (string.Equals(this.text, value, StringComparison.Ordinal))
                    return;

                this.text = value;
                // Image and Tooltip both read Text, so bindings to them are notified as well.
                this.OnPropertyChanged("Image");
                this.OnPropertyChanged("Tooltip");
                this.OnPropertyChanged("Text");
            }
        }

        public string ImagePath
        {
            get { return this.imagePath; }
            set
            {
                if (string.Equals(this.imagePath, value, StringComparison.Ordinal))
                    return;

                this.imagePath = value;
                this.OnPropertyChanged("Image");
                this.OnPropertyChanged("ImagePath");
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value)
                    return;

                visible = value;
                this.OnPropertyChanged("Visible");
            }
        }

        /// <summary>
        /// ImagePath wins over Text when non-empty. With ImageRoot "Root", ImagePrefix "Dark" and
        /// Text "Save", this yields "Root/Resources/DarkSave.png"; a null root or prefix formats as
        /// empty.
        /// </summary>
        public string Image { get { return string.Format("{1}/Resources/{2}{0}.png", string.IsNullOrEmpty(this.ImagePath) ? this.Text : this.ImagePath, ImageRoot, ImagePrefix); } }

        public HorizontalAlignment Alignment
        {
            get { return alignment; }
            set
            {
                if (alignment == value)
                    return;

                alignment = value;
                this.OnPropertyChanged("Alignment");
            }
        }

        public ICommand ExecuteCommand
        {
            get { return this.executeCommand; }
            set
            {
                if (object.Equals(this.executeCommand, value))
                    return;

                this.executeCommand = value;
                this.OnPropertyChanged("ExecuteCommand");
            }
        }

        public bool CanOverflow
        {
            get { return this.overflow; }
            set
            {
                if (this.overflow == value)
                    return;

                this.overflow = value;
                this.OnPropertyChanged("CanOverflow");
            }
        }

        /// <summary>
        /// Protected, so subclasses can set it directly, which skips the change notification.
        /// </summary>
        protected string _Tooltip;
        public string Tooltip
        {
            get
            {
                // A null or empty tooltip falls back to Text, so setting it to "" restores the
                // default.
                if (!string.IsNullOrEmpty(_Tooltip))
                    return _Tooltip;

                return this.Text;
            }
            set
            {
                if (string.Equals(_Tooltip, value, StringComparison.Ordinal))
                    return;

                _Tooltip = value;
                this.OnPropertyChanged("Tooltip");
            }
        }

        public CMToolbarItem()
        {
            // No handler can be attached yet, so these setters raise events to no one; they only
            // move the fields off their defaults (Left, false, false).
            this.Alignment = HorizontalAlignment.Center;
            this.Visible = true;
            this.CanOverflow = true;
        }

        #region INotifyPropertyChanged Members

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so that a handler removed between the check and the call cannot
            // leave a null to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
