/*
 * Console access behind an interface: output writer, raw standard streams, and line and error
 * writing.
 */
using System.IO;

namespace GitHub.IO
{
    public interface IConsole
    {
        TextWriter Out { get; }
        Stream OpenStandardInput();
        Stream OpenStandardOutput();
        void WriteLine();
        void WriteLine(string value);
        void WriteError(string value);
    }
}
