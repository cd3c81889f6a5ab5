using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;

namespace GitHub.Helpers
{
    /// <summary>
    /// Runs operations one after another per key; operations under different keys run at the
    /// same time.
    /// </summary>
    public interface IKeyedOperationQueue
    {
        /// <summary>
        /// Queues a blocking operation; it runs on the task pool once the operations queued
        /// before it under the same key have ended.
        /// </summary>
        IObservable<T> EnqueueOperation<T>(string key, Func<T> operation);

        /// <summary>
        /// Queues an operation; it is subscribed once the operations queued before it under the
        /// same key have ended (at once when there are none) and counts as ended when its
        /// observable ends.
        /// </summary>
        IObservable<T> EnqueueObservableOperation<T>(string key, Func<IObservable<T>> operation);
    }

    /// <summary>
    /// The operation is queued when Enqueue* is called, not when the result is subscribed; the
    /// result replays every value, the end or the error to each subscriber. A failing operation
    /// does not hold up the ones after it.
    /// </summary>
    [Export(typeof(IKeyedOperationQueue))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class KeyedOperationQueue : IKeyedOperationQueue
    {
        readonly object gate = new object();
        // The end signal of the operation queued last under each key that has one pending.
        readonly Dictionary<string, IObservable<Unit>> lastOperationEnded = new Dictionary<string, IObservable<Unit>>();

        public IObservable<T> EnqueueOperation<T>(string key, Func<T> operation)
        {
            return EnqueueObservableOperation(key, () => Observable.Start(operation, RxApp.TaskpoolScheduler));
        }

        public IObservable<T> EnqueueObservableOperation<T>(string key, Func<IObservable<T>> operation)
        {
            var result = new ReplaySubject<T>();
            var ended = new AsyncSubject<Unit>();
            IObservable<Unit> previousEnded;

            lock (gate)
            {
                if (!lastOperationEnded.TryGetValue(key, out previousEnded))
                    previousEnded = Observable.Return(Unit.Default);
                lastOperationEnded[key] = ended;
            }

            previousEnded
                .SelectMany(_ => Observable.Defer(operation))
                .Finally(() =>
                {
                    lock (gate)
                    {
                        IObservable<Unit> last;
                        if (lastOperationEnded.TryGetValue(key, out last) && last == ended)
                            lastOperationEnded.Remove(key);
                    }
                    ended.OnNext(Unit.Default);
                    ended.OnCompleted();
                })
                .Subscribe(result);

            return result;
        }
    }
}
