/*
 * Maps a bool to Visibility and back. ConvertBack gives true only for Visible, so Hidden and
 * Collapsed both come back as false.
 */
using System;
using System.Globalization;
using System.Windows;

namespace GitHub.UI
{
    /// <summary>
    /// true gives Visible; false, null and anything else give Collapsed.
    /// </summary>
    public class BooleanToVisibilityConverter : ValueConverterMarkupExtension<BooleanToVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
