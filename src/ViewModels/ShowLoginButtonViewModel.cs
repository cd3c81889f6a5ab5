/*
 * Backs a login button: its command opens the login view, Text reads "logging in…" while the
 * GitHub host is logging in and "log in" otherwise, and IsLoggedIn mirrors the host's logged-in
 * state. Both properties follow the GitHubHost instance read in the constructor and update on the
 * UI thread.
 */
using GitHub.Helpers;
using ReactiveUI;
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using NLog;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The shared creation policy hands every importer from one container the same instance.
    /// </summary>
    [Export(typeof(IShowLoginButtonModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowLoginButtonViewModel : ReactiveObject, IShowLoginButtonModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        readonly ObservableAsPropertyHelper<string> name;
        readonly ObservableAsPropertyHelper<bool> isLoggedIn;

        [ImportingConstructor]
        public ShowLoginButtonViewModel(
            ILoginShell loginShell,
            IDashboardAccountsListViewModel accounts)
        {
            Ensure.ArgumentNotNull(loginShell, nameof(loginShell));
            Ensure.ArgumentNotNull(accounts, nameof(accounts));

            ShowLoginCommand = ReactiveCommand.Create();
            // Exceptions from showing the login view are logged and swallowed here, so they do not
            // propagate out of the command's subscription.
            ShowLoginCommand.Subscribe(_ =>
            {
                try
                {
                    loginShell.ShowLoginView();
                }
                catch (Exception ex)
                {
                    log.Error("CRAZY!!! Showing login caused exception", ex);
                }
            });

            // The text depends only on IsLoggingIn, not on whether the login succeeded.
            name = accounts.GitHubHost
                                    .WhenAny(x => x.IsLoggingIn, x => x.Value)
                                    .Select(loginInProgress => loginInProgress ? "logging in…" : "log in")
                                    .ObserveOn(RxApp.MainThreadScheduler)
                                    .ToProperty(this, x => x.Text);

            isLoggedIn = accounts.GitHubHost.WhenAny(x => x.IsLoggedIn, x => x.Value)
                                    .ObserveOn(RxApp.MainThreadScheduler)
                                    .ToProperty(this, x => x.IsLoggedIn);
        }

        public ReactiveCommand<object> ShowLoginCommand { get; private set; }

        public string Text => name.Value;

        public bool IsLoggedIn => isLoggedIn.Value;
    }
}
