/*
 * Shows the rename separator only for changes whose type string is exactly "renamed".
 */
using System;
using System.Globalization;
using System.Windows;
using GitHub.UI;

namespace GitHub.Extensions
{
    [Localizability(LocalizationCategory.NeverLocalize)]
    public class ChangeTypeToRenameSeparatorVisibilityConverter : ValueConverterMarkupExtension<ChangeTypeToRenameSeparatorVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Collapsed rather than Hidden, so the separator takes no layout space otherwise;
            // non-string values also give Collapsed.
            return value as string == "renamed" ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
