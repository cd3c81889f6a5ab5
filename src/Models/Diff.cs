using GitHub.Extensions;
using LibGit2Sharp;
using System.Windows;

namespace GitHub.Models
{
    /// <summary>
    /// Holds what is needed to show one file's change: text, binary flag, image path or a message,
    /// with a flag for a diff too large to count.
    /// </summary>
    public class Diff
    {
        /// <summary>
        /// Contains the text for a textual diff
        /// </summary>
        public DiffTextSection isTextualDiff { get; set; }
        /// <summary>
        /// Specifies whether the diff is binary
        /// </summary>
        public bool IsBinary { get; set; }

        /// <summary>
        /// Relative path to the image if this diff is an image diff
        /// </summary>
        public string imagePath { get; set; }

        /// <summary>
        /// Free text that describes the diff, kept apart from the textual and image content.
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// Specifies whether the diff is too large to count
        /// </summary>
        public bool IsTooLarge { get; set; }
    }
}
