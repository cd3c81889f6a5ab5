/*
 * Turns the lines of one file's unified diff into a ParsedDiff, marked as empty, binary, a Git LFS
 * pointer, or a textual diff. For text, lines are grouped into hunks at each "@@" header. Each
 * line gets old and new line numbers by walking forward from its header's start positions. A
 * second pass clears any number that repeats the one just written in that column, and all hunks
 * are then flattened into one line list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using GitHub.Models;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.Helpers
{
    public static class DiffParser
    {
        /// <summary>
        /// Matches a hunk header such as "@@ -10,3 +12,4 @@ text": group 1 is the old start, 3 the
        /// old count, 4 the new start and 6 the new count; both counts are optional.
        /// </summary>
        static readonly Regex sectionRegex = new Regex(@"^@@ -(\d+)(,+(\d+))? \+(\d+)(,(\d+))? @@ ?(.*)$", RegexOptions.Compiled);
        static readonly Regex binaryRegex = new Regex(@"^Binary files .*differ\r?\n?$");

        /// <summary>
        /// Lines before the first "@@" header are dropped, and header lines stay inline in the
        /// result. Throws if diffLines is null.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not Urgent. We can fix when we need to change this method.")]
        public static ParsedDiff ParseUnifiedDiffSection(IList<string> diffLines, string relativeFilePath)
        {
            Ensure.ArgumentNotNull(diffLines, "diffLines");

            if (diffLines.Count == 0)
            {
                return new ParsedDiff(relativeFilePath);
            }

            var startAtFirstSectionDiff = diffLines.SkipWhile(x => !x.StartsWith("@@", StringComparison.Ordinal)).ToList();

            // Binary detection runs only when no hunk header exists, and tests the last non-empty
            // line.
            if (!startAtFirstSectionDiff.Any() && diffLines.Any())
            {
                // Null if every line is null or empty, since LastOrDefault finds no match.
                var last = diffLines.LastOrDefault(l => !string.IsNullOrEmpty(l));

                if (last != null && binaryRegex.IsMatch(last))
                {
                    return new ParsedDiff(relativeFilePath) { IsBinary = true };
                }
            }

            // An LFS pointer diff is recognized by the pointer spec text on the line directly
            // after the first hunk header.
            var hasLfsPointers = startAtFirstSectionDiff.Skip(1).FirstOrDefault();
            if (hasLfsPointers != null && hasLfsPointers.Contains("version https://git-lfs.github.com/spec"))
            {
                return new ParsedDiff(relativeFilePath) { IsGitLfsPointerFile = true };
            }

            var sectionCount = 0;
            // The key rises at each "@@" line, so a header and the lines after it share one group;
            // because the key comes from a counter changed during enumeration, this sequence must
            // be enumerated only once, which the ToArray below does.
            var sections = startAtFirstSectionDiff.GroupBy(x => x.StartsWith("@@", StringComparison.Ordinal) ? ++sectionCount : sectionCount);
            
            var parsedSections = sections.Select(sectionLines =>
            {
                var diffSectionInfo = ParseSectionLine(sectionLines.Single(x => x.StartsWith("@@", StringComparison.Ordinal)));
                // Starting one below the header's start makes the first counted line land on the
                // start itself; a start of 0, as in "@@ -0,0 +1,2 @@", clamps to 0 rather than -1.
                var previousLineInfo = new DiffLineNumberInfo
                {
                    IsFirstLine = true,
                    OldLineNumber = Math.Max(0, diffSectionInfo.OldFile.Item1 - 1),
                    NewLineNumber = Math.Max(0, diffSectionInfo.NewFile.Item1 - 1),
                };

                return new DiffTextSection
                {
                    Lines = sectionLines.Select(line =>
                    {
                        var lineNumberInfo = GetNextLineInfo(line, previousLineInfo);

                        var diffLine = new DiffLine
                        {
                            Line = line,
                            StyleClass = GetClassForLine(line),
                            ShouldShowLineNumber = lineNumberInfo
                        };

                        // Each line's numbers are derived from the previous line's, so this
                        // closure relies on lines being visited in order.
                        previousLineInfo = lineNumberInfo;

                        return diffLine;
                    }).ToArray()
                };
            });

            var sectionsArray = parsedSections.ToArray();

            // A number equal to the one last written in its column is cleared. Example for "@@
            // -10,3 +12,4 @@" followed by a context, a "-" and a "+" line: numbers 10/12, 11/12,
            // 11/13; the "-" line loses new 12 and the "+" line loses old 11.
            foreach (var section in sectionsArray)
            {
                int lastOldLineWritten = -1;
                int lastNewLineWritten = -1;

                foreach (var line in section.Lines)
                {
                    // The header seeds the trackers at its start minus two, clamped to 0, and
                    // shows no numbers itself.
                    if (line.ShouldShowLineNumber.IsFirstLine)
                    {
                        lastOldLineWritten = Math.Max(0, SafeDecrement(line.ShouldShowLineNumber.OldLineNumber));
                        lastNewLineWritten = Math.Max(0, SafeDecrement(line.ShouldShowLineNumber.NewLineNumber));
                        line.ShouldShowLineNumber = null;
                        continue;
                    }

                    // Showing line numbers may look unnecessary below, but it is needed to record the oldLine overrides
                    if (line.ShouldShowLineNumber.OldLineNumber == lastOldLineWritten && line.ShouldShowLineNumber.OldLineNumber != null)
                    {
                        var oldLine = line.ShouldShowLineNumber.OldLineNumber;
                        Debug.Assert(oldLine != null, "oldLine != null");
                        lastOldLineWritten = (int)oldLine;
                        line.ShouldShowLineNumber.OldLineNumber = null;
                    }
                    else
                    {
                        // A null number resets the tracker to -1, which no computed number can
                        // equal.
                        lastOldLineWritten = line.ShouldShowLineNumber.OldLineNumber ?? -1;
                    }

                    // Showing line numbers may look unnecessary below, but it is needed to record the newLine overrides
                    if (line.ShouldShowLineNumber.NewLineNumber == lastNewLineWritten && line.ShouldShowLineNumber.NewLineNumber != null)
                    {
                        var newLine = line.ShouldShowLineNumber.NewLineNumber;
                        Debug.Assert(newLine != null, "newLine != null");
                        lastNewLineWritten = (int)newLine;
                        line.ShouldShowLineNumber.NewLineNumber = null;
                    }
                    else
                    {
                        lastNewLineWritten = line.ShouldShowLineNumber.NewLineNumber ?? -1;
                    }
                }
            }

            return new ParsedDiff(relativeFilePath)
            {
                IsTextualDiff = new DiffTextSection
                {
                    Lines = sectionsArray.Aggregate(new List<DiffLine>(), (acc, x) =>
                    {
                        acc.AddRange(x.Lines);
                        return acc;
                    }).ToArray()
                }
            };
        }

        /// <summary>
        /// Header and context lines get null.
        /// </summary>
        static string GetClassForLine(string line)
        {
            if (line.StartsWith("+", StringComparison.Ordinal))
            {
                return "Added";
            }
            if (line.StartsWith("-", StringComparison.Ordinal))
            {
                return "Removed";
            }
            return null;
        }

        /// <summary>
        /// A "+" line advances only the new number, a "-" line only the old, and a context line
        /// both; a header returns the previous info unchanged, which is how it keeps the
        /// IsFirstLine marker.
        /// </summary>
        static DiffLineNumberInfo GetNextLineInfo(string line, DiffLineNumberInfo previousLineInfo)
        {
            if (line.StartsWith("@@", StringComparison.Ordinal))
            {
                return previousLineInfo;
            }

            var nextInfo = new DiffLineNumberInfo
            {
                IsFirstLine = false,
                OldLineNumber = line.StartsWith("+", StringComparison.Ordinal) ? previousLineInfo.OldLineNumber : SafeIncrement(previousLineInfo.OldLineNumber),
                NewLineNumber = line.StartsWith("-", StringComparison.Ordinal) ? previousLineInfo.NewLineNumber : SafeIncrement(previousLineInfo.NewLineNumber),
            };

            return nextInfo;
        }

        /// <summary>
        /// A missing number becomes 0 here and in SafeDecrement rather than staying null.
        /// </summary>
        static int SafeIncrement(int? value)
        {
            if (!value.HasValue) return 0;
            return value.Value + 1;
        }

        static int SafeDecrement(int? value)
        {
            if (!value.HasValue) return 0;
            return value.Value - 1;
        }

        /// <summary>
        /// A line that does not match leaves group 1 empty, so ParseInt throws FormatException; a
        /// missing count becomes 0.
        /// </summary>
        static DiffSectionInfo ParseSectionLine(string sectionLine)
        {
            var m = sectionRegex.Match(sectionLine);

            var result = new DiffSectionInfo
            {
                OldFile = Tuple.Create(ParseInt(m.Groups[1].Value), TryParse(m.Groups[3].Value, defaultValue: 0)),
                NewFile = Tuple.Create(ParseInt(m.Groups[4].Value), TryParse(m.Groups[6].Value, defaultValue: 0)),
                Context = m.Groups[5].Value,
            };
            return result;
        }

        static int ParseInt(string s)
        {
            return int.Parse(s, CultureInfo.InvariantCulture);
        }

        static int TryParse(string value, int defaultValue)
        {
            int result;
            return int.TryParse(value, out result) ? result : defaultValue;
        }
    }
}
