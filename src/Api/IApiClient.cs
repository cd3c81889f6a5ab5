using System;
using System.Collections.Generic;
using GitHub.Primitives;
using Octokit;

namespace GitHub.Api
{
    /// <summary>
    /// The REST API of one host (HostAddress.ApiUri). Every call is cold: each subscription sends its request.
    /// </summary>
    public interface IApiClient
    {
        HostAddress HostAddress { get; }

        /// <summary>
        /// Signs in with basic credentials (GET user). When the account asks for a two-factor code, the handler is
        /// given the challenge and its result's code is sent once more; a wrong code fails with
        /// TwoFactorRequiredException again, a wrong password with AuthorizationException. On success the
        /// credentials (and code) are used for every later call.
        /// </summary>
        IObservable<GitHubUser> LogIn(
            string login,
            string password,
            Func<TwoFactorRequiredException, IObservable<TwoFactorChallengeResult>> twoFactorChallengeHandler);

        IObservable<GitHubUser> GetUser();
        IObservable<GitHubOrganization> GetOrganizations();
        IObservable<IReadOnlyList<EmailAddress>> GetEmails();

        /// <summary>
        /// The repositories of the signed-in user and of its organizations, one by one over all pages.
        /// </summary>
        IObservable<GitHubRepository> GetCurrentUserRepositoriesStreamed();
        IObservable<GitHubRepository> GetOrganizationRepositoriesStreamed(string login);

        IObservable<GitHubRepository> GetRepository(UriString cloneUrl);
        IObservable<GitHubRepository> GetRepository(string owner, string name);

        /// <summary>
        /// Creates the repository for the signed-in user (isUser) or for the organization named login.
        /// </summary>
        IObservable<GitHubRepository> CreateRepository(GitHubRepository repository, string login, bool isUser);

        IObservable<PullRequest> GetOpenPullRequests(string owner, string name);

        /// <summary>
        /// head is a branch of the repository, or "owner:branch" of a fork of it.
        /// </summary>
        IObservable<PullRequest> CreatePullRequest(Repository repository, string title, string body, string baseBranch, string head);

        IObservable<AccountMention> GetMentionables(string owner, string name);

        IObservable<SshKey> GetSshKeys();
        IObservable<SshKey> AddSshKey(SshKey key);
    }
}
