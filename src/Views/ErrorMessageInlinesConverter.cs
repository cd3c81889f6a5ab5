/*
 * Turns an error message string into WPF inlines, replacing the phrase "contact our support team"
 * with a hyperlink that opens the support page through an IBrowser from Caliburn's IoC. Blank text
 * yields no inlines, and text without the phrase yields a single Run. Otherwise the result is the
 * text before the phrase, the link, and the text after it if that is not blank. A second
 * occurrence of the phrase throws, and ConvertBack leaves the source unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using Caliburn.Micro;
using GitHub.Extensions;
using GitHub.Helpers;

namespace GitHub.Views
{
    /// <summary>
    /// value convertor that looks up a string with any link replaced with a 
    /// anchor element
    /// </summary>
    public class ErrorMessageInlinesConverter : IValueConverter
    {
        const string contactSupportText = "contact our support team";
        /// <summary>
        /// Lazy "before" takes the text up to the first occurrence of the phrase; greedy "after"
        /// takes everything following it, newlines included.
        /// </summary>
        const string regex = @"(?s)(?<before>.*?)contact our support team(?<after>.*)";
        /// <summary>
        /// Resolved once, when the converter is constructed.
        /// </summary>
        readonly IBrowser browser = IoC.Get<IBrowser>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value throws InvalidCastException here; null becomes an empty result in
            // the next check.
            var text = (string)value;

            if (string.IsNullOrWhiteSpace(text))
            {
                return Enumerable.Empty<Inline>();
            }

            var matches = Regex.Matches(text, regex);

            if (matches.Count == 0)
            {
                return new[] { new Run(text) };
            }

            var match = matches[0];
            var before = match.Groups["before"].Value;
            var after = match.Groups["after"].Value;

            var beforeRun = new Run(before);
            // The link shows the same phrase that the regex removed, so the displayed wording does
            // not change.
            var supportLink = new Hyperlink(new Run(contactSupportText));
            supportLink.Click += (o, e) => browser.OpenContactSupportUrl();

            var inlines = new List<Inline>
            {
                beforeRun,
                supportLink
            };

            // Example: "A contact our support team B contact our support team" gives after = " B
            // contact our support team", which matches again and throws.
            var afterMatches = Regex.Matches(after, regex);

            if (afterMatches.Count > 0)
            {
                throw new InvalidOperationException("The error message is formatted incorrectly and contains multiple email links");
            }

            // "Please contact our support team." keeps "." as a final Run, while a trailing "  "
            // is dropped.
            if (!string.IsNullOrWhiteSpace(after))
            {
                inlines.Add(new Run(after));
            }

            return inlines;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
