/*
 * WPF value converter that picks the file-name text brush from a change-type string, and singles
 * out only deleted files.
 */
using System;
using System.Globalization;
using System.Windows;
using GitHub.UI;

namespace GitHub.Extensions
{
    [Localizability(LocalizationCategory.NeverLocalize)]
    public class ChangeTypeToFileTextBrushConverter : ValueConverterMarkupExtension<ChangeTypeToFileTextBrushConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string input yields null and gets the default brush; "new" and "renamed" also
            // get the default brush here.
            var changeType = value as string;

            if (changeType == "deleted")
            {
                return GitHubBrushes.DeletedChangeBrush;
            }

            return GitHubBrushes.DefaultChangeBrush;
        }
    }
}
