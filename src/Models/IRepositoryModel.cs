/*
 * Central repository contract. It combines hosted identity (host address, owner, name, URLs),
 * local clone state (working directory, .git path, HEAD) and Git operations exposed as
 * observables. Callers run Git work through CreateConcurrentConnection or
 * CreateExclusiveConnection, passing a function that receives the connection and returns an
 * observable. Clone progress, remotes and working-directory updates are also published for
 * binding.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Primitives;
using GitHub.RepositoryConnections;
using GitHub.ViewModels;
using ReactiveUI;
using GitHub.UI;
using GitHub.Helpers;

namespace GitHub.Models
{
    public interface IRepositoryModel : ISelectable
    {
        HostAddress HostAddress { get; }
        int? Id { get; }
        bool IsLostOnDisk { get; set; }
        string LocalWorkingDirectory { get; }
        string LocalDotGitPath { get; }
        UriString CloneUrl { get; }
        UriString HttpsUrl { get; }
        UriString SshUrl { get; }
        UriString UpstreamCloneUrl { get; }
        bool HasRemote { get; }
        bool IsHosted { get; }
        bool HasLocal { get; }
        string Owner { get; set; }
        int? OwnerId { get; set; }
        string OwnerWithSlash { get; }
        string Name { get; }
        string NameWithOwner { get; }
        string Description { get; }
        Uri HostUri { get; }
        bool IsCollaborator { get; }
        bool IsCloning { get; set; }
        bool IsFork { get; }
        bool IsPrivate { get; }
        bool IsTutorial { get; }
        bool HasDeployedGitIgnore { get; set; }
        bool CanViewOnHost { get; }
        IRepositoryHost RepositoryHost { get; }
        string NonGitHubRemoteHost { get; }
        /// <summary>
        /// A HashSet, so a duplicate entry collapses to one.
        /// </summary>
        HashSet<string> AdditionalClones { get; }
        IObservable<Exception> CheckForCorruption();
        IObservable<Unit> FixUpBadProxyConfig();
        IObservable<IRepositoryModel> Update(IRepositoryModel repositoryModel);
        /// <summary>
        /// Besides the base directory, Clone takes a branch name and a pull-request ref.
        /// </summary>
        IObservable<Unit> Clone(string baseRepositoryDirectory, string branchToClone, string prRef);
        IObservable<IRepositoryModel> UpdateRemoteOrigin(IRepositoryModel repo);
        IObservable<Unit> FixUpCloneUrl();
        /// <summary>
        /// Remote names mapped to their URLs, published as an observable dictionary.
        /// </summary>
        IObservable<IDictionary<string, UriString>> Remotes { get; }
        string UpstreamRemoteName { get; }
        IObservable<Unit> UpdateRemoteUpstream(string newUpstreamCloneUrl);
        void RemoveHostInformation();
        Uri WebPageUrl { get; }
        CachedRepository GetCachedRepositoryData();
        int CloningProgressValue { get; }
        string CloningProgressText { get; }
        void UpdateRepositoryHost(IRepositoryHost host);
        string DefaultBranch { get; }
        string UpstreamDefaultBranch { get; }
        List<PullRequestModel> OpenPullRequests { get; set; }
        IGitClient GitClient { get; }
        string ApiUrl { get; }

        /// <summary>
        /// CallerFilePath and CallerLineNumber make the compiler supply the call site's file and
        /// line when the caller leaves these arguments out.
        /// </summary>
        IObservable<T> CreateConcurrentConnection<T>(
            Func<IConcurrentRepositoryConnection, IObservable<T>> operation,
            [CallerFilePath]string callerFilePath = null,
            [CallerLineNumber]int callerLineNumber = 0);

        /// <summary>
        /// Uses the same call-site capture as above. The operation receives an
        /// IExclusiveRepositoryConnection, which is the connection type IStageable.Stage takes.
        /// </summary>
        IObservable<T> CreateExclusiveConnection<T>(
            Func<IExclusiveRepositoryConnection, IObservable<T>> operation,
            [CallerFilePath]string callerFilePath = null,
            [CallerLineNumber]int callerLineNumber = 0);

        IObservable<Unit> Shutdown();
        /// <summary>
        /// Publishing takes the target host, the current branch, the host-side repository and the
        /// account.
        /// </summary>
        IObservable<Unit> PublishToHost(
            IRepositoryHost host,
            IOldBranchModel currentBranch,
            GitHubRepository gitHubRepository,
            IAccount account);

        IObservable<IHeadModel> RefreshHead();
        IHeadModel Head { get; }

        IObservable<RepositorySettings> GetRepositorySettings(IRepositoryModel repository);
        IObservable<Unit> WorkingDirectoryUpdated { get; }
        /// <summary>
        /// Checkout takes a branch and yields a head model through an observable.
        /// </summary>
        IObservable<IHeadModel> Checkout(IBranchModel branch);
    }
}
