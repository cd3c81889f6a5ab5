/*
 * Times a piece of work for NLog: the returned IDisposable starts a stopwatch at once and, on
 * disposal, logs the elapsed milliseconds and the action at Info level.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reactive.Disposables;
using NLog;

namespace GitHub.Extensions
{
    public static class StopwatchEx
    {
        public static IDisposable StartStopwatch(this Logger logger, string action, params object[] args)
        {
            // The action is formatted with the invariant culture before the stopwatch starts.
            return StartStopwatch(logger, String.Format(CultureInfo.InvariantCulture, action, args));
        }

        public static IDisposable StartStopwatch(this Logger logger, string action)
        {
            var sw = Stopwatch.StartNew();
            // Disposable.Create runs its action once, so a second Dispose logs nothing more.
            return Disposable.Create(() =>
            {
                sw.Stop();
                logger.Info(CultureInfo.InvariantCulture, "Took {0}ms to {1}", sw.ElapsedMilliseconds, action);
            });
        }
    }
}
