using System;
using Prism.Commands;

namespace CMControlLibrary
{
    // Toolbar button, with two states.
    public class CMToolbarTwoStatesItem : CMToolbarItem
    {
        private bool ischecked;
        private string checkedText;
        private string checkedImagePath;

        public bool IsChecked
        {
            get { return ischecked; }
            set
            {
                if (ischecked == value)
                    return;

                // Independent of Text and Image. Which image shows for each state is left to the
                // template.
                ischecked = value;
                this.OnPropertyChanged("IsChecked");
            }
        }

        public string CheckedText
        {
            get { return this.checkedText; }
            set
            {
                if (string.Equals(this.checkedText, value, StringComparison.Ordinal))
                    return;

                this.checkedText = value;
                // CheckedImage is derived from CheckedText.
                this.OnPropertyChanged("CheckedImage");
                this.OnPropertyChanged("CheckedText");
            }
        }

        /// <summary>
        /// Represents the path to the image of the toolbar button in the checked state.
        /// If not set, will default to CheckedText.
        /// </summary>
        public string CheckedImagePath
        {
            get { return this.checkedImagePath; }
            set
            {
                if (string.Equals(this.checkedImagePath, value, StringComparison.Ordinal))
                    return;

                this.checkedImagePath = value;
                this.OnPropertyChanged("CheckedImage");
                this.OnPropertyChanged("CheckedImagePath");
            }
        }

        /// <summary>
        /// Represents the path to the image of the toolbar button in the checked state. Should be bound to the UI.
        /// </summary>
        public string CheckedImage { get { return string.Format("{1}/Resources/{2}{0}.png", string.IsNullOrEmpty(this.CheckedImagePath) ? this.CheckedText : this.CheckedImagePath, CMToolbarItem.ImageRoot, CMToolbarItem.ImagePrefix); } }

        /// <summary>
        /// Example: root "Images", prefix "tb_", CheckedText "Pause" and no CheckedImagePath give
        /// "Images/Resources/tb_Pause.png".
        /// </summary>
        public CMToolbarTwoStatesItem()
        {
        }
    }
}
