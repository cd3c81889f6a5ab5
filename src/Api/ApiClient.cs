/*
 * Wraps one host's REST API in cold observables. Each public call builds a relative path, with its
 * segments escaped by Format, and sends it through Get, GetAll or Post. Those helpers read the
 * apiConnection field only when subscribed. The field starts as a connection without credentials
 * to HostAddress.ApiUri, and only LogIn replaces it, once the host has accepted the new
 * credentials. Calls subscribed after that carry the sign-in. Repositories are stamped with this
 * host's API address by WithHostUri before they are emitted, and the streamed list calls flatten
 * each returned list into single items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reactive.Linq;
using GitHub.Primitives;
using Octokit;

namespace GitHub.Api
{
    public class ApiClient : IApiClient
    {
        /// <summary>
        /// Sent with every request to name the client: the assembly's name and version, read once
        /// per process and shared by all connections made here.
        /// </summary>
        static readonly ProductHeaderValue productInformation = new ProductHeaderValue(
            typeof(ApiClient).Assembly.GetName().Name,
            typeof(ApiClient).Assembly.GetName().Version.ToString());

        /// <summary>
        /// Not readonly because LogIn swaps in the signed-in connection; the instance helpers below
        /// read it at subscription time, not when their observable is built.
        /// </summary>
        IApiConnection apiConnection;

        public ApiClient(HostAddress hostAddress)
        {
            Ensure.ArgumentNotNull(hostAddress, "hostAddress");

            HostAddress = hostAddress;
            // The first connection has no credentials, so calls made before a successful LogIn go
            // out anonymously.
            apiConnection = new ApiConnection(new Connection(productInformation, hostAddress.ApiUri));
        }

        /// <summary>
        /// The public service's web address (see HostAddress.GitHubDotComHostAddress).
        /// </summary>
        public static Uri GitHubDotComUri
        {
            get { return HostAddress.GitHubDotComHostAddress.WebUri; }
        }

        public HostAddress HostAddress { get; private set; }

        public IObservable<GitHubUser> LogIn(
            string login,
            string password,
            Func<TwoFactorRequiredException, IObservable<TwoFactorChallengeResult>> twoFactorChallengeHandler)
        {
            // Deferred so that each subscription builds a fresh connection and makes its own
            // sign-in attempt.
            return Observable.Defer(() =>
            {
                var connection = new ApiConnection(new Connection(productInformation, HostAddress.ApiUri, login, password));

                // The credentials become the client's only once the host has accepted them, so a failed
                // attempt leaves an earlier sign-in working.
                return Get<GitHubUser>(connection, "user")
                    .Catch<GitHubUser, TwoFactorRequiredException>(ex => twoFactorChallengeHandler(ex)
                        .Take(1)
                        .DefaultIfEmpty()
                        .SelectMany(result =>
                        {
                            // DefaultIfEmpty turns a handler that completes without a result into
                            // null, so a dismissed challenge fails with the original two-factor
                            // exception instead of completing with no user.
                            if (result == null)
                                return Observable.Throw<GitHubUser>(ex);

                            // The code is set on the same connection that holds the credentials,
                            // so it is kept for every call made after the sign-in succeeds.
                            connection.Connection.TwoFactorCode = result.AuthenticationCode;
                            return Get<GitHubUser>(connection, "user");
                        }))
                    .Do(_ => apiConnection = connection);
            });
        }

        public IObservable<GitHubUser> GetUser()
        {
            return Get<GitHubUser>("user");
        }

        public IObservable<GitHubOrganization> GetOrganizations()
        {
            // GetAll yields one list; SelectMany emits its organizations one at a time.
            return GetAll<GitHubOrganization>("user/orgs").SelectMany(x => x);
        }

        public IObservable<IReadOnlyList<EmailAddress>> GetEmails()
        {
            return GetAll<EmailAddress>("user/emails");
        }

        public IObservable<GitHubRepository> GetCurrentUserRepositoriesStreamed()
        {
            // Each repository gets this host's API address before it reaches the subscriber.
            return GetAll<GitHubRepository>("user/repos").SelectMany(x => x).Select(WithHostUri);
        }

        public IObservable<GitHubRepository> GetOrganizationRepositoriesStreamed(string login)
        {
            return GetAll<GitHubRepository>(Format("orgs/{0}/repos", login)).SelectMany(x => x).Select(WithHostUri);
        }

        public IObservable<GitHubRepository> GetRepository(UriString cloneUrl)
        {
            Ensure.ArgumentNotNull(cloneUrl, "cloneUrl");

            return GetRepository(cloneUrl.Owner, cloneUrl.RepositoryName);
        }

        public IObservable<GitHubRepository> GetRepository(string owner, string name)
        {
            return Get<GitHubRepository>(Format("repos/{0}/{1}", owner, name)).Select(WithHostUri);
        }

        public IObservable<GitHubRepository> CreateRepository(GitHubRepository repository, string login, bool isUser)
        {
            Ensure.ArgumentNotNull(repository, "repository");

            // The organization's login is escaped into the path, so the login "my org" gives
            // orgs/my%20org/repos; with isUser the login is not used.
            var uri = isUser ? "user/repos" : Format("orgs/{0}/repos", login);
            // Only these six fields form the request body; HostUri and the other repository fields
            // are not sent.
            var body = new
            {
                repository.Name,
                repository.Description,
                repository.Private,
                repository.HasIssues,
                repository.HasWiki,
                repository.HasDownloads
            };
            return Post<GitHubRepository>(uri, body).Select(WithHostUri);
        }

        public IObservable<PullRequest> GetOpenPullRequests(string owner, string name)
        {
            // The query is appended after Format so that its '?' and '=' are not escaped as path
            // data.
            return GetAll<PullRequest>(Format("repos/{0}/{1}/pulls", owner, name) + "?state=open").SelectMany(x => x);
        }

        public IObservable<PullRequest> CreatePullRequest(Repository repository, string title, string body, string baseBranch, string head)
        {
            Ensure.ArgumentNotNull(repository, "repository");

            return Post<PullRequest>(
                Format("repos/{0}/{1}/pulls", repository.Owner.Login, repository.Name),
                new { Title = title, Body = body, Base = baseBranch, Head = head });
        }

        public IObservable<AccountMention> GetMentionables(string owner, string name)
        {
            return GetAll<AccountMention>(Format("repos/{0}/{1}/assignees", owner, name)).SelectMany(x => x);
        }

        public IObservable<SshKey> GetSshKeys()
        {
            return GetAll<SshKey>("user/keys").SelectMany(x => x);
        }

        public IObservable<SshKey> AddSshKey(SshKey key)
        {
            Ensure.ArgumentNotNull(key, "key");

            return Post<SshKey>("user/keys", new { key.Key });
        }

        GitHubRepository WithHostUri(GitHubRepository repository)
        {
            // Sets the address on the same object and returns it, so any other holder of that
            // repository sees the change.
            repository.HostUri = HostAddress.ApiUri;
            return repository;
        }

        static string Format(string format, params string[] segments)
        {
            // Each segment passes through Uri.EscapeDataString before it is placed, so a '/' in an
            // owner or name cannot add a path level: "a/b" becomes a%2Fb.
            return string.Format(CultureInfo.InvariantCulture, format, Array.ConvertAll(segments, Uri.EscapeDataString));
        }

        static IObservable<T> Get<T>(IApiConnection connection, string uri)
        {
            // Takes the connection as an argument so that LogIn can try new credentials without
            // touching the field the other calls read.
            return Observable.FromAsync(() => connection.Get<T>(new Uri(uri, UriKind.Relative)));
        }

        // The calls below use the connection of the sign-in that is current when they are subscribed to.
        IObservable<T> Get<T>(string uri)
        {
            return Observable.FromAsync(() => apiConnection.Get<T>(new Uri(uri, UriKind.Relative)));
        }

        IObservable<IReadOnlyList<T>> GetAll<T>(string uri)
        {
            return Observable.FromAsync(() => apiConnection.GetAll<T>(new Uri(uri, UriKind.Relative)));
        }

        IObservable<T> Post<T>(string uri, object body)
        {
            return Observable.FromAsync(() => apiConnection.Post<T>(new Uri(uri, UriKind.Relative), body));
        }
    }
}
