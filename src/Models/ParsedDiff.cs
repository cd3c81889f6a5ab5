/*
 * Holds the result of parsing one file's diff: its path, text lines with old and new line numbers
 * and a style class, and flags for binary and Git LFS pointer content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GitHub.Helpers;

namespace GitHub.Models
{
    public class ParsedDiff
    {
        public ParsedDiff(string relativePath)
        {
            // A null or empty path is rejected, since IsImage reads its extension.
            Ensure.ArgumentNotNullOrEmptyString(relativePath, "relativePath");

            // Starts with an empty section so Lines can be enumerated before any parse fills it.
            IsTextualDiff = new DiffTextSection();
            RelativePath = relativePath;
        }

        public string RelativePath { get; private set; }

        public DiffTextSection IsTextualDiff { get; set; }

        public bool IsBinary { get; set; }
        public bool IsGitLfsPointerFile { get; set; }

        private static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tiff", ".ico" };
        public bool IsImage()
        {
            // Only binary diffs count, and the extension match ignores case, so a binary Logo.PNG
            // qualifies while a text diff of photo.png does not.
            return IsBinary && imageExtensions.Any(x => RelativePath.EndsWith(x, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class DiffTextSection
    {
        public DiffTextSection()
        {
            Lines = Enumerable.Empty<DiffLine>();
        }

        public IEnumerable<DiffLine> Lines { get; set; }
    }

    public class DiffLine
    {
        public DiffLineNumberInfo ShouldShowLineNumber { get; set; }
        public string StyleClass { get; set; }
        public string Line { get; set; }
    }

    public class DiffLineNumberInfo
    {
        public int? OldLineNumber { get; set; }
        public int? NewLineNumber { get; set; }
        public bool IsFirstLine { get; set; }
    }

    public class DiffSectionInfo
    {
        public Tuple<int, int> OldFile { get; set; }
        public Tuple<int, int> NewFile { get; set; }
        public string Context { get; set; }
    }
}
