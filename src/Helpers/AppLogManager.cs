/*
 * Configures NLog for the whole process. Initialize builds the file and ring targets and installs
 * them as the global configuration, so it has to run before Target, SpillTheLogToDesktop or any
 * logging that should reach them. FlushLogBeforeExit and Dispose act on the global LogManager
 * rather than on the targets directly.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace GitHub.Helpers
{
    /// <summary>
    /// Logs to a file in the program's local application-data folder (Info and above) and keeps the
    /// latest lines, Debug and above, in a RingTarget for SpillTheLogToDesktop and crash reports.
    /// </summary>
    [Export(typeof(IAppLogManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class AppLogManager : IAppLogManager
    {
        /// <summary>
        /// The exception part is added only when a log event carries one, on its own line with the
        /// exception's full ToString text.
        /// </summary>
        const string layout = "${longdate}|${level:uppercase=true}|${threadid}|${logger}|${message}${onexception:${newline}${exception:format=tostring}}";
        const string logFileName = "log.txt";
        const string crashLogFileName = "crash-log.txt";

        FileTarget fileTarget;
        RingTarget ringTarget;

        public IServiceProvider ServiceProvider { get; set; }
        public HaystackTarget HaystackTarget { get; set; }
        public ProfilerTarget ProfilerTarget { get; set; }

        public TargetWithLayout Target
        {
            get { return fileTarget; }
        }

        public void Initialize()
        {
            var logDirectory = PersistentBlobCache.ApplicationDataPath;

            fileTarget = new FileTarget
            {
                Name = "file",
                FileName = Path.Combine(logDirectory, logFileName),
                Layout = layout,
                ArchiveAboveSize = 10 * 1024 * 1024,
                MaxArchiveFiles = 1
            };
            ringTarget = new RingTarget
            {
                Name = "ring",
                Layout = layout,
                ReportFilePath = Path.Combine(logDirectory, crashLogFileName)
            };

            var config = new LoggingConfiguration();
            config.AddTarget(fileTarget);
            config.AddTarget(ringTarget);
            config.LoggingRules.Add(new LoggingRule("*", LogLevel.Info, fileTarget));
            config.LoggingRules.Add(new LoggingRule("*", LogLevel.Debug, ringTarget));
            LogManager.Configuration = config;
        }

        public void FlushLogBeforeExit()
        {
            // Waits at most 15 seconds for pending writes, so exit cannot hang on a slow target.
            LogManager.Flush(TimeSpan.FromSeconds(15));
        }

        public void SpillTheLogToDesktop()
        {
            // The timestamp uses local time and invariant digits, so dumps made in different
            // seconds get distinct names that sort by time instead of overwriting each other.
            var path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                "log-" + DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + ".txt");

            using (var writer = new StreamWriter(path))
                ringTarget.DumpToWriterOrConsole(null, writer);
        }

        public void Dispose()
        {
            LogManager.Shutdown();
        }
    }
}
