/*
 * Joins diff lines into one newline-separated string, cutting any line longer than 512 characters.
 */
using GitHub.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace GitHub.Extensions
{
    public static class DiffLineExtensions
    {
        public static string LinesToDiff(this IEnumerable<DiffLine> lines)
        {
            return string.Join(System.Environment.NewLine, lines.Select(TruncateIfNecessary));
        }

        static string TruncateIfNecessary(DiffLine line)
        {
            const int MaxLineLengthBeforeTruncation = 512;

            if (line.Text.Length <= MaxLineLengthBeforeTruncation)
                return line.Text;

            // A 600-character line keeps its first 512 characters, followed by the truncation
            // marker. A line of exactly 512 characters is returned unchanged.
            return line.Text.Substring(0, MaxLineLengthBeforeTruncation) + "...(line truncated)...";
        }
    }
}
