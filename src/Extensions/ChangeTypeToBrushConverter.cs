/*
 * WPF value converter that maps a file's change-type string to the brush used to draw that change.
 */
using System;
using System.Globalization;
using System.Windows;
using GitHub.UI;

namespace GitHub.Extensions
{
    [Localizability(LocalizationCategory.NeverLocalize)]
    public class ChangeTypeToBrushConverter : ValueConverterMarkupExtension<ChangeTypeToBrushConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value becomes null and falls through to the default brush, as does any
            // string other than the three matched below. Matching is exact and case-sensitive.
            var changeType = value as string;
            if (changeType == "new")
            {
                return GitHubBrushes.NewChangeBrush;
            }

            if (changeType == "deleted")
            {
                return GitHubBrushes.DeletedChangeBrush;
            }

            if (changeType == "renamed")
            {
                return GitHubBrushes.RenamedChangeBrush;
            }

            return GitHubBrushes.DefaultChangeBrush;
        }
    }
}
