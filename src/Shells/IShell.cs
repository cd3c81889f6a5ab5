/*
 * Launches a shell in a working directory and returns its process.
 */
using GitHub.IO;
using GitHub.Models;

namespace GitHub.Shells
{
    public interface IShell
    {
        IProcess Start(string workingDirectory);
    }
}
