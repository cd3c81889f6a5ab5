using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace GitHub.Extensions
{
    public static class StringExtensions
    {
        static readonly char[] directorySeparators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        public static bool IsNullOrEmpty(this string s)
        {
            return String.IsNullOrEmpty(s);
        }

        public static bool IsNotNullOrEmpty(this string s)
        {
            return !String.IsNullOrEmpty(s);
        }

        public static bool Contains(this string s, string value, StringComparison comparison)
        {
            return s.IndexOf(value, comparison) >= 0;
        }

        public static string EnsureEndsWith(this string s, char c)
        {
            return s.Length > 0 && s[s.Length - 1] == c ? s : s + c;
        }

        /// <summary>
        /// For log messages: the value in double quotes, or (null).
        /// </summary>
        public static string DebugRepresentation(this string s)
        {
            return s == null ? "(null)" : "\"" + s + "\"";
        }

        /// <summary>
        /// Puts the value in double quotes for a command line, unless it already is.
        /// </summary>
        public static string DoubleQuoteSafely(this string s)
        {
            if (s != null && s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"')
                return s;
            return "\"" + s + "\"";
        }

        public static string RemoveSurroundingQuotes(this string s)
        {
            if (s != null && s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"')
                return s.Substring(1, s.Length - 2);
            return s;
        }

        /// <summary>
        /// The text without <paramref name="suffix"/> at its end (compared ignoring case); the
        /// text itself when it does not end with it.
        /// </summary>
        public static string TrimEnd(this string s, string suffix)
        {
            return s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) ? s.Substring(0, s.Length - suffix.Length) : s;
        }

        /// <summary>
        /// The text after the first <paramref name="value"/>, or null when it does not occur.
        /// </summary>
        public static string RightAfter(this string s, string value)
        {
            var index = s.IndexOf(value, StringComparison.Ordinal);
            return index < 0 ? null : s.Substring(index + value.Length);
        }

        /// <summary>
        /// The text before the last <paramref name="value"/>, or null when it does not occur.
        /// </summary>
        public static string LeftBeforeLast(this string s, string value)
        {
            var index = s.LastIndexOf(value, StringComparison.Ordinal);
            return index < 0 ? null : s.Substring(0, index);
        }

        /// <summary>
        /// Each value with the separator in front, so the result can be appended to a list that
        /// uses the same separator (such as PATH); empty when there are no values.
        /// </summary>
        public static string JoinForAppending(this string separator, IEnumerable<string> values)
        {
            return String.Concat(values.Select(v => separator + v));
        }

        /// <summary>
        /// A path with this system's directory separator; git gives '/' in relative paths.
        /// </summary>
        public static string NormalizePath(this string path)
        {
            return path == null ? null : path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The part after the last directory separator; unlike Path.GetFileName it does not check
        /// the characters.
        /// </summary>
        public static string ParseFileName(this string path)
        {
            return path.Substring(path.LastIndexOfAny(directorySeparators) + 1);
        }

        /// <summary>
        /// The part before the last directory separator, or an empty string for a bare file name.
        /// </summary>
        public static string ParseParentDirectory(this string path)
        {
            var index = path.LastIndexOfAny(directorySeparators);
            return index < 0 ? String.Empty : path.Substring(0, index);
        }

        public static int ToInt32(this string s)
        {
            return Int32.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A branch name as a sentence: "fix-login_page" gives "Fix login page".
        /// </summary>
        public static string Humanize(this string s)
        {
            if (String.IsNullOrEmpty(s))
                return s;
            var words = s.Replace('-', ' ').Replace('_', ' ').Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var sentence = String.Join(" ", words);
            return sentence.Length == 0 ? sentence : Char.ToUpper(sentence[0], CultureInfo.CurrentCulture) + sentence.Substring(1);
        }

        /// <summary>
        /// Breaks each line at spaces so no line is longer than <paramref name="width"/>, except a
        /// single word that is longer on its own. Existing line breaks are kept.
        /// </summary>
        public static string Wrap(this string text, int width)
        {
            var result = new StringBuilder();
            var lines = text.Replace("\r\n", "\n").Split('\n');
            for (var i = 0; i < lines.Length; i++)
            {
                if (i > 0) result.Append(Environment.NewLine);
                var line = new StringBuilder();
                var lineStarted = false;
                foreach (var word in lines[i].Split(' '))
                {
                    if (lineStarted && line.Length + 1 + word.Length > width)
                    {
                        result.Append(line.ToString()).Append(Environment.NewLine);
                        line.Clear();
                        lineStarted = false;
                    }
                    if (lineStarted) line.Append(' ');
                    line.Append(word);
                    lineStarted = true;
                }
                result.Append(line.ToString());
            }
            return result.ToString();
        }
    }
}
