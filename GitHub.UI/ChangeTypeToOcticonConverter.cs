using System;
using System.Globalization;

namespace GitHub.UI
{
    /// <summary>
    /// Gives the icon of a file's change type ("added"/"new", "deleted", "renamed", "conflict";
    /// anything else, such as "" for a modified file, is a modification).
    /// </summary>
    public class ChangeTypeToOcticonConverter : ValueConverterMarkupExtension<ChangeTypeToOcticonConverter>
    {
        public static Octicon ChangeTypeToIcon(string changeType)
        {
            switch (changeType)
            {
                case "added":
                case "new":
                    return Octicon.diff_added;
                case "deleted":
                    return Octicon.diff_removed;
                case "renamed":
                    return Octicon.diff_renamed;
                case "conflict":
                    return Octicon.alert;
                default:
                    return Octicon.diff_modified;
            }
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ChangeTypeToIcon(value as string);
        }
    }
}
