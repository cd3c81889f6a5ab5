using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using NLog;

namespace GitHub.Extensions
{
    public static class LoggerExtensions
    {
        /// <summary>
        /// Logs the message as a warning when the condition does not hold.
        /// </summary>
        public static void AssertWarn(this Logger logger, bool condition, string message)
        {
            if (!condition)
                logger.Warn(message);
        }

        /// <summary>
        /// Logs an error naming each item (through <paramref name="describe"/>) when there is more
        /// than one.
        /// </summary>
        public static void LogErrorWhenMoreThanOneItem<T>(this Logger logger, IEnumerable<T> items, Func<T, string> describe)
        {
            var list = items.ToList();
            if (list.Count > 1)
            {
                logger.Error(CultureInfo.InvariantCulture, "Expected at most one item but found {0}: {1}",
                    list.Count, String.Join("; ", list.Select(describe)));
            }
        }

        /// <summary>
        /// Logs the exception as an error and gives an observable that ends at once, so a Catch
        /// can log a failure and carry on.
        /// </summary>
        public static IObservable<T> LogError<T>(this Logger logger, string message, Exception exception)
        {
            logger.Error(exception, message);
            return Observable.Empty<T>();
        }
    }
}
