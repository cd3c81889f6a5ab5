/*
 * ReactiveUI's raise calls are routed into Caliburn's notification path, and the notifier's
 * suppression is applied on both sides. Changing goes straight to PropertyChanging and the
 * Changing stream. Changed goes through NotifyOfPropertyChange, so ReactiveUI's changes and
 * Caliburn's own meet in OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using Caliburn.Micro;
using ReactiveUI;

namespace GitHub.Extensions
{
    /// <summary>
    /// A Caliburn.Micro conductor of one active item that is also a ReactiveUI object, so
    /// RaiseAndSetIfChanged, ToProperty and WhenAny work on it.
    /// </summary>
    public class ReactiveConductor<T> : Conductor<T>, IReactiveObject, IReactiveNotifyPropertyChanged where T : class
    {
        readonly ReactiveChangeNotifier notifier;

        public ReactiveConductor()
        {
            notifier = new ReactiveChangeNotifier(this);
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public IObservable<IReactivePropertyChangedEventArgs<object>> Changing
        {
            get { return notifier.Changing; }
        }

        public IObservable<IReactivePropertyChangedEventArgs<object>> Changed
        {
            get { return notifier.Changed; }
        }

        public IDisposable SuppressChangeNotifications()
        {
            return notifier.Suppress();
        }

        void IReactiveObject.RaisePropertyChanging(PropertyChangingEventArgs args)
        {
            // Skipped when Caliburn's notifications are off or a SuppressChangeNotifications
            // handle is still live.
            if (!IsNotifying || !notifier.IsEnabled)
                return;

            // The handler is copied first, so an unsubscribe between the null check and the call
            // can't leave it null.
            var handler = PropertyChanging;
            if (handler != null)
                handler(this, args);
            notifier.OnChanging(args.PropertyName);
        }

        void IReactiveObject.RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            // Caliburn's NotifyOfPropertyChange raises PropertyChanged through OnPropertyChanged,
            // where suppression is checked and the Changed stream is fed.
            NotifyOfPropertyChange(args.PropertyName);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // This also stops Caliburn's own notifications while suppressed, not only
            // ReactiveUI's.
            if (!notifier.IsEnabled)
                return;

            base.OnPropertyChanged(e);
            notifier.OnChanged(e.PropertyName);
        }
    }
}
