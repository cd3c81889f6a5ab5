/*
 * Binding helpers for views built on ReactiveUI. They cover a one-way bind with a visibility hint
 * and a view-to-view-model bind that drops the initial value. Password binds pair a
 * view-model-to-view bind with a bind from the box's text back to the same property. Activation
 * and command shortcuts round out the set. Each binder returns one disposable that ends every
 * subscription it made.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
 using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GitHub.UI;
using ReactiveUI;
using ReactiveUI.Xaml;

namespace GitHub.Extensions
{
    public static class ReactiveUIExtensions
    {
        public static IDisposable OneWayBind<TViewModel, TView, TVMProp, TVProp>(this TView view, TViewModel viewModel, Expression<Func<TViewModel, TVMProp>> vmProperty, Expression<Func<TView, TVProp>> viewProperty, BooleanToVisibilityHint conversionHint)
            where TViewModel : class
            where TView : IViewFor
        {
            // The cast null picks the OneWayBind overload with a fallback-value parameter, so the
            // hint can be passed as the conversion hint.
            return view.OneWayBind(viewModel, vmProperty, viewProperty, (Func<TVMProp>)null, conversionHint);
        }

        public static IDisposable OneWayBindSkipOne<TViewModel, TView, TVMProp, TVProp>(this TView view, TViewModel viewModel, Expression<Func<TViewModel, TVMProp>> vmProperty, Expression<Func<TView, TVProp>> viewProperty)
            where TViewModel : class
            where TView : IViewFor
        {
            // Flows from view to view model: WhenAny emits the current value on subscribe, and
            // Skip(1) drops it so only later changes reach the view model.
            return view.WhenAny(viewProperty, v => v.Value).Skip(1).BindTo(viewModel, vmProperty, null, null);
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "view")]
        public static IDisposable BindPasswordSkipInitialNull<TViewModel, TView, TVMProp, TVProp>(this TView view, TViewModel viewModel, Expression<Func<TViewModel, TVMProp>> vmProperty, Expression<Func<TView, TVProp>> viewProperty, SecurePasswordBox passwordBox)
            where TViewModel : class
            where TView : IViewFor
        {
            var one = view.OneWayBind(viewModel, vmProperty, viewProperty, (Func<TVMProp>)null, null);
            // SkipWhile drops only leading null texts, so the view model keeps its value until the
            // box first has text; later nulls pass through.
            var two = passwordBox.Events().TextChanged
                .Select(_ => passwordBox.Text)
                .SkipWhile(s => s == null)
                .BindTo(viewModel, vmProperty, null, null);
            // Disposing the result ends both directions of the binding.
            return new CompositeDisposable(one, two);
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "view")]
        public static IDisposable BindPassword<TViewModel, TView, TVMProp, TVProp>(this TView view, TViewModel viewModel, Expression<Func<TViewModel, TVMProp>> vmProperty, Expression<Func<TView, TVProp>> viewProperty, SecurePasswordBox passwordBox)
            where TViewModel : class
            where TView : IViewFor
        {
            var one = view.OneWayBind(viewModel, vmProperty, viewProperty, (Func<TVMProp>)null, null);
            // Without SkipWhile, every TextChanged, including ones with null text, writes to the
            // view model.
            var two = passwordBox.Events().TextChanged
                .Select(_ => passwordBox.Text)
                .BindTo(viewModel, vmProperty, null, null);
            return new CompositeDisposable(one, two);
        }

        public static void WhenActivated(
            this ISupportsActivation This,
            params Func<System.Collections.Generic.IEnumerable<IDisposable>>[] blocks
        )
        {
            // Flattens the blocks into one lazy sequence; each block runs when ReactiveUI
            // enumerates it on activation.
            This.WhenActivated(() => blocks.SelectMany(x => x()));
        }

        /// <summary>
        /// Returns false and skips Execute when CanExecute is false, so callers learn whether the
        /// command ran.
        /// </summary>
        public static bool TryExecute(this ICommand command, object parameter = null)
        {
            if (!command.CanExecute(parameter))
                return false;

            command.Execute(parameter);
            return true;
        }
    }
}
