/*
 * Signs in to the existing GitHub.com host: login needs only a valid username and password, and
 * the password-reset link is built from that host's web address.
 */
using System;
using System.ComponentModel.Composition;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    [Export(typeof(ILoginToGitHubViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LoginToGitHubViewModel : LoginTabViewModel, ILoginToGitHubViewModel
    {
        [ImportingConstructor]
        public LoginToGitHubViewModel(IRepositoryHosts repositoryHosts, IBrowser browser)
            : base(repositoryHosts, browser)
        {
            // Unlike the enterprise form, there is no address to validate, so only two flags
            // decide CanLogin.
            this.WhenAny(x => x.UsernameOrEmailValidator.ValidationResult.IsValid, x => x.PasswordValidator.ValidationResult.IsValid,
                    (usernameOrEmail, password) => usernameOrEmail.Value && password.Value)
                .Subscribe(x => CanLogin = x);
        }

        protected override Uri PasswordResetUrl
        {
            get { return new Uri(RepositoryHosts.GitHubHost.Address.WebUri, "password_reset"); }
        }

        protected override IObservable<AuthenticationResult> LogIn()
        {
            // No probe and no new host: the login goes straight to the GitHubHost that the host
            // list already holds.
            return RepositoryHosts.GitHubHost.LogIn(UsernameOrEmail, Password);
        }
    }
}
