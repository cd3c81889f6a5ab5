using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using NLog;
using NLog.Targets;

namespace GitHub.Helpers
{
    /// <summary>
    /// Keeps the last Size log lines in memory, to be written out after a crash or on request.
    /// </summary>
    [Target("Ring")]
    public sealed class RingTarget : TargetWithLayout
    {
        const int werRegFileTypeOther = 2;
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly Queue<string> lines = new Queue<string>();

        public RingTarget()
        {
            Size = 1000;
        }

        public int Size { get; set; }

        /// <summary>
        /// The file that SaveToWerReport writes and attaches to the crash report.
        /// </summary>
        public string ReportFilePath { get; set; }

        protected override void Write(LogEventInfo logEvent)
        {
            var line = Layout.Render(logEvent);
            lock (lines)
            {
                lines.Enqueue(line);
                while (lines.Count > Size)
                    lines.Dequeue();
            }
        }

        /// <summary>
        /// Writes the exception (if any) and the kept lines to the writer, or to the console's error
        /// output when there is no writer.
        /// </summary>
        public void DumpToWriterOrConsole(Exception exception, TextWriter writer)
        {
            writer = writer ?? Console.Error;
            if (exception != null)
                writer.WriteLine(exception);
            foreach (var line in GetLines())
                writer.WriteLine(line);
            writer.Flush();
        }

        /// <summary>
        /// Writes the kept lines to ReportFilePath and registers that file with Windows Error
        /// Reporting, so it goes with the crash report. Where there is no Windows Error Reporting the
        /// file is only written.
        /// </summary>
        public void SaveToWerReport()
        {
            File.WriteAllLines(ReportFilePath, GetLines());
            try
            {
                var result = NativeMethods.WerRegisterFile(ReportFilePath, werRegFileTypeOther, 0);
                if (result != 0)
                    log.Warn(CultureInfo.InvariantCulture, "Failed to register '{0}' with Windows Error Reporting: 0x{1:x}", ReportFilePath, result);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                log.Info(ex, "Windows Error Reporting is not available");
            }
        }

        string[] GetLines()
        {
            lock (lines)
                return lines.ToArray();
        }

        static class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern int WerRegisterFile(string pwzFile, int regFileType, int dwFlags);
        }
    }
}
