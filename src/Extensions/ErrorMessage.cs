using System.Text.RegularExpressions;

namespace GitHub.Extensions
{
    /// <summary>
    /// A heading and a message shown to the user. Either may hold regex substitutions ($1, ${name})
    /// that Translation fills from the line of the error output that matched.
    /// </summary>
    public class ErrorMessage
    {
        static readonly Regex placeholderRegex = new Regex(@"\$(\d+|\{\w+\})", RegexOptions.Compiled);

        public ErrorMessage(string heading, string message)
        {
            Heading = heading;
            Message = message;
            HeadingHasPlaceholders = heading != null && placeholderRegex.IsMatch(heading);
            MessageHasPlaceholders = message != null && placeholderRegex.IsMatch(message);
        }

        public string Heading { get; private set; }
        public string Message { get; private set; }
        public bool HeadingHasPlaceholders { get; private set; }
        public bool MessageHasPlaceholders { get; private set; }
    }
}
