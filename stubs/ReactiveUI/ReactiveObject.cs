// Stand-in for ReactiveUI's API as the program calls it: ReactiveObject, its interfaces and the
// RaiseAndSetIfChanged / RaisePropertyChanged helpers, built on System.Reactive.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ReactiveUI
{
    public interface IReactivePropertyChangedEventArgs<out TSender>
    {
        TSender Sender { get; }
        string PropertyName { get; }
    }

    public class ReactivePropertyChangedEventArgs<TSender> : PropertyChangedEventArgs, IReactivePropertyChangedEventArgs<TSender>
    {
        public ReactivePropertyChangedEventArgs(TSender sender, string propertyName)
            : base(propertyName)
        {
            Sender = sender;
        }

        public TSender Sender { get; private set; }
    }

    public interface IReactiveObject : INotifyPropertyChanged, INotifyPropertyChanging
    {
        void RaisePropertyChanging(PropertyChangingEventArgs args);
        void RaisePropertyChanged(PropertyChangedEventArgs args);
    }

    public interface IReactiveNotifyPropertyChanged : INotifyPropertyChanged, INotifyPropertyChanging
    {
        IObservable<IReactivePropertyChangedEventArgs<object>> Changing { get; }
        IObservable<IReactivePropertyChangedEventArgs<object>> Changed { get; }
        IDisposable SuppressChangeNotifications();
    }

    public class ReactiveObject : IReactiveObject, IReactiveNotifyPropertyChanged
    {
        readonly Subject<IReactivePropertyChangedEventArgs<ReactiveObject>> changing = new Subject<IReactivePropertyChangedEventArgs<ReactiveObject>>();
        readonly Subject<IReactivePropertyChangedEventArgs<ReactiveObject>> changed = new Subject<IReactivePropertyChangedEventArgs<ReactiveObject>>();
        ScheduledSubject<Exception> thrownExceptions;
        int suppressCount;

        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;

        public IObservable<IReactivePropertyChangedEventArgs<ReactiveObject>> Changing
        {
            get { return changing; }
        }

        public IObservable<IReactivePropertyChangedEventArgs<ReactiveObject>> Changed
        {
            get { return changed; }
        }

        IObservable<IReactivePropertyChangedEventArgs<object>> IReactiveNotifyPropertyChanged.Changing
        {
            get { return changing; }
        }

        IObservable<IReactivePropertyChangedEventArgs<object>> IReactiveNotifyPropertyChanged.Changed
        {
            get { return changed; }
        }

        public IObservable<Exception> ThrownExceptions
        {
            get { return Exceptions; }
        }

        ScheduledSubject<Exception> Exceptions
        {
            get
            {
                if (thrownExceptions == null)
                    Interlocked.CompareExchange(ref thrownExceptions, new ScheduledSubject<Exception>(System.Reactive.Concurrency.Scheduler.Immediate, RxApp.DefaultExceptionHandler), null);
                return thrownExceptions;
            }
        }

        bool AreChangeNotificationsEnabled()
        {
            return Volatile.Read(ref suppressCount) == 0;
        }

        public IDisposable SuppressChangeNotifications()
        {
            Interlocked.Increment(ref suppressCount);
            return Disposable.Create(() => Interlocked.Decrement(ref suppressCount));
        }

        void IReactiveObject.RaisePropertyChanging(PropertyChangingEventArgs args)
        {
            RaisePropertyChanging(args.PropertyName);
        }

        void IReactiveObject.RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            RaisePropertyChanged(args.PropertyName);
        }

        protected void RaisePropertyChanging([CallerMemberName] string propertyName = null)
        {
            if (!AreChangeNotificationsEnabled())
                return;

            var handler = PropertyChanging;
            if (handler != null)
                handler(this, new PropertyChangingEventArgs(propertyName));
            Notify(changing, propertyName);
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (!AreChangeNotificationsEnabled())
                return;

            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
            Notify(changed, propertyName);
        }

        void Notify(Subject<IReactivePropertyChangedEventArgs<ReactiveObject>> subject, string propertyName)
        {
            if (!subject.HasObservers)
                return;

            try
            {
                subject.OnNext(new ReactivePropertyChangedEventArgs<ReactiveObject>(this, propertyName));
            }
            catch (Exception ex)
            {
                Exceptions.OnNext(ex);
            }
        }
    }

    public static class ReactiveObjectExpressionMixin
    {
        public static TRet RaiseAndSetIfChanged<TObj, TRet>(this TObj This, ref TRet backingField, TRet newValue, [CallerMemberName] string propertyName = null)
            where TObj : IReactiveObject
        {
            if (EqualityComparer<TRet>.Default.Equals(backingField, newValue))
                return newValue;

            This.RaisePropertyChanging(new PropertyChangingEventArgs(propertyName));
            backingField = newValue;
            This.RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
            return newValue;
        }

        public static void RaisePropertyChanged<TObj>(this TObj This, [CallerMemberName] string propertyName = null)
            where TObj : IReactiveObject
        {
            This.RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public static void RaisePropertyChanged<TObj, TRet>(this TObj This, Expression<Func<TObj, TRet>> property)
            where TObj : IReactiveObject
        {
            This.RaisePropertyChanged(new PropertyChangedEventArgs(Reflection.SimpleExpressionToPropertyName(property)));
        }
    }
}
