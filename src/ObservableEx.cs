using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace GitHub
{
    /// <summary>
    /// Observable starters. This class is in the GitHub namespace, so code in GitHub.* namespaces
    /// finds it before System.Reactive.Linq.ObservableEx, which their using lines also bring in.
    /// </summary>
    public static class ObservableEx
    {
        static readonly object gate = new object();
        static readonly Dictionary<string, object> running = new Dictionary<string, object>();

        /// <summary>
        /// Runs <paramref name="func"/> now; an exception it throws comes out as an observable
        /// that fails with it.
        /// </summary>
        public static IObservable<T> Try<T>(Func<IObservable<T>> func)
        {
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                return Observable.Throw<T>(ex);
            }
        }

        /// <summary>
        /// Starts the observable from <paramref name="func"/> at once, and subscribes to a new one
        /// from it after each failure, up to <paramref name="attempts"/> attempts in all. Every
        /// subscriber gets all values of the run and its end, or the last failure.
        /// </summary>
        public static IObservable<T> StartWithRetry<T>(this Func<IObservable<T>> func, int attempts)
        {
            var started = Observable.Defer(func).Retry(attempts).Multicast(new ReplaySubject<T>());
            started.Connect();
            return started;
        }

        /// <summary>
        /// While an observable made for <paramref name="key"/> is still running, a subscription
        /// shares it (with its values so far) rather than running <paramref name="func"/> again.
        /// Work starts on subscription. A null key shares nothing.
        /// </summary>
        public static IObservable<T> CurrentOrCreate<T>(Func<IObservable<T>> func, string key)
        {
            if (key == null)
                return Observable.Defer(func);

            return Observable.Defer(() =>
            {
                IConnectableObservable<T> shared;
                lock (gate)
                {
                    object current;
                    if (running.TryGetValue(key, out current))
                        return (IObservable<T>)current;

                    shared = Observable.Defer(func)
                        .Finally(() =>
                        {
                            lock (gate) running.Remove(key);
                        })
                        .Replay();
                    running[key] = shared;
                }
                shared.Connect();
                return shared;
            });
        }
    }
}
