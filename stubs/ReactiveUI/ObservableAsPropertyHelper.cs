// Stand-in for ReactiveUI's API as the program calls it: ObservableAsPropertyHelper and ToProperty.
// The helper keeps the latest value of an observable and raises PropertyChanging/PropertyChanged
// for the owner's property each time that value changes; a failing observable goes to
// ThrownExceptions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace ReactiveUI
{
    public sealed class ObservableAsPropertyHelper<T> : IDisposable
    {
        readonly ScheduledSubject<Exception> thrownExceptions;
        readonly IDisposable subscription;
        T lastValue;

        public ObservableAsPropertyHelper(IObservable<T> observable, Action<T> onChanged, Action<T> onChanging, T initialValue = default(T), IScheduler scheduler = null)
        {
            lastValue = initialValue;
            thrownExceptions = new ScheduledSubject<Exception>(CurrentThreadScheduler.Instance, RxApp.DefaultExceptionHandler);
            subscription = observable
                .ObserveOn(scheduler ?? CurrentThreadScheduler.Instance)
                .Where(x => !EqualityComparer<T>.Default.Equals(x, lastValue))
                .Subscribe(
                    x =>
                    {
                        if (onChanging != null)
                            onChanging(x);
                        lastValue = x;
                        if (onChanged != null)
                            onChanged(x);
                    },
                    thrownExceptions.OnNext);
        }

        public T Value
        {
            get { return lastValue; }
        }

        public IObservable<Exception> ThrownExceptions
        {
            get { return thrownExceptions; }
        }

        public void Dispose()
        {
            subscription.Dispose();
        }
    }

    public static class OAPHCreationHelperMixin
    {
        public static ObservableAsPropertyHelper<TRet> ToProperty<TObj, TRet>(this IObservable<TRet> This, TObj source,
            Expression<Func<TObj, TRet>> property,
            TRet initialValue = default(TRet),
            IScheduler scheduler = null)
            where TObj : IReactiveObject
        {
            var name = Reflection.SimpleExpressionToPropertyName(property);
            return new ObservableAsPropertyHelper<TRet>(This,
                _ => source.RaisePropertyChanged(new PropertyChangedEventArgs(name)),
                _ => source.RaisePropertyChanging(new PropertyChangingEventArgs(name)),
                initialValue,
                scheduler);
        }

        // The 4.x form. The helper always notifies through the owner, so setViaReflection changes
        // nothing.
        public static ObservableAsPropertyHelper<TRet> ToProperty<TObj, TRet>(this IObservable<TRet> This, TObj source,
            Expression<Func<TObj, TRet>> property,
            TRet initialValue,
            IScheduler scheduler,
            bool setViaReflection)
            where TObj : IReactiveObject
        {
            return This.ToProperty(source, property, initialValue, scheduler);
        }
    }
}
