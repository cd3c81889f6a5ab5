using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using GitHub.IO;

namespace GitHub.Shells
{
    /// <summary>
    /// The Git Shell: PowerShell running the shell.ps1 set-up that GitHubShellSetupHelper writes next
    /// to the packages. The fallback when the chosen shell can't start.
    /// </summary>
    [Export(typeof(IShell))]
    [ExportMetadata("Name", "PowerShell")]
    [ExportMetadata("Order", 0)]
    [ExportMetadata("IsFallBack", true)]
    public class PowerShell : IShell
    {
        readonly IOperatingSystem operatingSystem;
        readonly IProcessLocator processLocator;

        [ImportingConstructor]
        public PowerShell(IOperatingSystem operatingSystem, IProcessLocator processLocator)
        {
            this.operatingSystem = operatingSystem;
            this.processLocator = processLocator;
        }

        public IProcess Start(string workingDirectory)
        {
            var script = operatingSystem.Environment.LocalGitHubApplicationDataPath.Combine("shell.ps1");
            var arguments = string.Format(CultureInfo.InvariantCulture, "-NoExit -ExecutionPolicy Bypass -File \"{0}\"", script);
            return Start("powershell.exe", arguments, workingDirectory ?? operatingSystem.Environment.UserProfilePath, processLocator);
        }

        /// <summary>
        /// Starts a shell in the folder; the process is then known by its id, so a repeat request
        /// can bring the same window back.
        /// </summary>
        internal static IProcess Start(string fileName, string arguments, string workingDirectory, IProcessLocator processLocator)
        {
            using (var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, WorkingDirectory = workingDirectory }))
            {
                return processLocator.GetProcessById(process.Id);
            }
        }
    }
}
