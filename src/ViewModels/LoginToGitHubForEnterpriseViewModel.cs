/*
 * Builds a login form for one enterprise server. Login is enabled only while the username,
 * password and server address are all valid. ToEnterpriseUri is the one parser behind the address
 * rule, the password-reset link and LogIn, so all three accept the same addresses. LogIn probes
 * the address first and then signs in through a host created for that login. A probe that fails
 * sets a flag instead of producing a result. Clear empties the address and the flag and resets the
 * validators after the base form is cleared.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Validation;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// Signs in to the enterprise server at the address the user types (https:// when no scheme
    /// is given). The server is probed first; once signed in, it becomes the enterprise host.
    /// </summary>
    [Export(typeof(ILoginToGitHubForEnterpriseViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LoginToGitHubForEnterpriseViewModel : LoginTabViewModel, ILoginToGitHubForEnterpriseViewModel
    {
        readonly IRepositoryHostFactory repositoryHostFactory;
        readonly IEnterpriseProbe enterpriseProbe;
        string enterpriseUrl;
        /// <summary>
        /// Set by LogIn when the probe does not answer Ok; reset at the start of each login and by
        /// Clear.
        /// </summary>
        bool showConnectingToHostFailed;

        [ImportingConstructor]
        public LoginToGitHubForEnterpriseViewModel(
            IRepositoryHosts repositoryHosts,
            IRepositoryHostFactory repositoryHostFactory,
            IEnterpriseProbe enterpriseProbe,
            IBrowser browser)
            : base(repositoryHosts, browser)
        {
            Ensure.ArgumentNotNull(repositoryHostFactory, nameof(repositoryHostFactory));
            Ensure.ArgumentNotNull(enterpriseProbe, nameof(enterpriseProbe));

            this.repositoryHostFactory = repositoryHostFactory;
            this.enterpriseProbe = enterpriseProbe;

            EnterpriseUrlValidator = ReactivePropertyValidator.For(this, x => x.EnterpriseUrl)
                .IfNullOrEmpty("Please enter an Enterprise URL")
                .IfTrue(x => ToEnterpriseUri(x) == null, "Please enter a valid Enterprise URL");

            // WhenAny emits whenever any of the three validity flags changes, so CanLogin is true
            // only while all three validators pass at the same moment.
            this.WhenAny(
                    x => x.UsernameOrEmailValidator.ValidationResult.IsValid,
                    x => x.PasswordValidator.ValidationResult.IsValid,
                    x => x.EnterpriseUrlValidator.ValidationResult.IsValid,
                    (usernameOrEmail, password, url) => usernameOrEmail.Value && password.Value && url.Value)
                .Subscribe(x => CanLogin = x);

            // The enterprise page is resolved against the GitHub.com web address, not the typed
            // server. The single Unit lets the command complete at once.
            LearnMore = ReactiveCommand.CreateAsyncObservable(_ =>
            {
                Browser.OpenUrl(new Uri(HostAddress.GitHubDotComHostAddress.WebUri, "enterprise"));
                return Observable.Return(Unit.Default);
            });
        }

        public string EnterpriseUrl
        {
            get { return enterpriseUrl; }
            set { this.RaiseAndSetIfChanged(ref enterpriseUrl, value); }
        }

        public ReactivePropertyValidator EnterpriseUrlValidator { get; private set; }

        public IReactiveCommand<Unit> LearnMore { get; private set; }

        public bool ShowConnectingToHostFailed
        {
            get { return showConnectingToHostFailed; }
            private set { this.RaiseAndSetIfChanged(ref showConnectingToHostFailed, value); }
        }

        protected override Uri PasswordResetUrl
        {
            get
            {
                // Stays null while the typed address doesn't parse, so there is no reset link
                // until the address is valid.
                var uri = ToEnterpriseUri(EnterpriseUrl);
                return uri == null ? null : new Uri(HostAddress.Create(uri).WebUri, "password_reset");
            }
        }

        protected override IObservable<AuthenticationResult> LogIn()
        {
            // Cleared first so the message from an earlier failed attempt disappears when the user
            // retries.
            ShowConnectingToHostFailed = false;
            // Relies on CanLogin having required a valid address; this is the only place the typed
            // text becomes a host address.
            var hostAddress = HostAddress.Create(ToEnterpriseUri(EnterpriseUrl));

            // A server that doesn't answer as an enterprise server gives no result, only the
            // message.
            return enterpriseProbe.Probe(hostAddress.WebUri)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(probeResult =>
                {
                    // Any probe result other than Ok ends the login with an empty sequence, so no
                    // AuthenticationResult reaches the caller, only the flag.
                    if (probeResult != EnterpriseProbeResult.Ok)
                    {
                        // Set after ObserveOn, so the change notification for the bound message is
                        // raised on the UI thread.
                        ShowConnectingToHostFailed = true;
                        return Observable.Empty<AuthenticationResult>();
                    }

                    // A new host is created for each attempt. The host is stored only on success,
                    // so a failed attempt leaves the current enterprise host unchanged.
                    var host = repositoryHostFactory.Create(hostAddress);
                    return host.LogIn(UsernameOrEmail, Password)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .Do(result =>
                        {
                            if (result.IsSuccess())
                                RepositoryHosts.EnterpriseHost = host;
                        });
                });
        }

        protected override IObservable<Unit> Clear()
        {
            EnterpriseUrl = null;
            ShowConnectingToHostFailed = false;
            // Concat resets the address validator only after the base form's clear has finished.
            return base.Clear().Concat(EnterpriseUrlValidator.ResetAsync()).AsCompletion();
        }

        static Uri ToEnterpriseUri(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return null;

            Uri uri;
            var typed = url.Trim();
            return Uri.TryCreate(typed.Contains("://") ? typed : Uri.UriSchemeHttps + "://" + typed, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                ? uri
                : null;
        }
    }
}
