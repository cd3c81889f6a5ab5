/*
 * Turns the lines of a unified diff into a model of numbered, styled lines and renders that model
 * to text with a Mustache template from an embedded resource, optionally passing the result
 * through a post filter. ParseUnifiedDiffSection does the work: it rejects oversize input and
 * detects binary diffs. It then splits the lines into hunks at each "@@" header and computes old
 * and new line numbers in a first pass. A second pass blanks numbers that did not advance, so
 * removed lines show only their old number and added lines only their new one. The hunks are
 * finally flattened into one line list with a page width derived from the longest line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using GitHub.Models;
using Nustache.Core;

namespace GitHub.Helpers
{
    public class XamlDiffGenerator
    {
        /// <summary>
        /// Inputs with more lines than this are not parsed; only IsTooLarge is set.
        /// </summary>
        const int MaxDiffLineCount = 1000;

        readonly string diffTemplate;
        readonly Func<string, string> postFilter;

        public XamlDiffGenerator(IEmbeddedResource diffTemplateResource, Func<string, string> postFilter = null)
        {
            Ensure.ArgumentNotNull(diffTemplateResource, "diffTemplateResource");
            // The template text is read once here and reused for every render.
            this.diffTemplate = diffTemplateResource.GetResourceAsString();
            this.postFilter = postFilter;
        }

        public string GenerateXamlFromDiff(IList<string> diffLines)
        {
            var model = ParseUnifiedDiffSection(diffLines);

            var result = Render.StringToString(diffTemplate, model);
            return postFilter == null ? result : postFilter(result);
        }

        /// <summary>
        /// Removes every character that XmlConvert.IsXmlChar rejects, such as most control
        /// characters; all others, including &lt; and &amp;, are kept as they are.
        /// </summary>
        static string XmlEscape(string unescaped)
        {
            var ret = unescaped.Where(XmlConvert.IsXmlChar).ToArray();
            return new string(ret);
        }

        /// <summary>
        /// Example: "@@ -12,5 +12,7 @@ void Foo()" gives old start 12 and count 5, new start 12 and
        /// count 7, and context "void Foo()".
        /// </summary>
        static readonly Regex sectionRegex = new Regex(@"^@@ -(\d+)(,+(\d+))? \+(\d+)(,(\d+))? @@ ?(.*)$", RegexOptions.Compiled);

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not Urgent. We can fix when we need to change this method.")]
        public static Diff ParseUnifiedDiffSection(IList<string> diffLines)
        {
            Ensure.ArgumentNotNull(diffLines, "diffLines");

            if (diffLines.Count > MaxDiffLineCount)
                return new Diff {IsTooLarge = true};

            // Header lines before the first hunk are dropped, so every group formed below starts
            // with an "@@" line.
            var sectionedDiffLines = diffLines.SkipWhile(x => !x.StartsWith("@@", StringComparison.Ordinal)).ToList();

            // Input with no hunk that is not a binary marker falls through and yields an empty
            // textual diff; so does empty input.
            if (!sectionedDiffLines.Any() && diffLines.Any())
            {
                // NB: If we have no hunk line, check if this is a binary file
                var lastLine = diffLines.LastOrDefault(l => !String.IsNullOrEmpty(l));
                if (lastLine != null && lastLine.StartsWith("Binary files", StringComparison.Ordinal) && lastLine.EndsWith("differ", StringComparison.Ordinal))
                    return new Diff() { IsBinary = true };
            }

            var sectionCount = 0;

            // Each "@@" line bumps the counter and the lines after it keep that value, so a group
            // holds one header plus its hunk body. GroupBy is lazy and runs when ToArray
            // enumerates the Select below.
            var groupedDiffLines = sectionedDiffLines.GroupBy(x => x.StartsWith("@@", StringComparison.Ordinal) ? ++sectionCount : sectionCount);

            var diffSections = groupedDiffLines.Select(sectionLines =>
                {
                    // Single cannot fail here, since every "@@" line starts its own group.
                    var sectionInfo = ParseSectionLine(sectionLines.Single(x => x.StartsWith("@@", StringComparison.Ordinal)));

                    // Seeded one below each start number and clamped at 0, so the first body
                    // line's increment lands on the start. The header line is given this same
                    // object, the only one with isFirstLine set.
                    DiffLineNumberInfo previousLineInfo = new DiffLineNumberInfo()
                    {
                        isFirstLine = true,
                        oldLineNumber = Math.Max(0, sectionInfo.OldFile.Item1 - 1),
                        newLineNumber = Math.Max(0, sectionInfo.NewFile.Item1 - 1),
                    };

                    var sectionInfoClass = new DiffTextSection()
                    {
                        diffLines = sectionLines.Select(line =>
                        {
                            // NB: `shouldShowLineNumber` needs to be computed from the beginning, so we compute it first
                            var nextLineInfo = GetNextLineInfo(line, previousLineInfo);

                            // Example for "@@ -12,3 +12,4 @@": the seed is 11/11, then " a" gets
                            // 12/12, "-b" 13/12, "+c" 13/13 and "+d" 13/14.
                            var diffLine = new DiffLine()
                            {
                                line = XmlEscape(line), // NB: It would be more efficient to use CDATA, but Mustache library doesn't support that
                                styleClass = GetClassForLine(line),
                                shouldShowLineNumber = nextLineInfo,
                            };

                            // Carries the running numbers to the next line, so the lines must be
                            // projected in order.
                            previousLineInfo = nextLineInfo;

                            return diffLine;
                        }).ToArray(),
                    };

                    return sectionInfoClass;
                }).ToArray();

            // We need to traverse through the lines after we have generated them so that we can hide
            // whenever we have either [ old file, new file ] are the same. e.g.
            // 116     116
            // 117         -<!--<StackPanel Visibility="{Binding SourceItem, Converter={StaticResource SourceItemNullVisibilityConverter}}">-->
            // 117 118     -<StackPanel Visibility="{Binding SourceItem, Converter={StaticResource SourceItemNullVisibilityConverter}}">
            var maxLineLength = 0;
            foreach (var section in diffSections)
            {
                var old_fileLineNumberLastSeen = -1;
                var new_fileLineNumberLastSeen = -1;

                foreach (var diffLine in section.diffLines)
                {
                    maxLineLength = Math.Max(maxLineLength, diffLine.line.Length);

                    if (diffLine.shouldShowLineNumber.isFirstLine)
                    {
                        // Header lines lose their numbers, and the last-seen values start one
                        // below the seed, clamped at 0.
                        old_fileLineNumberLastSeen = Math.Max(0, SafeDecrement(diffLine.shouldShowLineNumber.oldLineNumber));
                        new_fileLineNumberLastSeen = Math.Max(0, SafeDecrement(diffLine.shouldShowLineNumber.newLineNumber));
                        diffLine.shouldShowLineNumber = null;
                    }
                    else
                    {
                        // A number equal to the previous line's did not advance, so it is hidden.
                        // For "@@ -0,0 +1,2 @@" both last-seen values are 0, and "+a" keeps old
                        // number 0, so only its new number 1 is shown.
                        if (diffLine.shouldShowLineNumber.oldLineNumber == old_fileLineNumberLastSeen)
                        {
                            old_fileLineNumberLastSeen = diffLine.shouldShowLineNumber.oldLineNumber.Value;
                            diffLine.shouldShowLineNumber.oldLineNumber = null;
                        }
                        else
                        {
                            old_fileLineNumberLastSeen = diffLine.shouldShowLineNumber.oldLineNumber ?? -1;
                        }

                        if (diffLine.shouldShowLineNumber.newLineNumber == new_fileLineNumberLastSeen)
                        {
                            new_fileLineNumberLastSeen = diffLine.shouldShowLineNumber.newLineNumber.Value;
                            diffLine.shouldShowLineNumber.newLineNumber = null;
                        }
                        else
                        {
                            new_fileLineNumberLastSeen = diffLine.shouldShowLineNumber.newLineNumber ?? -1;
                        }
                    }
                }
            }

            // Example: a longest line of 78 characters gives a page width of (78 + 2) * 8 = 640.
            maxLineLength += 2;
            return new Diff
            {
                isTextualDiff = new DiffTextSection
                {
                    pageWidth = maxLineLength * 8, // the number of characters in the largest line * font width. Common monospaced font = 8.
                    diffLines = diffSections.Aggregate(new List<DiffLine>(), (acc, x) => {
                        // Hunks are concatenated in order into one flat array, so each header line
                        // appears inline before its body.
                        acc.AddRange(x.diffLines);
                        return acc;
                    }).ToArray()
                }
            };
        }

        /// <summary>
        /// Header and context lines get a null style.
        /// </summary>
        static string GetClassForLine(string line)
        {
            if (line.StartsWith("+", StringComparison.Ordinal))
                return "Added";

            if (line.StartsWith("-", StringComparison.Ordinal))
                return "Removed";

            return null;
        }

        /// <summary>
        /// A header line returns the previous info object itself. A "+" line advances only the new
        /// number, a "-" line only the old one, and any other line advances both.
        /// </summary>
        static DiffLineNumberInfo GetNextLineInfo(string line, DiffLineNumberInfo previousLineInfo)
        {
            if (line.StartsWith("@@", StringComparison.Ordinal))
                return previousLineInfo;

            return new DiffLineNumberInfo()
            {
                isFirstLine = false,
                oldLineNumber = line.StartsWith("+", StringComparison.Ordinal) ? previousLineInfo.oldLineNumber : SafeIncrement(previousLineInfo.oldLineNumber),
                newLineNumber = line.StartsWith("-", StringComparison.Ordinal) ? previousLineInfo.newLineNumber : SafeIncrement(previousLineInfo.newLineNumber)
            };
        }

        static int SafeIncrement(int? value)
        {
            // A missing number counts as 0, as it does in SafeDecrement.
            return value == null ? 0 : value.Value + 1;
        }
        
        static int SafeDecrement(int? value)
        {
            return value == null ? 0 : value.Value - 1;
        }

        static DiffSectionInfo ParseSectionLine(string sectionLine)
        {
            // A line that does not match leaves every group empty, so ParseInt throws a
            // FormatException; missing counts default to 0.
            var values = sectionRegex.Match(sectionLine);
            return new DiffSectionInfo
            {
                OldFile = new Tuple<int, int>(
                    ParseInt(values.Groups[1].Value),
                    TryParse(values.Groups[3].Value, 0)),
                NewFile = new Tuple<int, int>(
                    ParseInt(values.Groups[4].Value),
                    TryParse(values.Groups[6].Value, 0)),
                Context = values.Groups[7].Value
            };
        }

        static int ParseInt(string s)
        {
            return int.Parse(s, CultureInfo.InvariantCulture);
        }

        static int TryParse(string value, int defaultValue)
        {
            int result;
            // Uses the current culture, unlike ParseInt.
            return int.TryParse(value, out result) ? result : defaultValue;
        }

    }
}
