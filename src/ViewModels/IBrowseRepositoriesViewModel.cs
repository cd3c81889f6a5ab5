/*
 * Repository browser: account view models with a selection, a refresh signal, visibility flags for
 * the login, browse and group views, and a login command.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Primitives;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IBrowseRepositoriesViewModel
    {
        ReactiveList<BrowseRepositoriesAccountViewModel> Accounts { get; }
        BrowseRepositoriesAccountViewModel SelectedAccount { get; set; }
        /// <summary>
        /// An observable of Unit, so it signals timing only and carries no data.
        /// </summary>
        IObservable<Unit> RefreshAccountsSignal { get; }
        bool ShowLoginView { get; }
        bool ShowBrowseView { get; }
        bool ShowGroups { get; }
        bool IsShowing { get; set; }
        ReactiveCommand<Unit> OpenLogIn { get; }
    }
}
