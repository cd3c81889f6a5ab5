// Stand-in for ReactiveUI's API as the program calls it: the WPF side of ReactiveUI (dependency
// property change notices, the dispatcher scheduler, bool/Visibility conversion, setting values on
// the dispatcher, view activation on Loaded/Unloaded). Every WPF type is named only inside these
// method bodies, which the core code calls only for WPF objects or outside a unit test runner, so the
// rest of ReactiveUI loads and runs where WPF does not (Mono).
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ReactiveUI.Xaml;

namespace ReactiveUI
{
    internal static class WpfBridge
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IScheduler CreateDispatcherScheduler()
        {
            var application = Application.Current;
            var dispatcher = application != null ? application.Dispatcher : Dispatcher.FromThread(Thread.CurrentThread);
            if (dispatcher == null)
                throw new InvalidOperationException("There is no WPF dispatcher yet.");
            return new DispatcherScheduler(dispatcher);
        }

        // Null when the member is not backed by a dependency property.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IObservable<object> ObserveDependencyProperty(object target, MemberInfo member)
        {
            var dependencyObject = (DependencyObject)target;
            var property = DependencyProperties.Find(target.GetType(), member.Name);
            if (property == null)
                return null;

            var descriptor = DependencyPropertyDescriptor.FromProperty(property, target.GetType());
            if (descriptor == null)
                return null;

            return Observable.Create<object>(observer =>
            {
                EventHandler handler = (sender, e) => observer.OnNext(PropertyChain.GetValue(target, member));
                descriptor.AddValueChanged(dependencyObject, handler);
                observer.OnNext(PropertyChain.GetValue(target, member));
                return Disposable.Create(() => descriptor.RemoveValueChanged(dependencyObject, handler));
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Invoke(object target, Action action)
        {
            var dispatcherObject = target as DispatcherObject;
            if (dispatcherObject == null || dispatcherObject.CheckAccess())
                action();
            else
                dispatcherObject.Dispatcher.BeginInvoke(action);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryConvertVisibility(object value, Type toType, object conversionHint, out object result)
        {
            var inverse = conversionHint is BooleanToVisibilityHint
                && ((BooleanToVisibilityHint)conversionHint & BooleanToVisibilityHint.Inverse) != 0;

            if (toType == typeof(Visibility))
            {
                result = value;
                if (value is Visibility)
                    return true;
                if (value != null && !(value is bool))
                    return false;
                var visible = value != null && (bool)value;
                result = visible != inverse ? Visibility.Visible : Visibility.Collapsed;
                return true;
            }

            if (value is Visibility && (toType == typeof(bool) || toType == typeof(bool?)))
            {
                result = ((Visibility)value == Visibility.Visible) != inverse;
                return true;
            }

            result = null;
            return false;
        }

        // The view's blocks run each time it is loaded and are disposed when it is unloaded. While
        // active, the view's view model is activated too when it supports activation.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDisposable ActivateView(IViewFor view, Action<Action<IDisposable>> block)
        {
            var element = view as FrameworkElement;
            if (element == null)
                throw new ArgumentException("WhenActivated needs a view that is a FrameworkElement.", "view");

            var current = new SerialDisposable();
            var active = false;

            RoutedEventHandler loaded = (sender, e) =>
            {
                if (active)
                    return;
                active = true;
                var disposables = new CompositeDisposable();
                block(disposables.Add);
                disposables.Add(ActivateViewModels(view));
                current.Disposable = disposables;
            };
            RoutedEventHandler unloaded = (sender, e) =>
            {
                active = false;
                current.Disposable = Disposable.Empty;
            };

            element.Loaded += loaded;
            element.Unloaded += unloaded;
            if (element.IsLoaded)
                loaded(element, null);

            return Disposable.Create(() =>
            {
                element.Loaded -= loaded;
                element.Unloaded -= unloaded;
                current.Dispose();
            });
        }

        static IDisposable ActivateViewModels(IViewFor view)
        {
            var activation = new SerialDisposable();
            var subscription = PropertyChain.Observe(view, new MemberInfo[] { typeof(IViewFor).GetProperty("ViewModel") })
                .Subscribe(viewModel =>
                {
                    var activator = ViewModelActivator.Find(viewModel);
                    activation.Disposable = activator != null ? activator.Activate() : Disposable.Empty;
                });
            return new CompositeDisposable(subscription, activation);
        }

        static class DependencyProperties
        {
            static readonly ConcurrentDictionary<Tuple<Type, string>, DependencyProperty> cache = new ConcurrentDictionary<Tuple<Type, string>, DependencyProperty>();

            public static DependencyProperty Find(Type type, string name)
            {
                return cache.GetOrAdd(Tuple.Create(type, name), key =>
                {
                    for (var t = key.Item1; t != null; t = t.BaseType)
                    {
                        var field = t.GetField(key.Item2 + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
                        var property = field != null ? field.GetValue(null) as DependencyProperty : null;
                        if (property != null)
                            return property;
                    }
                    return null;
                });
            }
        }
    }
}
