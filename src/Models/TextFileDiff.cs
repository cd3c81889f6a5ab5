/*
 * Turns raw diff lines into display lines and then highlights the changed span within single-line
 * edits. Each line gets display line numbers, a style, and its text with the line ending split
 * off. Both constructors run the same two steps in the same order: the transform first, then
 * MarkIntraLineDiffs, which relies on the styles the transform has set. IsSingleLineDiff decides
 * which lines are isolated remove/add pairs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GitHub.Extensions;
using GitHub.ViewModels;

namespace GitHub.Models
{
    class TextFileDiff : FileDiff, ITextFileDiff
    {
        public TextFileDiff(CommittedFile committedFile, IEnumerable<DiffLine> diffLines)
            : base(committedFile)
        {
            Lines = new List<GitHub.ViewModels.DiffLine>(
                TransformDiffLines(diffLines));
            MarkIntraLineDiffs();
        }

        public TextFileDiff(UncommittedFile uncommittedFile, IEnumerable<DiffLine> diffLines) 
            : base (uncommittedFile)
        {
            Lines = new List<GitHub.ViewModels.DiffLine>(
                TransformDiffLines(diffLines));
            MarkIntraLineDiffs();
        }

        public List<GitHub.ViewModels.DiffLine> Lines { get; private set; }

        static IEnumerable<GitHub.ViewModels.DiffLine> TransformDiffLines(IEnumerable<DiffLine> diffLines)
        {
            return diffLines.Select(line =>
            {
                var diffLine = new GitHub.ViewModels.DiffLine();
                // A line with no line-number info becomes a header showing "..." for both numbers,
                // and it skips the style switch.
                if (line.ShouldShowLineNumber == null)
                {
                    diffLine.OldLineNumber = diffLine.NewLineNumber = "...";
                    diffLine.Style = DiffLineStyle.Header;
                }
                else
                {
                    if (line.ShouldShowLineNumber.IsFirstLine)
                    {
                        diffLine.OldLineNumber = diffLine.NewLineNumber = "...";
                        diffLine.Style = DiffLineStyle.Header;
                    }
                    else
                    {
                        diffLine.OldLineNumber = line.ShouldShowLineNumber.OldLineNumber == null ? null : 
                            line.ShouldShowLineNumber.OldLineNumber.Value.ToString(CultureInfo.InvariantCulture);
                        diffLine.NewLineNumber = line.ShouldShowLineNumber.NewLineNumber == null ? null :
                            line.ShouldShowLineNumber.NewLineNumber.Value.ToString(CultureInfo.InvariantCulture);
                    }

                    // Any StyleClass other than these three leaves the style at the DiffLine
                    // default.
                    switch (line.StyleClass)
                    {
                        case "Removed":
                            diffLine.Style = DiffLineStyle.Deleted;
                            break;
                        case "Added":
                            diffLine.Style = DiffLineStyle.Added;
                            break;
                        case null:
                            diffLine.Style = DiffLineStyle.Context;
                            break;
                    }
                }

                // Everything from the first CR or LF onward goes to LineEnding; for example,
                // "+foo\r\n" gives Text "+foo" and LineEnding "\r\n".
                int idx = line.Line.IndexOfAny(new[] { '\r', '\n' });
                if (idx > -1)
                {
                    diffLine.LineEnding = line.Line.Substring(idx);
                    diffLine.Text = line.Line.Substring(0, idx);
                }
                else
                {
                    diffLine.Text = line.Line;
                }

                var noNewLine = diffLine.Text.EndsWith(@"\ No newline at end of file", StringComparison.Ordinal);
                // Strips the leading diff marker (for example "+foo" becomes "foo"), but not from
                // headers, empty text, or the "No newline at end of file" marker line.
                if (diffLine.Style != DiffLineStyle.Header && !diffLine.Text.IsNullOrEmpty() && !noNewLine)
                {
                    diffLine.Text = diffLine.Text.Substring(1);
                }

                return diffLine;
            });
        }

        void MarkIntraLineDiffs()
        {
            // Starting at 1 and stopping before the last line keeps the i-1 and i+1 lookups in
            // range.
            for (int i = 1; i < Lines.Count - 1; i++)
            {
                if (!IsSingleLineDiff(i)) continue;

                var str1 = Lines[i].Text;
                // An added line is compared with the deleted line just above it, and a deleted
                // line with the added line just below it.
                var str2 = Lines[i].Style == DiffLineStyle.Added
                    ? Lines[i - 1].Text
                    : Lines[i + 1].Text;

                // len1 and len2 are the last indices, so an empty string gives -1 and neither loop
                // runs.
                var len1 = str1.Length - 1;
                var len2 = str2.Length - 1;
                var min = Math.Min(len1, len2);

                // Find how many matching characters there are at the beginning of the strings
                var startCount = 0;
                // Worked example: "abcXd" against "abcYd" stops with startCount 3.
                while (startCount <= min && str1[startCount] == str2[startCount])
                {
                    startCount++;
                }

                var endCount = 0;
                // Counts matching characters from the end, capped so the suffix cannot overlap the
                // prefix already matched in str2. In the example, 'd' matches and 'X' does not, so
                // endCount is 1.
                while (endCount <= min && endCount <= (len2 - startCount) && str1[len1 - endCount] == str2[len2 - endCount])
                {
                    endCount++;
                }

                // The highlight is (start, length) of the differing middle of str1. In the example
                // that is (3, 4-1-3+1) = (3, 1), which covers "X". Identical strings fail this
                // test and get no highlight.
                if (len1 - endCount >= startCount)
                {
                    Lines[i].Highlight = Tuple.Create(startCount, len1 - endCount - startCount + 1);
                }
            }
        }

        bool IsSingleLineDiff(int i)
        {
            // A single line changes in a diff looks like:
            //
            // context
            // - removed line
            // + added line
            //
            // Or vice-versa
            if (Lines[i].Style == DiffLineStyle.Deleted)
            {
                // deleted followed by added and then context
                return (!(i > 1 && Lines[i - 1].Style == DiffLineStyle.Deleted))
                       && i + 1 != Lines.Count
                       && Lines[i + 1].Style == DiffLineStyle.Added
                       && (i + 1 == Lines.Count || (i + 2 != Lines.Count && Lines[i + 2].Style == DiffLineStyle.Context));
            }

            // An added line qualifies if the next line is not added, the previous line is deleted,
            // and the line two back is context or header, or i is 2.
            if (Lines[i].Style == DiffLineStyle.Added)
            {
                // added preceded by deleted and either context or header
                return !(i < Lines.Count - 1 && Lines[i + 1].Style == DiffLineStyle.Added)
                       && i != 1 && Lines[i - 1].Style == DiffLineStyle.Deleted
                       && (i == 2 || Lines[i - 2].Style == DiffLineStyle.Context || Lines[i - 2].Style == DiffLineStyle.Header);
            }

            return false;
        }
    }
}
