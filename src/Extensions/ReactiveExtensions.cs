using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NLog;

namespace GitHub.Extensions
{
    /// <summary>
    /// Observable helpers the program chains its git, cache and dialog work with.
    /// </summary>
    public static class ReactiveExtensions
    {
        public static IObservable<T> WhereNotNull<T>(this IObservable<T> observable)
        {
            return observable.Where(x => x != null);
        }

        public static IObservable<Unit> SelectUnit<T>(this IObservable<T> observable)
        {
            return observable.Select(_ => Unit.Default);
        }

        /// <summary>
        /// Drops the values and gives one Unit when the source completes, also when it completed
        /// without a value. An error passes through.
        /// </summary>
        public static IObservable<Unit> AsCompletion<T>(this IObservable<T> observable)
        {
            return observable.IgnoreElements().Select(_ => Unit.Default).Concat(Observable.Return(Unit.Default));
        }

        /// <summary>
        /// Subscribes to the observable from <paramref name="next"/> once the source has completed
        /// (whatever it produced), and gives that observable's values. An error in the source
        /// skips it.
        /// </summary>
        public static IObservable<TRet> ContinueAfter<T, TRet>(this IObservable<T> observable, Func<IObservable<TRet>> next)
        {
            return observable.AsCompletion().SelectMany(_ => next());
        }

        /// <summary>
        /// As ContinueAfter, with <paramref name="next"/> called on the scheduler.
        /// </summary>
        public static IObservable<TRet> ContinueAfter<T, TRet>(this IObservable<T> observable, Func<IObservable<TRet>> next, IScheduler scheduler)
        {
            return observable.AsCompletion().ObserveOn(scheduler).SelectMany(_ => next());
        }

        /// <summary>
        /// All the values in one list, given when the source completes.
        /// </summary>
        public static IObservable<IReadOnlyList<T>> ToReadOnlyList<T>(this IObservable<T> observable)
        {
            return observable.ToList().Select(list => (IReadOnlyList<T>)list);
        }

        /// <summary>
        /// Connects for good (the connection is never disposed) and returns the observable.
        /// </summary>
        public static IObservable<T> PermaRef<T>(this IConnectableObservable<T> observable)
        {
            observable.Connect();
            return observable;
        }

        /// <summary>
        /// Like Catch, but an exception that IsCriticalException is passed on rather than handled.
        /// </summary>
        public static IObservable<T> CatchNonCritical<T>(this IObservable<T> observable, Func<Exception, IObservable<T>> handler)
        {
            return observable.Catch<T, Exception>(ex => ex.IsCriticalException() ? Observable.Throw<T>(ex) : handler(ex));
        }

        public static IObservable<T> CatchNonCritical<T>(this IObservable<T> observable, IObservable<T> second)
        {
            return observable.CatchNonCritical(_ => second);
        }

        /// <summary>
        /// Starts the source at once, a single time, and gives every subscriber, early or late, its
        /// last value and its end (or its error).
        /// </summary>
        public static IObservable<T> PublishAsync<T>(this IObservable<T> observable)
        {
            var published = observable.Multicast(new AsyncSubject<T>());
            published.Connect();
            return published;
        }

        /// <summary>
        /// Passes the source through, and logs (at Info) how long it took from subscription until
        /// it ended.
        /// </summary>
        public static IObservable<T> Benchmark<T>(this IObservable<T> observable, Logger logger, string action, params object[] args)
        {
            return Observable.Defer(() =>
            {
                var stopwatch = args.Length == 0 ? logger.StartStopwatch(action) : logger.StartStopwatch(action, args);
                return observable.Finally(stopwatch.Dispose);
            });
        }
    }
}
