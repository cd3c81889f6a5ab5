/*
 * Launches files, folders and programs through the shell and logs each launch. The Process handle
 * is disposed at once, so the started program runs on without being tracked.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using NLog;

namespace GitHub.IO
{
    [Export(typeof(IProcessStarter))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProcessStarter : IProcessStarter
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        public void Start(string fileName)
        {
            Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
        }

        public void Start(string fileName, string arguments)
        {
            Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = true });
        }

        public void OpenToEdit(string path)
        {
            var startInfo = new ProcessStartInfo(path) { UseShellExecute = true };
            // Verbs lists the verbs registered for the file's type. Without "edit", the verb stays
            // empty and the default action runs.
            if (startInfo.Verbs.Contains("edit"))
            {
                startInfo.Verb = "edit";
            }
            Start(startInfo);
        }

        static void Start(ProcessStartInfo startInfo)
        {
            log.Info("Starting '{0}' {1}", startInfo.FileName, startInfo.Arguments);
            // Process.Start can return null when the shell hands the file to a program that is
            // already running; using accepts null.
            using (Process.Start(startInfo))
            {
            }
        }
    }
}
