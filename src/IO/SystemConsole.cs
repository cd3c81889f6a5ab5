/*
 * Passes console output, error output and the standard streams straight through to System.Console
 * behind IConsole, exported as one shared instance so callers depend on the interface instead of
 * the static class.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;

namespace GitHub.IO
{
    [Export(typeof(IConsole))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SystemConsole : IConsole
    {
        public TextWriter Out
        {
            get { return Console.Out; }
        }

        public Stream OpenStandardInput()
        {
            return Console.OpenStandardInput();
        }

        public Stream OpenStandardOutput()
        {
            return Console.OpenStandardOutput();
        }

        public void WriteLine()
        {
            Console.WriteLine();
        }

        public void WriteLine(string value)
        {
            Console.WriteLine(value);
        }

        /// <summary>
        /// Goes to standard error, kept apart from Out.
        /// </summary>
        public void WriteError(string value)
        {
            Console.Error.WriteLine(value);
        }
    }
}
