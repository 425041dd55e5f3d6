// Stand-in for Xceed.Wpf.Toolkit.DecimalUpDown from the Extended WPF Toolkit (not served by the
// package registry here): a number box with a two-way Value, FormatString and up/down steps, whose
// default template (Themes/Generic.xaml) holds the TextBox PART_TextBox that CMSliderNumericUpDown
// looks up.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// This stub's template parts are a TextBox and two plain buttons, while the toolkit's
    /// DecimalUpDown expects PART_TextBox together with a ButtonSpinner named PART_Spinner.
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_IncreaseButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DecreaseButton", Type = typeof(ButtonBase))]
    public class DecimalUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(decimal?), typeof(DecimalUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString",
            typeof(string), typeof(DecimalUpDown), new PropertyMetadata(string.Empty, OnValueChanged));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment",
            typeof(decimal), typeof(DecimalUpDown), new PropertyMetadata(1m));

        private TextBox textBox;
        private bool updatingText;

        static DecimalUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DecimalUpDown), new FrameworkPropertyMetadata(typeof(DecimalUpDown)));
        }

        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        public decimal Increment
        {
            get { return (decimal)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (textBox != null)
                textBox.TextChanged -= TextBox_TextChanged;
            textBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (textBox != null)
            {
                textBox.TextChanged += TextBox_TextChanged;
                UpdateText();
            }
            if (GetTemplateChild("PART_IncreaseButton") is ButtonBase up)
                up.Click += (s, e) => Step(Increment);
            if (GetTemplateChild("PART_DecreaseButton") is ButtonBase down)
                down.Click += (s, e) => Step(-Increment);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Step(e.Key == Key.Up ? Increment : -Increment);
                e.Handled = true;
            }
        }

        private void Step(decimal step)
        {
            Value = (Value ?? 0m) + step;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DecimalUpDown)d).UpdateText();
        }

        private void UpdateText()
        {
            if (textBox == null || updatingText)
                return;
            updatingText = true;
            textBox.Text = Value.HasValue ? Value.Value.ToString(FormatString, CultureInfo.CurrentCulture) : string.Empty;
            updatingText = false;
        }

        /// <summary>
        /// Typed text that reads as a number becomes the Value at once; empty text clears it.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (updatingText)
                return;
            updatingText = true;
            if (string.IsNullOrWhiteSpace(textBox.Text))
                Value = null;
            else if (decimal.TryParse(textBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal parsed))
                Value = parsed;
            updatingText = false;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (!IsKeyboardFocusWithin)
                UpdateText();
        }
    }
}
