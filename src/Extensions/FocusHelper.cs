using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace GitHub.Extensions
{
    /// <summary>
    /// Keyboard focus for elements that may not be shown yet: each waits until the element is
    /// visible, then asks for focus on the dispatcher after layout and input have run.
    /// </summary>
    public static class FocusHelper
    {
        /// <summary>
        /// Gives the element keyboard focus; true when it took it. Disposing the subscription
        /// drops an attempt that is still waiting.
        /// </summary>
        public static IObservable<bool> TryFocus(this UIElement element)
        {
            return WhenVisible(element)
                .ObserveOn(new DispatcherScheduler(element.Dispatcher, DispatcherPriority.Input))
                .Select(_ => element.Focus());
        }

        /// <summary>
        /// Moves keyboard focus from the element in the given direction (First moves it to the
        /// element's first focusable descendant); true when focus moved.
        /// </summary>
        public static IObservable<bool> TryMoveFocus(this UIElement element, FocusNavigationDirection direction)
        {
            return WhenVisible(element)
                .ObserveOn(new DispatcherScheduler(element.Dispatcher, DispatcherPriority.Input))
                .Select(_ => element.MoveFocus(new TraversalRequest(direction)));
        }

        /// <summary>
        /// Gives the element logical and keyboard focus once it can take it.
        /// </summary>
        public static void EnsureFocus(this UIElement element)
        {
            element.TryFocus().Subscribe();
        }

        static IObservable<Unit> WhenVisible(UIElement element)
        {
            if (element.IsVisible)
                return Observable.Return(Unit.Default);

            return Observable.FromEventPattern<DependencyPropertyChangedEventHandler, DependencyPropertyChangedEventArgs>(
                    h => element.IsVisibleChanged += h,
                    h => element.IsVisibleChanged -= h)
                .Where(_ => element.IsVisible)
                .Take(1)
                .Select(_ => Unit.Default);
        }
    }
}
