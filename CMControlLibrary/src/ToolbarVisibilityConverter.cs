using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace CMControlLibrary
{
    /// <summary>
    /// Converter for bindings to <see cref="ToolbarVisibility"/>.
    /// </summary>
    [ValueConversion(typeof(ToolbarVisibility), typeof(Visibility))]
    public class ToolbarVisibilityConverter : MarkupExtension, IValueConverter
    {
        #region StaticFields

        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static ToolbarVisibilityConverter _converter;

        #endregion

        //----------------------------------------------------------

        #region MarkupExtension

        /// <summary>
        /// Markup extension method returns singleton instance.
        /// </summary>
        /// <param name="serviceProvider">Service provider, which can supply Dependency and Pure services to the ProvideValue implementation</param>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Every markup use gets this one shared instance, created on first use without
            // locking.
            if (_converter == null)
            {
                _converter = new ToolbarVisibilityConverter();
            }
            return _converter;
        }

        #endregion MarkupExtension

        // IValueConverter

        #region IValueConverter

        /// <summary>
        /// Convert from ToolbarVisibility to Visibility.
        /// </summary>
        /// <param name="value">Nullable ToolbarVisibility.</param>
        /// <param name="targetType">Required target type for the conversion - only converts to <see cref="Visibility"/>.</param>
        /// <param name="parameter">Value specifies which value of <see cref="ToolbarVisibility"/> to test against, possible values: Text, Icon, Toolbar.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Visibility, or null when the value or parameter is not recognised.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parameters are compared case-sensitively, so only "Text", "Icon" and "Toolbar"
            // match.
            var param = System.Convert.ToString(parameter);
            // A null value, or anything that is not a ToolbarVisibility, falls through to the null
            // result.
            var toolbarVisibility = value as ToolbarVisibility?;

            if (toolbarVisibility != null)
            {
                if (param == "Text")
                {
                    // The enum's zero value shows both text and icon. TextOnly shows only the
                    // text.
                    var val = (toolbarVisibility == 0) || (toolbarVisibility.Value == ToolbarVisibility.TextOnly);
                    return val ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (param == "Icon")
                {
                    var val = (toolbarVisibility == 0) || (toolbarVisibility.Value == ToolbarVisibility.IconOnly);
                    return val ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (param == "Toolbar")
                {
                    // Every value except Hidden shows the toolbar.
                    return toolbarVisibility.Value == ToolbarVisibility.Hidden ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            // Also returned for a parameter that is not recognised.
            return null;
        }

        /// <summary>
        /// Convert-back not used.
        /// </summary>
        /// <param name="value">Not used.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Null.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion IValueConverter
    }
}
