using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace GitHub.Extensions
{
    /// <summary>
    /// Runs the work for a key at most once at a time: while the observable for a key is still
    /// running, Get for the same key shares it (with the values so far) instead of starting it
    /// again. Once it has ended, the next Get starts it anew.
    /// </summary>
    public class SerializedObservableProvider<TKey, TResult>
    {
        readonly object gate = new object();
        readonly Dictionary<TKey, IObservable<TResult>> running = new Dictionary<TKey, IObservable<TResult>>();
        readonly Func<TKey, IObservable<TResult>> create;

        public SerializedObservableProvider(Func<TKey, IObservable<TResult>> create)
        {
            this.create = create;
        }

        /// <summary>
        /// The work starts on subscription.
        /// </summary>
        public IObservable<TResult> Get(TKey key)
        {
            return Observable.Defer(() =>
            {
                IConnectableObservable<TResult> shared;
                lock (gate)
                {
                    IObservable<TResult> current;
                    if (running.TryGetValue(key, out current))
                        return current;

                    shared = Observable.Defer(() => create(key))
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
