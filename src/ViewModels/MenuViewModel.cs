/*
 * View model for a popup menu shown as a modal screen. It holds a selectable list of MenuItem
 * objects and subscribes to each item's OnInvoked, so invoking any item runs HideMenuCommand and
 * closes the popup. Those subscriptions are dropped when items are removed or when the list
 * resets. MenuCommand runs the selected item and is enabled only while the selection is non-null
 * and enabled. A failure becomes a user error message.
 */
namespace GitHub.ViewModels
{
    using GitHub.Extensions;
    using GitHub.Helpers;
    using GitHub.Models;
    using ReactiveUI;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Windows.Input;

    public class MenuViewModel : ReactiveModalScreen, IDisposable
    {
        private bool isPopupVisible;
        private ICommand menuCommand;
        private ICommand hideMenuCommand;
        /// <summary>
        /// Maps each current menu item to its OnInvoked subscription, so that removed items and
        /// resets can drop the matching entries.
        /// </summary>
        private readonly DisposableDictionary<MenuItem, IDisposable> menuItemHideSubscriptions;

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
            Justification = "MenuCommand is disposed in this Dispose method")]
        public MenuViewModel()
        {
            menuItemHideSubscriptions = new DisposableDictionary<MenuItem, IDisposable>();
            var hideCmd = ReactiveCommand.Create();
            hideCmd.Subscribe(_ => { IsPopupVisible = false; });
            HideMenuCommand = hideCmd;
            MenuItems = new SelectionCollectionHelper<MenuItem>();

            // A reset clears every tracked subscription at once.
            MenuItems.Items.ShouldReset.Subscribe(_ => {
                    menuItemHideSubscriptions.Clear();
            });

            MenuItems.Items.Changed.Subscribe(e => {
                    if (e.NewItems != null) {
                        // Each added item is subscribed so that its invocation hides the popup
                        // through HideMenuCommand.
                        menuItemHideSubscriptions.AddOrReplaceRange(
                            e.NewItems.Cast<MenuItem>(),
                            menuItem => menuItem.OnInvoked.Subscribe(_ => {
                                HideMenuCommand.Execute(null);
                            }));
                    }

                    if (e.OldItems != null) {
                        menuItemHideSubscriptions.RemoveRange(e.OldItems.Cast<MenuItem>());
                    }
            });

            // StartWith(false) keeps the command disabled until the first selection value arrives.
            // Selecting a disabled item, for example, yields false.
            var canExecute =
                MenuItems.WhenAny(x => x.SelectedItem, x => x.Value)
                    .Select(item => item != null && item.IsEnabled)
                    .StartWith(false);
            var cmd = ReactiveCommand.Create(canExecute);
            cmd.Subscribe(_ => ExecuteSelectedMenuItemCommand());
            MenuCommand = cmd;
        }

        public SelectionCollectionHelper<MenuItem> MenuItems { get; private set; }

        public bool IsPopupVisible
        {
            get { return isPopupVisible; }
            set { this.RaiseAndSetIfChanged(ref isPopupVisible, value); }
        }

        public ICommand HideMenuCommand
        {
            get { return hideMenuCommand; }
            private set { this.RaiseAndSetIfChanged(ref hideMenuCommand, value); }
        }

        public ICommand MenuCommand
        {
            get { return menuCommand; }
            private set { this.RaiseAndSetIfChanged(ref menuCommand, value); }
        }

        void ExecuteSelectedMenuItemCommand()
        {
            var item = MenuItems.SelectedItem;
            // Checked again here because canExecute follows only changes to SelectedItem, not
            // later changes to an item's IsEnabled.
            if (item == null || !item.IsEnabled) return;

            try {
                item.Execute();
            } catch (Exception ex) {
                ex.ShowUserErrorMessage(ErrorType.MenuActionFailed);
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposes MenuCommand only when disposing is true and only if the command implements
            // IDisposable.
            if (!disposing) return;
            var disposable = MenuCommand as IDisposable;
            if (disposable != null) disposable.Dispose();
        }
    }
}
