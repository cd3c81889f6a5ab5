/*
 * Value converter for XAML bindings that changes a string's case under the current culture,
 * picking the case from the converter parameter; converting back is not supported and throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace GitHub.Views
{
    /// <summary>
    /// Simple string parameter based converter used by our XAML
    /// </summary>
    public class ForceStringCaseValueConverter : IValueConverter
    {
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the exact string "true" selects lowercase; "True", null or any other parameter
            // falls through to uppercase, so "Sync" becomes "SYNC" unless the parameter is "true".
            bool doLower = (string)parameter == "true";
            if (!doLower)
            {
                return ((string)value).ToUpper(CultureInfo.CurrentCulture);
            }
           
            // ToLower selected
            return ((string)value).ToLower(CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
