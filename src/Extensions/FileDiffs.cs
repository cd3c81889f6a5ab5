/*
 * Renders the change-type header shown above a file diff. The static constructor builds, once, a
 * map from change-type strings to brushes and the header font size. RenderFileSummary finds a
 * StackPanel named "headerFileSummary" inside the given panel and fills it with the change type in
 * upper case. A conflict also gets an alert icon. When the file hides its change type, that
 * StackPanel is removed from the panel instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Media;
using GitHub.ViewModels;
using System.Windows;
using GitHub.UI;
using System.Globalization;

namespace GitHub.Extensions
{
    /// <summary>
    /// Manages how and when the file diff UI elements are rendered.
    /// </summary>
    public static class FileDiffs
    {
        /// <summary>
        /// Keys are lower-case and matched with the default case-sensitive comparer, so "Added"
        /// would not match "added".
        /// </summary>
        static readonly Dictionary<string, SolidColorBrush> brushesLookup;
        static readonly double headerFontSize;

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Keep dictionary initializer in one place")]
        static FileDiffs()
        {
            brushesLookup = new Dictionary<string, SolidColorBrush>()
            {
                { "added", GitHubBrushes.NewChangeBrush },
                { "new", GitHubBrushes.NewChangeBrush },
                { "deleted", GitHubBrushes.DeletedChangeBrush },
                { "renamed", GitHubBrushes.RenamedChangeBrush },
                { "conflict", GitHubBrushes.ConflictedChangeBrush }
            };

            var fontSizeConverter = new FontSizeConverter();
            // FontSizeConverter turns points into device-independent pixels: 8pt × 96/72 ≈ 10.67.
            var size = (double)fontSizeConverter.ConvertFrom("8pt");

            headerFontSize = size;
        }

        static SolidColorBrush LookupBrush(string type)
        {
            // Any type not in the map, such as "modified", falls back to the default brush.
            if (!brushesLookup.TryGetValue(type, out var result))
            {
                result = GitHubBrushes.DefaultChangeBrush;
            }

            return result;
        }

        public static void RenderFileSummary(Panel panel, IFileViewModel file)
        {
            // The panel is cleared first so that repeated renders of the same panel don't stack
            // old labels and icons.
            var headerStackPanel = panel.FindName("headerFileSummary") as StackPanel;
            headerStackPanel.Children.Clear();

            if (file.ShowChangeType)
            {
                var changeType = file.ChangeType;
                var brush = LookupBrush(changeType);

                // The icon is added before the label, so it comes first in the StackPanel's
                // children.
                if (changeType == "conflict")
                {
                    var octicon = new OcticonImage()
                    {
                        Icon = Octicon.alert,
                        Height = 16,
                        Width = 16,
                        VerticalAlignment = VerticalAlignment.Center,
                        Foreground = GitHubBrushes.ConflictedChangeBrush
                    };
                    headerStackPanel.Children.Add(octicon);
                }

                // The text is upper-cased with the invariant culture, so "renamed" becomes
                // "RENAMED" whatever the UI culture.
                var changeTypeSummary = new TextBlock
                {
                    FontSize = headerFontSize,
                    Text = changeType.ToUpper(CultureInfo.InvariantCulture),
                    Foreground = brush
                };

                headerStackPanel.Children.Add(changeTypeSummary);
            }
            else
            {
                // This removes the header element from the panel rather than only emptying it.
                panel.Children.Remove(headerStackPanel);
            }
        }
    }
}
