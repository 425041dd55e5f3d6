/*
 * Pairs a slider with an Xceed DecimalUpDown over one CurrentValue dependency property and keeps
 * the slider's range at ±10% of that value. The range is recomputed when the DataContext changes,
 * on the first CurrentValue change after that, and when the user types into the up-down's focused
 * text box; other value changes leave it alone.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace CMControlLibrary
{
    public partial class CMSliderNumericUpDown : UserControl
    {
        private TextBox UpDownInternalTextBox;
        /// <summary>
        /// Set on each non-null DataContext change and cleared by the first non-null CurrentValue
        /// change that follows, so only that one change re-ranges the slider.
        /// </summary>
        private bool IsNewDataContext = false;

        public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register("CurrentValue",
          typeof(double), typeof(CMSliderNumericUpDown),
          new PropertyMetadata(new PropertyChangedCallback(CurrentValueChanged)));

        public string FormatString
        {            
            get { return DecimalUpDown.FormatString; }
            set { DecimalUpDown.FormatString = value; }
        }

        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }

        protected static void CurrentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            double? value = e.NewValue as double?;
            CMSliderNumericUpDown currentControl = d as CMSliderNumericUpDown;
            if (value != null && currentControl.IsNewDataContext)
            {
                currentControl.IsNewDataContext = false;
                SetSliderValues(currentControl.Slider, value);
            }
        }

        public CMSliderNumericUpDown()
        {
            InitializeComponent();
            DataContextChanged += CMSliderNumericUpDown_DataContextChanged;
            // Only the grid binds to this control itself; the control's own DataContext still
            // comes from its parent.
            this.grid.DataContext = this;
            this.Loaded += CMSliderNumericUpDown_Loaded;
        }

        private void CMSliderNumericUpDown_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                IsNewDataContext = true;
                // CurrentValue may still hold the previous context's value here; the flag set
                // above lets CurrentValueChanged redo the range once the new value arrives.
                SetSliderValues(this.Slider, CurrentValue);
            }
        }

        private void CMSliderNumericUpDown_Loaded(object sender, RoutedEventArgs e)
        {                                    
            // Template parts exist only after the template is applied, hence the lookup in Loaded;
            // if the template has no PART_TextBox, nothing is hooked.
            var textBoxObj = this.DecimalUpDown.Template.FindName("PART_TextBox", this.DecimalUpDown);
            if (textBoxObj != null)
            {
                this.UpDownInternalTextBox = textBoxObj as TextBox;
                // Loaded comes again after each unload, so the handler is added only once.
                this.UpDownInternalTextBox.TextChanged -= CMSliderNumericUpDown_TextChanged;
                this.UpDownInternalTextBox.TextChanged += CMSliderNumericUpDown_TextChanged;
            }
        }

        private void CMSliderNumericUpDown_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text changes made while the box is not focused are ignored.
            if (this.UpDownInternalTextBox.IsFocused)
            {
                SetSliderValues(this.Slider, CurrentValue);
            }
        }

        /// <summary>
        /// Range is ±10% around the value, and ticks sit at minimum, value and maximum. Example: 50
        /// gives 45 to 55 with TickFrequency 5, and -50 gives -55 to -45.
        /// </summary>
        private static void SetSliderValues(Slider slider, double? value)
        {
            // value must be non-null. A value of 0 gives Minimum = Maximum = 0 and TickFrequency
            // 0.
            slider.Maximum = value.Value + System.Math.Abs(value.Value) * 0.1;
            slider.Minimum = value.Value - System.Math.Abs(value.Value) * 0.1;
            slider.TickFrequency = (slider.Maximum - slider.Minimum) / 2;
        }
    }
}
