using System.Collections.Generic;
using System.Globalization;
using GitHub.ViewModels;

namespace GitHub.Helpers
{
    /// <summary>
    /// Writes a patch line by line for git apply: diff lines with their +, - or space, lines
    /// joined by '\n' with none after the last.
    /// </summary>
    public class DiffBuilder
    {
        readonly List<string> lines = new List<string>();

        public void Write(string line)
        {
            lines.Add(line);
        }

        /// <summary>
        /// A deleted line that is not included stays in the file, so it is written as context.
        /// </summary>
        public void Write(DiffLine line)
        {
            // git's "\ No newline at end of file" marker has no prefix.
            if (line.IsEofWarning)
                lines.Add(line.Text);
            else if (line.Style == DiffLineStyle.Deleted && !line.Include)
                lines.Add(" " + line.Text);
            else
                lines.Add(line.PrefixForStyle + line.Text);
        }

        public void WriteFormat(string format, params object[] args)
        {
            lines.Add(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public override string ToString()
        {
            return string.Join("\n", lines);
        }
    }
}
