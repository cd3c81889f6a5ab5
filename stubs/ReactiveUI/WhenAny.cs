// Stand-in for ReactiveUI's API as the program calls it: WhenAny (1 to 6 property chains),
// WhenAnyValue, WhenAnyObservable and ObservableForProperty, on top of PropertyChain.
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;

namespace ReactiveUI
{
    /// <summary>
    /// This stub's observed change carries only Sender and Value. ReactiveUI's observed change also
    /// carries the name of the property that changed.
    /// </summary>
    public interface IObservedChange<out TSender, out TValue>
    {
        TSender Sender { get; }
        TValue Value { get; }
    }

    public class ObservedChange<TSender, TValue> : IObservedChange<TSender, TValue>
    {
        public ObservedChange(TSender sender, TValue value)
        {
            Sender = sender;
            Value = value;
        }

        public TSender Sender { get; private set; }
        public TValue Value { get; private set; }
    }

    public static class ReactiveNotifyPropertyChangedMixin
    {
        public static IObservable<IObservedChange<TSender, TValue>> ObservableForProperty<TSender, TValue>(this TSender This, Expression<Func<TSender, TValue>> property)
        {
            return This.Changes(property).Skip(1);
        }

        internal static IObservable<IObservedChange<TSender, TValue>> Changes<TSender, TValue>(this TSender This, Expression<Func<TSender, TValue>> property)
        {
            return PropertyChain.Observe(This, property)
                .Where(x => x != PropertyChain.Missing)
                .Select(x => (IObservedChange<TSender, TValue>)new ObservedChange<TSender, TValue>(This, Cast<TValue>(x)));
        }

        internal static T Cast<T>(object value)
        {
            if (value is T)
                return (T)value;
            if (value == null)
                return default(T);
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static class WhenAnyMixin
    {
        public static IObservable<TRet> WhenAny<TSender, TRet, T1>(this TSender This,
            Expression<Func<TSender, T1>> property1,
            Func<IObservedChange<TSender, T1>, TRet> selector)
        {
            return This.Changes(property1).Select(selector);
        }

        public static IObservable<TRet> WhenAny<TSender, TRet, T1, T2>(this TSender This,
            Expression<Func<TSender, T1>> property1,
            Expression<Func<TSender, T2>> property2,
            Func<IObservedChange<TSender, T1>, IObservedChange<TSender, T2>, TRet> selector)
        {
            return This.Changes(property1).CombineLatest(This.Changes(property2), selector);
        }

        public static IObservable<TRet> WhenAny<TSender, TRet, T1, T2, T3>(this TSender This,
            Expression<Func<TSender, T1>> property1,
            Expression<Func<TSender, T2>> property2,
            Expression<Func<TSender, T3>> property3,
            Func<IObservedChange<TSender, T1>, IObservedChange<TSender, T2>, IObservedChange<TSender, T3>, TRet> selector)
        {
            return This.Changes(property1).CombineLatest(This.Changes(property2), This.Changes(property3), selector);
        }

        public static IObservable<TRet> WhenAny<TSender, TRet, T1, T2, T3, T4>(this TSender This,
            Expression<Func<TSender, T1>> property1,
            Expression<Func<TSender, T2>> property2,
            Expression<Func<TSender, T3>> property3,
            Expression<Func<TSender, T4>> property4,
            Func<IObservedChange<TSender, T1>, IObservedChange<TSender, T2>, IObservedChange<TSender, T3>, IObservedChange<TSender, T4>, TRet> selector)
        {
            return This.Changes(property1).CombineLatest(This.Changes(property2), This.Changes(property3), This.Changes(property4), selector);
        }

        public static IObservable<TRet> WhenAny<TSender, TRet, T1, T2, T3, T4, T5>(this TSender This,
            Expression<Func<TSender, T1>> property1,
            Expression<Func<TSender, T2>> property2,
            Expression<Func<TSender, T3>> property3,
            Expression<Func<TSender, T4>> property4,
            Expression<Func<TSender, T5>> property5,
            Func<IObservedChange<TSender, T1>, IObservedChange<TSender, T2>, IObservedChange<TSender, T3>, IObservedChange<TSender, T4>, IObservedChange<TSender, T5>, TRet> selector)
        {
            return This.Changes(property1).CombineLatest(This.Changes(property2), This.Changes(property3), This.Changes(property4), This.Changes(property5), selector);
        }

        public static IObservable<TRet> WhenAny<TSender, TRet, T1, T2, T3, T4, T5, T6>(this TSender This,
            Expression<Func<TSender, T1>> property1,
            Expression<Func<TSender, T2>> property2,
            Expression<Func<TSender, T3>> property3,
            Expression<Func<TSender, T4>> property4,
            Expression<Func<TSender, T5>> property5,
            Expression<Func<TSender, T6>> property6,
            Func<IObservedChange<TSender, T1>, IObservedChange<TSender, T2>, IObservedChange<TSender, T3>, IObservedChange<TSender, T4>, IObservedChange<TSender, T5>, IObservedChange<TSender, T6>, TRet> selector)
        {
            return This.Changes(property1).CombineLatest(This.Changes(property2), This.Changes(property3), This.Changes(property4), This.Changes(property5), This.Changes(property6), selector);
        }

        public static IObservable<TRet> WhenAnyValue<TSender, TRet>(this TSender This, Expression<Func<TSender, TRet>> property)
        {
            return This.Changes(property).Select(x => x.Value);
        }

        public static IObservable<TRet> WhenAnyObservable<TSender, TRet>(this TSender This, Expression<Func<TSender, IObservable<TRet>>> observable)
        {
            // While the chain cannot be followed (or gives null) nothing is listened to.
            return PropertyChain.Observe(This, observable)
                .Select(x => x as IObservable<TRet> ?? Observable.Empty<TRet>())
                .Switch();
        }
    }
}
