/*
 * Maps a boolean to the primary text brush when true and to the secondary text brush otherwise,
 * for use as a XAML markup extension.
 */
using GitHub.UI;
using System;
using System.Globalization;
using System.Windows;

namespace GitHub.Extensions
{
    [LocalizabilityAttribute(LocalizationCategory.NeverLocalize)]
    public class IsGitRepoToForegroundBrushConverter : GitHub.UI.ValueConverterMarkupExtension<IsGitRepoToForegroundBrushConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and non-boolean values fall through to the secondary brush, the same as false.
            if (value is bool && ((bool)value))
            {
                return GitHubBrushes.GHTextBrush;
            }
            else
            {
                return GitHubBrushes.GHTextSecondaryBrush;
            }
        }
    }
}
