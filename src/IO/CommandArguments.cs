using System.Collections.Generic;
using System.Globalization;

namespace GitHub.IO
{
    /// <summary>
    /// Builds a git command line. Each argument is added as written, so an argument holding
    /// spaces must bring its own quotes, e.g. AddArg("\"{0}\"", path).
    /// </summary>
    public class CommandArguments
    {
        readonly List<string> arguments = new List<string>();

        public void AddArg(string argument)
        {
            arguments.Add(argument);
        }

        public void AddArg(string format, params object[] args)
        {
            arguments.Add(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public override string ToString()
        {
            return string.Join(" ", arguments);
        }
    }
}
