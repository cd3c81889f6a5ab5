/*
 * Combines the public-service and enterprise sign-in forms into one control. It derives LoginMode
 * from which hosts are signed in, merges both forms' Login results into one stream, and resets
 * both forms together.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    [Export(typeof(ILoginControlViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LoginControlViewModel : ReactiveObject, ILoginControlViewModel
    {
        readonly ObservableAsPropertyHelper<LoginMode> loginMode;

        [ImportingConstructor]
        public LoginControlViewModel(
            IRepositoryHosts repositoryHosts,
            ILoginToGitHubViewModel loginToGitHubViewModel,
            ILoginToGitHubForEnterpriseViewModel loginToGitHubForEnterpriseViewModel)
        {
            Ensure.ArgumentNotNull(repositoryHosts, nameof(repositoryHosts));
            Ensure.ArgumentNotNull(loginToGitHubViewModel, nameof(loginToGitHubViewModel));
            Ensure.ArgumentNotNull(loginToGitHubForEnterpriseViewModel, nameof(loginToGitHubForEnterpriseViewModel));

            GitHubLogin = loginToGitHubViewModel;
            EnterpriseLogin = loginToGitHubForEnterpriseViewModel;

            // Recomputed whenever either host's IsLoggedIn changes. Until the first value arrives,
            // the mode is DotComOrEnterprise, which offers both forms.
            loginMode = repositoryHosts.WhenAny(x => x.GitHubHost.IsLoggedIn, x => x.EnterpriseHost.IsLoggedIn,
                    (gitHub, enterprise) => GetLoginMode(gitHub.Value, enterprise.Value))
                .ToProperty(this, x => x.LoginMode, LoginMode.DotComOrEnterprise);

            // Each completed sign-in from either form appears in this stream, in the order the
            // attempts finish.
            AuthenticationResults = Observable.Merge(GitHubLogin.Login, EnterpriseLogin.Login);
            CancelCommand = ReactiveCommand.Create();
        }

        public ILoginToGitHubViewModel GitHubLogin { get; private set; }
        public ILoginToGitHubForEnterpriseViewModel EnterpriseLogin { get; private set; }
        public LoginMode LoginMode { get { return loginMode.Value; } }
        public IObservable<AuthenticationResult> AuthenticationResults { get; private set; }
        public ReactiveCommand<object> CancelCommand { get; private set; }

        public IObservable<Unit> Reset()
        {
            // Both resets start together and are merged into one Unit observable.
            return Observable.Merge(GitHubLogin.Reset.ExecuteAsync(), EnterpriseLogin.Reset.ExecuteAsync())
                .AsCompletion();
        }

        static LoginMode GetLoginMode(bool isLoggedInToGitHub, bool isLoggedInToEnterprise)
        {
            // Each signed-in host drops its own form. Signed in to both gives None; signed in only
            // to the public service gives EnterpriseOnly; signed in only to enterprise gives
            // DotComOnly; signed in to neither gives DotComOrEnterprise.
            if (isLoggedInToGitHub)
                return isLoggedInToEnterprise ? LoginMode.None : LoginMode.EnterpriseOnly;
            return isLoggedInToEnterprise ? LoginMode.DotComOnly : LoginMode.DotComOrEnterprise;
        }
    }
}
