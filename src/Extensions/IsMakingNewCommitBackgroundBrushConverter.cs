/*
 * Chooses the commit area's background brush from a boolean flag.
 */
using System;
using System.Globalization;
using System.Windows;
using GitHub.UI;

namespace GitHub.Extensions
{
    [Localizability(LocalizationCategory.NeverLocalize)]
    public class IsMakingNewCommitBackgroundBrushConverter : ValueConverterMarkupExtension<IsMakingNewCommitBackgroundBrushConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a boxed true, including null or a non-bool value, gets the
            // normal commit background brush.
            return (value is bool && (bool)value) ? GitHubBrushes.NewCommitBackgroundBrush : GitHubBrushes.CommitBackgroundBrush;
        }
    }
}
