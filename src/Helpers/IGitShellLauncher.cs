/*
 * Declares two ways to start a shell in a working directory, each returning an IProcess, plus a
 * listing of shell metadata.
 */
using GitHub.IO;
using GitHub.Shells;
using System.Collections.Generic;
using GitHub.Primitives;

namespace GitHub.Helpers
{
    public interface IGitShellLauncher
    {
        IProcess StartDefaultShell(string workingDirectory);

        IProcess StartDefaultShellFromCommandLine(string workingDirectory);

        ICollection<IShellMetadata> GetShellsMetadata();
    }
}
