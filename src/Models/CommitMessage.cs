/*
 * Splits a raw commit message into a first-line summary and the remaining details, and keeps the
 * original text as FullMessage. Equality and hashing use only Summary and Details. So messages
 * that differ only in line endings, blank lines after the summary or surrounding whitespace in the
 * details compare equal.
 */
using System;
using System.Linq;

namespace GitHub.Models
{
    public class CommitMessage : IEquatable<CommitMessage>
    {
        /// <summary>
        /// Gets the summary.
        /// </summary>
        /// <value>
        /// The summary.
        /// </value>
        public string Summary { get; private set; }
        /// <summary>
        /// Gets the details.
        /// </summary>
        /// <value>
        /// The details.
        /// </value>
        public string Details { get; private set; }
        /// <summary>
        /// Gets the full message.
        /// </summary>
        /// <value>
        /// The full message.
        /// </value>
        public string FullMessage { get; private set; }

        public CommitMessage()
        {
        }

        public CommitMessage(string fullMessage)
        {
            // Null or empty input leaves all three properties null, the same as the parameterless
            // constructor.
            if (String.IsNullOrEmpty(fullMessage))
                return;

            // Normalising CRLF first keeps stray carriage returns out of the split lines.
            var lines = fullMessage.Replace("\r\n", "\n").Split('\n');

            Summary = lines.FirstOrDefault();

            FullMessage = fullMessage;

            // Empty lines right after the summary are skipped, and Details stays null unless some
            // remaining line has non-whitespace text. For "Fix\n\nLine one\nLine two", Summary is
            // "Fix" and Details is the two lines joined by the platform newline.
            var parts = lines.Skip(1).SkipWhile(string.IsNullOrEmpty).ToList();
            this.Details = parts.Any(x => !string.IsNullOrWhiteSpace(x)) ? string.Join(Environment.NewLine, parts).Trim() : null;
        }

        public bool Equals(CommitMessage other)
        {
            if (ReferenceEquals(other, null))
                return false;

            return String.Equals(this.Summary, other.Summary) && String.Equals(Details, other.Details);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CommitMessage);
        }

        public override int GetHashCode()
        {
            return Tuple.Create(Summary, Details).GetHashCode();
        }
    }
}
