/*
 * Defines the base menu item, a divider item and factory methods that build MenuItem<T> instances
 * around ReactiveUI commands. Synchronous overloads subscribe an Action to the command and route
 * its exceptions through InvokeMenuActionWithErrorHandling. Asynchronous overloads wrap an
 * observable-returning function and report errors from the command's ThrownExceptions. Both kinds
 * show failures as MenuActionFailed. Headers are either a non-empty string or an observable of
 * strings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using GitHub.Extensions;
using GitHub.Helpers;

namespace GitHub.Models
{
    /// <summary>
    /// A separator entry: never enabled, with an empty name and an Execute that does nothing.
    /// </summary>
    public sealed class DividerMenuItem : MenuItem
    {
        public override bool IsEnabled { get { return false; } }
        public override string Name { get { return string.Empty; } }
        public override void Execute() { }
        /// <summary>
        /// The auto-property replaces the base implementation, so selecting a divider raises no
        /// property-change notification.
        /// </summary>
        public override bool IsSelected
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A generic action menu item
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public abstract class MenuItem : ReactiveObject, ISelectable
    {
        public abstract bool IsEnabled { get; }
        public abstract string Name { get; }
        public abstract void Execute();
        /// <summary>
        /// Exposed to callers only as an IObservable through OnInvoked, so they can subscribe but
        /// not push values.
        /// </summary>
        protected Subject<Unit> onInvoked = new Subject<Unit>();

        bool isSelected;
        public virtual bool IsSelected
        {
            get { return isSelected; }
            // RaiseAndSetIfChanged notifies listeners only when the new value differs from the
            // stored one.
            set { this.RaiseAndSetIfChanged(ref isSelected, value); }
        }

        public IObservable<Unit> OnInvoked { get { return onInvoked; } }

        public static MenuItem<object> Create(string header, IObservable<bool> canExecute, 
            Action action = null)
        {
            Ensure.ArgumentNotNullOrEmptyString(header, "header");
            Ensure.ArgumentNotNull(canExecute, "canExecute");

            // A null action becomes a no-op, so the command can still execute and merely does
            // nothing.
            action = action ?? (() => {});

            var item = new MenuItem<object>(header, ReactiveCommand.Create(canExecute));
            item.Command.Subscribe(_ => 
                InvokeMenuActionWithErrorHandling(action));

            return item;
        }
        
        [SuppressMessage(
            "Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
            Justification = "This'll stick around till the app is closed anyways")]
        public static MenuItem<object> Create(IObservable<string> headerObservable, IObservable<bool> canExecute, 
            Action action = null)
        {
            Ensure.ArgumentNotNull(headerObservable, "headerObservable");
            Ensure.ArgumentNotNull(canExecute, "canExecute");

            action = action ?? (() => {});

            var item = new MenuItem<object>(headerObservable, ReactiveCommand.Create(canExecute));
            item.Command.Subscribe(_ =>
                InvokeMenuActionWithErrorHandling(action));

            return item;
        }

        public static MenuItem<Unit> Create(string header, IObservable<bool> canExecute, Func<object, IObservable<Unit>> executeAsync)
        {
            Ensure.ArgumentNotNullOrEmptyString(header, "header");
            Ensure.ArgumentNotNull(canExecute, "canExecute");

            var item = new MenuItem<Unit>(header, ReactiveCommand.CreateAsyncObservable(canExecute, executeAsync));
            // Errors from executeAsync surface on ThrownExceptions instead of escaping, and are
            // shown as MenuActionFailed.
            item.Command.ThrownExceptions.Subscribe(e => {
                StandardUserErrors.ShowUserErrorMessage(e, ErrorType.MenuActionFailed);
            });

            return item;
        }

        public static MenuItem Create(string header, Func<object, IObservable<Unit>> executeAsync)
        {
            Ensure.ArgumentNotNullOrEmptyString(header, "header");
            Ensure.ArgumentNotNull(executeAsync, "action");

            // With no can-execute source, the command relies on ReactiveUI's default availability.
            var item = new MenuItem<Unit>(header, ReactiveCommand.CreateAsyncObservable(executeAsync));
            item.Command.ThrownExceptions.Subscribe(e => {
                StandardUserErrors.ShowUserErrorMessage(e, ErrorType.MenuActionFailed);
            });

            return item;
        }

        public static MenuItem Create(IObservable<string> header, IObservable<bool> canExecute, Func<object, IObservable<Unit>> executeAsync)
        {
            Ensure.ArgumentNotNull(header, "header");
            Ensure.ArgumentNotNull(canExecute, "canExecute");
            Ensure.ArgumentNotNull(executeAsync, "action");

            var item = new MenuItem<Unit>(header, ReactiveCommand.CreateAsyncObservable(canExecute, executeAsync));
            item.Command.ThrownExceptions.Subscribe(e => {
                StandardUserErrors.ShowUserErrorMessage(e, ErrorType.MenuActionFailed);
            });

            return item;
        }

        /// <summary>
        /// A header-only item whose command runs a no-op action.
        /// </summary>
        public static MenuItem<object> Create(string header)
        {
            return Create(header, () => { });
        }

        public static MenuItem<object> Create(string header, Action action)
        {
            Ensure.ArgumentNotNullOrEmptyString(header, "header");
            Ensure.ArgumentNotNull(action, "action");

            // Passing a null can-execute source gives the library's default in place of a
            // caller-supplied condition.
            var item = new MenuItem<object>(header, ReactiveCommand.Create((IObservable<bool>)null));
            item.Command.Subscribe(_ => 
                InvokeMenuActionWithErrorHandling(action));

            return item;
        }

        /// <summary>
        /// Catches anything the action throws so it is shown to the user as MenuActionFailed
        /// instead of propagating out of the command's subscriber.
        /// </summary>
        static void InvokeMenuActionWithErrorHandling(Action action)
        {
            try
            {
                action();
            }
            catch(Exception ex)
            {
                StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.MenuActionFailed);
            }
        }
    }
}
