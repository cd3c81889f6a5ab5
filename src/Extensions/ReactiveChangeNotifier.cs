/*
 * Keeps the ReactiveUI change streams for one owning object, which it passes as the sender of
 * every event. The owner checks IsEnabled before it raises anything, then calls OnChanging or
 * OnChanged. The notifier does not check the suppression count itself when it publishes.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading;
using ReactiveUI;

namespace GitHub.Extensions
{
    /// <summary>
    /// The ReactiveUI side of a Caliburn screen (ReactiveScreen, ReactiveConductor): the Changing and
    /// Changed streams and the suppression of change notifications.
    /// </summary>
    sealed class ReactiveChangeNotifier
    {
        readonly object sender;
        readonly Subject<IReactivePropertyChangedEventArgs<object>> changing = new Subject<IReactivePropertyChangedEventArgs<object>>();
        readonly Subject<IReactivePropertyChangedEventArgs<object>> changed = new Subject<IReactivePropertyChangedEventArgs<object>>();
        /// <summary>
        /// Counts the Suppress handles not yet disposed; notifications are enabled only at zero. It
        /// is changed with Interlocked and read with Volatile, so a handle disposed on another
        /// thread is seen.
        /// </summary>
        int suppressCount;

        public ReactiveChangeNotifier(object sender)
        {
            this.sender = sender;
        }

        public IObservable<IReactivePropertyChangedEventArgs<object>> Changing
        {
            get { return changing; }
        }

        public IObservable<IReactivePropertyChangedEventArgs<object>> Changed
        {
            get { return changed; }
        }

        public bool IsEnabled
        {
            get { return Volatile.Read(ref suppressCount) == 0; }
        }

        public IDisposable Suppress()
        {
            // Handles nest: after two Suppress calls the count goes 2, 1, 0 as they are disposed,
            // and notifications come back only at 0.
            Interlocked.Increment(ref suppressCount);
            return Disposable.Create(() => Interlocked.Decrement(ref suppressCount));
        }

        public void OnChanging(string propertyName)
        {
            // With no subscriber the event args are never built.
            if (changing.HasObservers)
                changing.OnNext(new ReactivePropertyChangedEventArgs<object>(sender, propertyName));
        }

        public void OnChanged(string propertyName)
        {
            if (changed.HasObservers)
                changed.OnNext(new ReactivePropertyChangedEventArgs<object>(sender, propertyName));
        }
    }
}
