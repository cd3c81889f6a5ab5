using System;
using System.Diagnostics;
using System.Reactive.Linq;

namespace GitHub.Extensions.Reactive
{
    public static class ObservableDebugExtensions
    {
        /// <summary>
        /// Passes the values through; in a debug build each value that fails the check stops at
        /// Debug.Assert with the message.
        /// </summary>
        public static IObservable<T> DebugAssert<T>(this IObservable<T> observable, Func<T, bool> check, string message)
        {
            return observable.Do(x => Debug.Assert(check(x), message));
        }
    }
}
