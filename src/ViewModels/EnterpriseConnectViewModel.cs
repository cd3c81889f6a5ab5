/*
 * Backs the dialog for connecting to an enterprise server. The user types a URL, and validation
 * attributes check its format, presence and uniqueness. ConnectCommand then pings the server and,
 * on HTTP 200, adds a RepositoryHost to the shared host collection, which saves its URI.
 * EnterpriseServers mirrors the hosts that are neither GitHub nor local as tiles sorted by host
 * name. HasExistingServers and the duplicate-URL check are both based on that tile list.
 */
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Extensions.Caliburn;
using GitHub.Models;
using GitHub.Validation;
using ReactiveUI;
using ReactiveUI.Xaml;
using RestSharp;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.ComponentModel.DataAnnotations;
using GitHub.Helpers;

namespace GitHub.ViewModels
{
    [Export(typeof(IEnterpriseConnectViewModel))]
    public class EnterpriseConnectViewModel : ReactiveValidatableObject, IEnterpriseConnectViewModel
    {
        /// <summary>
        /// True while EnterpriseServers holds at least one tile.
        /// </summary>
        readonly ObservableAsPropertyHelper<bool> hasExistingServers;

        bool isPromptingForUrl;
        string enterpriseUrl;
        bool isConnectingToEnterprise;

        [ImportingConstructor]
        public EnterpriseConnectViewModel(IAppContext appContext)
            : base(null)
        {
            Ensure.ArgumentNotNull(appContext, "appContext");

            AppContext = appContext;
            HttpFactory = appContext.Get<IHttpFactory>();
            RepositoryHosts = appContext.Get<IRepositoryHostCollection>();
            FontSize = 24;

            // The tiles are derived from RepositoryHosts, so a host added by Connect shows up as a
            // new tile. They are sorted by Url.Host, ignoring case, so "alpha" comes before
            // "Beta".
            EnterpriseServers = RepositoryHosts
                .CreateDerivedCollection(
                    host => new EnterpriseServerTileViewModel(host.ApiBaseUri, this.AppContext),
                    host => !host.IsGitHubHost() && !(host is LocalRepositoriesHost),
                    (first, second) => String.Compare(first.Url.Host, second.Url.Host, StringComparison.OrdinalIgnoreCase));

            // HasExistingServers starts from the current count and then updates whenever the
            // count changes.
            hasExistingServers = EnterpriseServers.CollectionCountChanged
                .StartWith(EnterpriseServers.Count)
                .Select(x => x > 0)
                .ToProperty(this, x => x.HasExistingServers);

            // This command can always run. Besides hiding the prompt, it serves as the stop signal
            // for an in-flight connection.
            HideUrlPromptCommand = ReactiveCommand.Create(x => true, x => IsPromptingForUrl = false);

            // Connect is enabled only while the view model's validation reports IsValid.
            ConnectCommand = new ReactiveAsyncCommand(this.WhenAny(x => x.IsValid, x => x.Value));

            // Defer postpones calling Connect until the command runs, so EnterpriseUrl is read at
            // that time. TakeUntil drops the pending connection as soon as HideUrlPromptCommand
            // fires, for example if the prompt is hidden mid-ping.
            ConnectCommand.RegisterAsyncObservable(x => Observable.Defer(Connect).TakeUntil(HideUrlPromptCommand));

            LearnMoreCommand = ReactiveCommand.Create(
                x => true, x => appContext.Get<IBrowser>().OpenUrl("https://enterprise.github.com"));
        }

        protected IAppContext AppContext { get; private set; }

        /// <inheritdoc/>
        public ReactiveCommand LearnMoreCommand { get; private set; }

        /// <summary>
        /// Reads the last value pushed by the count subscription set up in the constructor.
        /// </summary>
        public bool HasExistingServers { get { return hasExistingServers.Value; } }

        /// <inheritdoc />
        public ReactiveAsyncCommand ConnectCommand { get; private set; }

        /// <inheritdoc />
        public ReactiveCommand HideUrlPromptCommand { get; private set; }

        /// <inheritdoc />
        public bool IsPromptingForUrl
        {
            get { return isPromptingForUrl; }
            set { this.RaiseAndSetIfChanged(ref isPromptingForUrl, value); }
        }

        /// <summary>
        /// A plain property that raises no change notification; the constructor sets it to 24.
        /// </summary>
        public double FontSize { get; set; }

        /// <summary>
        /// The validators run together: Uri checks the format, Required rejects an empty value, and
        /// UniqueEnterpriseUrl rejects a server that is already connected.
        /// </summary>
        [Uri(ErrorMessage = "Please enter a valid url.")]
        [Required(ErrorMessage = "Please enter the url of a github:enterprise server.")]
        [UniqueEnterpriseUrl]
        public string EnterpriseUrl
        {
            get { return enterpriseUrl; }
            set { this.RaiseAndSetIfChanged(ref enterpriseUrl, value); }
        }

        /// <inheritdoc />
        public bool IsConnectingToEnterprise
        {
            get { return isConnectingToEnterprise; }
            set { this.RaiseAndSetIfChanged(ref isConnectingToEnterprise, value); }
        }

        /// <inheritdoc/>
        public ReactiveCollection<EnterpriseServerTileViewModel> EnterpriseServers { get; private set; }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "This is RX. Your silly disposable rules don't apply here.")]
        public IObservable<Unit> Connect()
        {
            // The busy flag is set before validation so it covers every path; the Finally below
            // clears it in all of them.
            IsConnectingToEnterprise = true;
            // Copied so that later steps, including the background add, use the value as it was
            // when Connect was called.
            var enterpriseUri = EnterpriseUrl;

            IObservable<Unit> result;

            // Invalid input completes at once without sending a request, and the Finally still
            // clears the flags.
            if (!IsValid)
            {
                result = Observable.Empty<Unit>();
            }
            else
            {
                // The ping result decides the outcome: false shows the EnterpriseConnectFailed
                // error and completes without adding a host.
                result = VerifyEnterpriseServerUri(new Uri(enterpriseUri)).SelectMany(valid =>
                {
                    if (!valid)
                    {
                        StandardUserErrors.ShowUserErrorMessage(ErrorType.EnterpriseConnectFailed, enterpriseUrl);
                        return Observable.Empty<Unit>();
                    }

                    // The add is scheduled on RxApp.DeferredScheduler because the collection
                    // drives bound views and derived collections.
                    return Observable.Start(() =>
                    {
                        RepositoryHosts.Add(new RepositoryHost(
                            new Uri(enterpriseUri), // Copy EnterpriseUrl rather than access it in back ground!
                            AppContext,
                            AppContext.Get<IAvatarProvider>(),
                            AppContext.Get<IGitHubClientFactory>(),
                            AppContext.Get<IHostCacheFactory>(),
                            AppContext.Get<ILoginCache>()));
                    }, RxApp.DeferredScheduler);
                });
            }

            // Finally runs on completion, on error, and when TakeUntil unsubscribes, so both the
            // busy flag and the prompt are cleared after success and failure alike.
            return result.Finally(() =>
            {
                IsConnectingToEnterprise = IsPromptingForUrl = false;
            });
        }

        protected IHttpFactory HttpFactory { get; private set; }
        protected IRepositoryHostCollection RepositoryHosts { get; private set; }

        [AttributeUsage(AttributeTargets.Property)]
        public sealed class UniqueEnterpriseUrl : ValidationAttribute
        {
            /// <summary>
            /// A null value passes here, leaving emptiness to Required, and text that is not an
            /// absolute URI also passes, leaving format to the Uri attribute.
            /// </summary>
            protected override ValidationResult IsValid(object value, ValidationContext validationContext)
            {
                if (value == null)
                    return ValidationResult.Success;

                Uri url;
                if (Uri.TryCreate(value.ToString(), UriKind.Absolute, out url))
                {
                    // Assumes the attribute sits on a property of this view model; any other
                    // object instance would fail the cast.
                    var viewModel = (EnterpriseConnectViewModel)validationContext.ObjectInstance;
                    return IsValid(url, viewModel);
                }

                return ValidationResult.Success;
            }

            /// <summary>
            /// Compares the URL against each tile's Url with Uri.Equals; any match produces the
            /// "already connected" error.
            /// </summary>
            public static ValidationResult IsValid(Uri url, IEnterpriseConnectViewModel viewModel)
            {
                if (viewModel.EnterpriseServers.Any(es => es.Url.Equals(url)))
                    return new ValidationResult("This server is already connected.");

                return ValidationResult.Success;
            }
        }

        /// <summary>
        /// Returns an observable that yields a single bool and then completes. AsyncSubject keeps
        /// its final value for late subscribers, so a response that arrives before SelectMany
        /// subscribes is not lost.
        /// </summary>
        private IObservable<bool> VerifyEnterpriseServerUri(Uri enterpriseServerUri)
        {
            Ensure.ArgumentNotNull(enterpriseServerUri, "enterpriseServerUrl");

            if (!enterpriseServerUri.IsAbsoluteUri)
            {
                throw new ArgumentException("The Enterprise URI must be absolute.", "enterpriseServerUri");
            }

            // Send a request to the site ping endpoint.
            var ping = HttpFactory.Create();
            // Because the relative path starts with a slash, it replaces any path in the base; a
            // base ending in /api still pings /site/sha at the server root.
            ping.Url = new Uri(enterpriseServerUri, new Uri("/site/sha", UriKind.Relative));

            // Verify that the response is an HTTP 200
            var ret = new AsyncSubject<bool>();
            ping.GetAsync(r =>
            {
                // Only status 200 counts as reachable, and every other status yields false.
                ret.OnNext(r.StatusCode == HttpStatusCode.OK);
                ret.OnCompleted();
            });

            return ret;
        }
    }
}
