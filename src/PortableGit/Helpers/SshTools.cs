using System.Diagnostics;
using System.IO;
using GitHub.IO;

namespace GitHub.PortableGit.Helpers
{
    /// <summary>
    /// Runs the OpenSSH tools that come with the git the program runs (usr/bin of the portable
    /// git), or else those on the PATH.
    /// </summary>
    class SshTools
    {
        readonly IPortableGitManager portableGitManager;

        public SshTools(IPortableGitManager portableGitManager)
        {
            this.portableGitManager = portableGitManager;
        }

        public ObservableProcess Run(string tool, string arguments)
        {
            var startInfo = new ProcessStartInfo(Find(tool), arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            return new ObservableProcess(startInfo, true);
        }

        string Find(string tool)
        {
            var portable = Path.Combine(portableGitManager.GetPortableGitDestinationDirectory(false), "usr", "bin", tool + ".exe");
            if (File.Exists(portable))
            {
                return portable;
            }
            return ExecutableSearch.FindOnPath(tool) ?? tool;
        }
    }
}
