using System;

namespace GitHub.Models
{
    public interface IChangeLogFetcher
    {
        /// <summary>
        /// Fetching is asynchronous; the change log arrives through the observable.
        /// </summary>
        IObservable<ChangeLog> FetchChangeLog();
    }
}
