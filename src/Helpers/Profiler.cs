using System;
using System.Diagnostics;
using System.Globalization;
using System.Reactive.Disposables;
using NLog;

namespace GitHub.Helpers
{
    /// <summary>
    /// Timing marks written to the "Profiler" log: High importance at Info level, Low at Debug.
    /// </summary>
    public static class Profiler
    {
        static readonly Logger log = LogManager.GetLogger("Profiler");

        public static void Write(string message, Importance importance = Importance.Low)
        {
            log.Log(Level(importance), message);
        }

        /// <summary>
        /// Marks the start of a span; disposing the result marks its end with the milliseconds it
        /// took.
        /// </summary>
        public static IDisposable EnterSpan(string name, Importance importance)
        {
            var level = Level(importance);
            log.Log(level, CultureInfo.InvariantCulture, "Begin {0}", name);
            var stopwatch = Stopwatch.StartNew();
            return Disposable.Create(() =>
                log.Log(level, CultureInfo.InvariantCulture, "End {0} ({1}ms)", name, stopwatch.ElapsedMilliseconds));
        }

        static LogLevel Level(Importance importance)
        {
            return importance == Importance.High ? LogLevel.Info : LogLevel.Debug;
        }
    }
}
