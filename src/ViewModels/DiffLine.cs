/*
 * Models one diff line: its old and new line numbers, whether it is included, and its line ending.
 * It supplies a style prefix, equality by numbers and text, detection of git's missing-newline
 * marker, and a debugger summary.
 */
using System;
using System.Diagnostics;

namespace GitHub.ViewModels
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public partial class DiffLine : IEquatable<DiffLine>
    {
        public string OldLineNumber { get; set; }
        public string NewLineNumber { get; set; }
        public Tuple<int, int> Highlight { get; set; }

        public string PrefixForStyle
        {
            get
            {
                switch (Style)
                {
                    case DiffLineStyle.Added:
                        return "+";
                    case DiffLineStyle.Deleted:
                        return "-";
                    case DiffLineStyle.Context:
                        return " ";
                    // Any style other than these three gets no prefix, so its text shows unmarked.
                    default:
                        return String.Empty;
                }
            }
        }

        public bool Include { get; set; }

        public string LineEnding { get; set; }

        public bool Equals(DiffLine line)
        {
            // Numbers match when both are null or both hold equal strings. A null on only one side
            // counts as different.
            var sameOldNumber = OldLineNumber == line.OldLineNumber || (OldLineNumber != null && OldLineNumber.Equals(line.OldLineNumber));
            var sameNewNumber = NewLineNumber == line.NewLineNumber || (NewLineNumber != null && NewLineNumber.Equals(line.NewLineNumber));
            var equals = sameOldNumber && sameNewNumber && Text.Equals(line.Text);
            return equals;
        }

        public bool IsEofWarning
        {
            get { return String.Equals(Text, @"\ No newline at end of file", StringComparison.Ordinal); }
        }

        string DebuggerDisplay
        {
            get
            {
                // For example, an included added line with text foo displays as [X] +foo.
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}{2}", Margin, PrefixForStyle, Text);
            }
        }

        string Margin
        {
            get
            {
                // Only added and deleted lines show the include box. Other lines get three spaces,
                // the box's width, so the text stays aligned.
                return Style == DiffLineStyle.Added || Style == DiffLineStyle.Deleted
                        ? String.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0}]", Include ? "X" : " ")
                        : "   ";
            }
        }
    }
}
