// Stand-in for ReactiveUI's API as the program calls it: view bindings on IViewFor views (Bind,
// OneWayBind, BindCommand) and BindTo on observables. View-model paths are followed from the view's
// ViewModel, so bindings keep working when the view model is replaced. Values are converted
// between property types (bool and Visibility honour BooleanToVisibilityHint, registered
// IBindingTypeConverters are asked through Splat's locator). Nothing here names a WPF type; work on
// WPF objects goes through WpfBridge.
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows.Input;
using Splat;

namespace ReactiveUI.Xaml
{
    /// <summary>
    /// Each binding watches a chain of members and drops PropertyChain.Missing values. For
    /// view-model paths the view's ViewModel member is put ahead of the path, so the chain is
    /// followed through PropertyChain.Observe. Each value goes into the target chain through
    /// SetChain, which follows the chain to the last member's parent, converts the value and writes
    /// it only when it differs. Bind runs one such flow each way and skips the first value seen on
    /// the view side. BindCommand pairs the latest command with the latest control and swaps its
    /// SerialDisposable connection on every change. BindingConverter first tries Visibility through
    /// WpfBridge, then a plain instance match, then the registered converter with the highest
    /// positive affinity, then string formatting. Last it tries Convert.ChangeType in the current
    /// culture, which is never tried for enum targets.
    /// </summary>
    [Flags]
    public enum BooleanToVisibilityHint
    {
        None = 0,
        Inverse = 1 << 1,
    }
}

namespace ReactiveUI
{
    public interface IBindingTypeConverter
    {
        int GetAffinityForObjects(Type fromType, Type toType);
        bool TryConvert(object from, Type toType, object conversionHint, out object result);
    }

    public static class PropertyBindingMixins
    {
        static readonly MemberInfo viewModelMember = typeof(IViewFor).GetProperty("ViewModel");

        public static IDisposable Bind<TViewModel, TView, TVMProp, TVProp>(this TView view, TViewModel viewModel,
            Expression<Func<TViewModel, TVMProp>> vmProperty,
            Expression<Func<TView, TVProp>> viewProperty)
            where TViewModel : class
            where TView : IViewFor
        {
            var vmChain = ViewModelChain(vmProperty);
            var viewChain = PropertyChain.GetMembers(viewProperty);

            var toView = PropertyChain.Observe(view, vmChain)
                .Where(x => x != PropertyChain.Missing)
                .Subscribe(x => SetChain(view, viewChain, x, null));
            var toViewModel = PropertyChain.Observe(view, viewChain)
                .Skip(1)
                .Where(x => x != PropertyChain.Missing)
                .Subscribe(x => SetChain(view, vmChain, x, null));
            return new CompositeDisposable(toView, toViewModel);
        }

        public static IDisposable OneWayBind<TViewModel, TView, TVMProp, TVProp>(this TView view, TViewModel viewModel,
            Expression<Func<TViewModel, TVMProp>> vmProperty,
            Expression<Func<TView, TVProp>> viewProperty,
            object conversionHint = null)
            where TViewModel : class
            where TView : IViewFor
        {
            var viewChain = PropertyChain.GetMembers(viewProperty);
            return PropertyChain.Observe(view, ViewModelChain(vmProperty))
                .Where(x => x != PropertyChain.Missing)
                .Subscribe(x => SetChain(view, viewChain, x, conversionHint));
        }

        // The fallback stands in while the view model path cannot be followed or gives null.
        public static IDisposable OneWayBind<TViewModel, TView, TVMProp, TVProp>(this TView view, TViewModel viewModel,
            Expression<Func<TViewModel, TVMProp>> vmProperty,
            Expression<Func<TView, TVProp>> viewProperty,
            Func<TVMProp> fallbackValue,
            object conversionHint = null)
            where TViewModel : class
            where TView : IViewFor
        {
            var viewChain = PropertyChain.GetMembers(viewProperty);
            return PropertyChain.Observe(view, ViewModelChain(vmProperty))
                .Select(x => (x == PropertyChain.Missing || x == null) && fallbackValue != null ? fallbackValue() : x)
                .Where(x => x != PropertyChain.Missing)
                .Subscribe(x => SetChain(view, viewChain, x, conversionHint));
        }

        public static IDisposable OneWayBind<TViewModel, TView, TProp, TOut>(this TView view, TViewModel viewModel,
            Expression<Func<TViewModel, TProp>> vmProperty,
            Expression<Func<TView, TOut>> viewProperty,
            Func<TProp, TOut> selector)
            where TViewModel : class
            where TView : IViewFor
        {
            var viewChain = PropertyChain.GetMembers(viewProperty);
            return PropertyChain.Observe(view, ViewModelChain(vmProperty))
                .Where(x => x != PropertyChain.Missing)
                .Subscribe(x => SetChain(view, viewChain, selector(ReactiveNotifyPropertyChangedMixin.Cast<TProp>(x)), null));
        }

        // Without an event name the command goes into the control's Command property when it has
        // one; otherwise the named event (or Click, else MouseUp) executes it.
        public static IDisposable BindCommand<TView, TViewModel, TProp, TControl>(this TView view, TViewModel viewModel,
            Expression<Func<TViewModel, TProp>> propertyName,
            Expression<Func<TView, TControl>> controlName,
            string toEvent = null)
            where TView : IViewFor
            where TViewModel : class
            where TProp : ICommand
        {
            var commands = PropertyChain.Observe(view, ViewModelChain(propertyName));
            var controls = PropertyChain.Observe(view, PropertyChain.GetMembers(controlName));
            var connection = new SerialDisposable();
            var subscription = commands.CombineLatest(controls, (command, control) => new { command, control })
                .Subscribe(x =>
                {
                    // The old connection is undone first, so the control's own Command comes back
                    // before the next one is remembered.
                    connection.Disposable = Disposable.Empty;
                    connection.Disposable = ConnectCommand(x.command as ICommand, x.control == PropertyChain.Missing ? null : x.control, toEvent);
                });
            return new CompositeDisposable(subscription, connection);
        }

        public static IDisposable BindTo<TValue, TTarget, TTValue>(this IObservable<TValue> This, TTarget target,
            Expression<Func<TTarget, TTValue>> property,
            Func<TValue> fallbackValue = null,
            object conversionHint = null)
        {
            var chain = PropertyChain.GetMembers(property);
            return This.Subscribe(x =>
            {
                object value = x;
                if (value == null && fallbackValue != null)
                    value = fallbackValue();
                SetChain(target, chain, value, conversionHint);
            });
        }

        public static IDisposable BindTo<TValue, TTarget, TTValue>(this IObservable<TValue> This, TTarget target,
            Expression<Func<TTarget, TTValue>> property,
            object conversionHint)
        {
            return This.BindTo(target, property, (Func<TValue>)null, conversionHint);
        }

        static MemberInfo[] ViewModelChain(LambdaExpression vmProperty)
        {
            return new[] { viewModelMember }.Concat(PropertyChain.GetMembers(vmProperty)).ToArray();
        }

        // Sets the member at the end of the chain, converting the value to its type; skipped when
        // the chain cannot be followed or the value is already there. WPF objects are set on their
        // dispatcher.
        static void SetChain(object root, MemberInfo[] chain, object value, object conversionHint)
        {
            Action set = () =>
            {
                object parent;
                if (!PropertyChain.TryGetValue(root, chain, chain.Length - 1, out parent) || parent == null)
                    return;

                var member = chain[chain.Length - 1];
                object converted;
                if (!BindingConverter.TryConvert(value, PropertyChain.MemberType(member), conversionHint, out converted))
                    return;

                var property = member as PropertyInfo;
                if ((property == null || property.CanRead) && Equals(PropertyChain.GetValue(parent, member), converted))
                    return;
                PropertyChain.SetValue(parent, member, converted);
            };

            if (PropertyChain.IsDependencyObject(root))
                WpfBridge.Invoke(root, set);
            else
                set();
        }

        static IDisposable ConnectCommand(ICommand command, object control, string eventName)
        {
            if (control == null)
                return Disposable.Empty;

            if (eventName == null)
            {
                var commandProperty = control.GetType().GetProperty("Command", typeof(ICommand));
                if (commandProperty != null && commandProperty.CanWrite)
                {
                    var chain = new MemberInfo[] { commandProperty };
                    var previous = commandProperty.GetValue(control, null);
                    SetChain(control, chain, command, null);
                    return Disposable.Create(() => SetChain(control, chain, previous, null));
                }
                eventName = control.GetType().GetEvent("Click") != null ? "Click" : "MouseUp";
            }

            if (command == null)
                return Disposable.Empty;

            return Observable.FromEventPattern(control, eventName).Subscribe(_ =>
            {
                if (command.CanExecute(null))
                    command.Execute(null);
            });
        }
    }

    internal static class BindingConverter
    {
        public static bool TryConvert(object value, Type toType, object conversionHint, out object result)
        {
            if (IsVisibility(toType) || (value != null && IsVisibility(value.GetType())))
            {
                if (WpfBridge.TryConvertVisibility(value, toType, conversionHint, out result))
                    return true;
            }

            result = value;
            if (value == null)
                return !toType.IsValueType || Nullable.GetUnderlyingType(toType) != null;

            var underlying = Nullable.GetUnderlyingType(toType) ?? toType;
            if (underlying.IsInstanceOfType(value))
                return true;

            var fromType = value.GetType();
            var converter = Locator.Current.GetServices<IBindingTypeConverter>()
                .Where(x => x != null)
                .Select(x => new { converter = x, affinity = x.GetAffinityForObjects(fromType, toType) })
                .Where(x => x.affinity > 0)
                .OrderByDescending(x => x.affinity)
                .Select(x => x.converter)
                .FirstOrDefault();
            if (converter != null && converter.TryConvert(value, toType, conversionHint, out result))
                return true;

            if (toType == typeof(string))
            {
                result = Convert.ToString(value, CultureInfo.CurrentCulture);
                return true;
            }

            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying) && !underlying.IsEnum)
            {
                try
                {
                    result = Convert.ChangeType(value, underlying, CultureInfo.CurrentCulture);
                    return true;
                }
                catch (FormatException)
                {
                }
                catch (InvalidCastException)
                {
                }
                catch (OverflowException)
                {
                }
            }

            result = null;
            return false;
        }

        static bool IsVisibility(Type type)
        {
            return type.FullName == "System.Windows.Visibility";
        }
    }
}
