/*
 * Adds an Rx operator that turns a MissingRepositoryException in a stream into a logged warning
 * plus a missing-repository user error.
 */
using System;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using LibGit2Sharp;
using NLog;

namespace GitHub.Extensions
{
    public static class MissingRepositoryUserErrorExtensions
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static IObservable<T> CatchMissingRepositoryAndThrowUserError<T>(this IObservable<T> observable)
        {
            return observable.Catch<T, MissingRepositoryException>(ex =>
            {
                log.Warn(CultureInfo.InvariantCulture, "Repository {0} is missing from disk - throwing a user error.", ex.RepositoryDirectory);
                MissingRepositoryUserError.Throw(ex);
                // Swapping the failure for an empty sequence completes the stream without further
                // values, so subscribers see completion instead of the exception. Other exception
                // types still propagate.
                return Observable.Empty<T>();
            });
        }
    }
}
