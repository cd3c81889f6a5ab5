using System;
using System.IO;
using System.Linq;

namespace GitHub.IO
{
    /// <summary>
    /// Finds a program the way a shell would: in each folder of PATH, trying the Windows
    /// executable extensions there.
    /// </summary>
    static class ExecutableSearch
    {
        public static string FindOnPath(string name)
        {
            var folders = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            var extensions = Path.DirectorySeparatorChar == '\\'
                ? (Environment.GetEnvironmentVariable("PATHEXT") ?? ".exe;.cmd;.bat").Split(';')
                : new[] { "" };

            return folders
                .SelectMany(folder => extensions.Select(extension => Path.Combine(folder.Trim('"'), name + extension)))
                .FirstOrDefault(File.Exists);
        }
    }
}
