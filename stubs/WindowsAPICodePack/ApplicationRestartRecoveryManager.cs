// Stand-in for the Windows API Code Pack's restart registration (Microsoft.WindowsAPICodePack.ApplicationServices; not
// served here). It asks Windows (kernel32's RegisterApplicationRestart) to start the program again, with the given
// command line, after it crashes or stops responding.
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.ApplicationServices
{
    public enum RestartRestrictions
    {
        None = 0
    }

    public class RestartSettings
    {
        public RestartSettings(string commandLine, RestartRestrictions restrictions)
        {
            Command = commandLine;
            Restrictions = restrictions;
        }

        internal string Command { get; }

        internal RestartRestrictions Restrictions { get; }
    }

    public static class ApplicationRestartRecoveryManager
    {
        public static void RegisterForApplicationRestart(RestartSettings settings)
        {
            Marshal.ThrowExceptionForHR(RegisterApplicationRestart(settings.Command, (int)settings.Restrictions));
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern int RegisterApplicationRestart(string commandLine, int flags);
    }
}
