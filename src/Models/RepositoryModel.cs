/*
 * Models one repository, whether it exists as a clone on disk, a record from a host, or both, and
 * keeps those views in step. It is built from a cached record or from a host's repository, and
 * GetCachedRepositoryData writes it back out in the same record form. Update and
 * UpdateRepositoryHost merge in what another model or a host knows. Clone, PublishToHost and the
 * remote methods change the clone through git or the git client. Work run through
 * CreateConcurrentConnection or CreateExclusiveConnection opens the repository in OpenRepository
 * off the UI thread. Close then disposes it, reads the head again if it moved, and signals file
 * changes through WorkingDirectoryUpdated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.IO;
using GitHub.Models.Repositories;
using GitHub.Primitives;
using GitHub.ViewModels;
using NLog;
using ReactiveUI;

namespace GitHub.Models
{
    /// <summary>
    /// A repository as the program tracks it: its clone on disk, its copy on a host, or both. Git
    /// work on the clone runs through connections: concurrent ones for reads, and exclusive ones,
    /// queued one after another per repository, for changes.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class RepositoryModel : ReactiveObject, IRepositoryModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Supplies the git client, the operating system wrapper, and the services fetched with
        /// Get, such as the process executor, the repository factory and the operation queue.
        /// </summary>
        readonly IAppContext appContext;
        /// <summary>
        /// Close fires this after a connection reports that it changed files in the working
        /// directory; WorkingDirectoryUpdated exposes it read-only.
        /// </summary>
        readonly Subject<Unit> workingDirectoryUpdated = new Subject<Unit>();

        int? id;
        bool isLostOnDisk;
        string localWorkingDirectory;
        string localDotGitPath;
        UriString cloneUrl;
        /// <summary>
        /// httpsUrl and sshUrl hold only explicitly set values. The properties fall back to
        /// CloneUrl when its scheme fits, but GetCachedRepositoryData stores these raw fields, so a
        /// fallback is never persisted as if it had been set.
        /// </summary>
        UriString httpsUrl;
        UriString sshUrl;
        UriString upstreamCloneUrl;
        string owner;
        int? ownerId;
        string name;
        string description;
        Uri hostUri;
        bool isCollaborator;
        bool isCloning;
        bool isFork;
        bool isPrivate;
        bool isTutorial;
        bool hasDeployedGitIgnore;
        bool isSelected;
        IRepositoryHost repositoryHost;
        Uri webPageUrl;
        int cloningProgressValue;
        string cloningProgressText;
        string defaultBranch;
        string upstreamDefaultBranch;
        List<PullRequestModel> openPullRequests;
        string apiUrl;
        IHeadModel head;

        /// <summary>
        /// A repository as the cache (or the tutorial) describes it.
        /// </summary>
        public RepositoryModel(CachedRepository cachedRepository, IAppContext appContext)
            : this(appContext)
        {
            Ensure.ArgumentNotNull(cachedRepository, nameof(cachedRepository));

            // Paths compare without regard to case, so two spellings of one .git path count once.
            // A cached record without the list gives an empty set.
            AdditionalClones = new HashSet<string>(cachedRepository.AdditionalClones ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
            CloneUrl = cachedRepository.CloneUrl;
            HttpsUrl = cachedRepository.HttpsUrl;
            SshUrl = cachedRepository.SshUrl;
            UpstreamCloneUrl = cachedRepository.UpstreamCloneUrl;
            Description = cachedRepository.Description;
            HasDeployedGitIgnore = cachedRepository.HasDeployedGitIgnore;
            HostUri = cachedRepository.HostUri;
            Id = cachedRepository.Id;
            IsCollaborator = cachedRepository.IsCollaborator;
            IsLostOnDisk = cachedRepository.IsLostOnDisk;
            IsPrivate = cachedRepository.IsPrivate;
            IsFork = cachedRepository.IsFork;
            // A record with no tutorial flag reads as false.
            IsTutorial = cachedRepository.IsTutorial.GetValueOrDefault();
            LocalDotGitPath = cachedRepository.LocalDotGitPath;
            LocalWorkingDirectory = cachedRepository.LocalWorkingDirectory;
            Name = cachedRepository.Name;
            Owner = cachedRepository.Owner;
            OwnerId = cachedRepository.OwnerId;
            DefaultBranch = cachedRepository.DefaultBranch;
            UpstreamDefaultBranch = cachedRepository.UpstreamDefaultBranch;
            OpenPullRequests = cachedRepository.OpenPullRequests ?? new List<PullRequestModel>();
            ApiUrl = cachedRepository.ApiUrl;
            // This must come after Id and CloneUrl, because IsHosted reads Id and the address is
            // built from the clone URL. No host is set yet, so HostAddress comes from HostUri.
            WebPageUrl = IsHosted ? GetWebPageUrl(HostAddress, CloneUrl) : null;
        }

        /// <summary>
        /// A repository as its host describes it.
        /// </summary>
        public RepositoryModel(GitHubRepository repository, IRepositoryHost host, IAppContext appContext)
            : this(appContext)
        {
            Ensure.ArgumentNotNull(repository, nameof(repository));

            UpdateFromHost(repository);
            // The host may be null, in which case HostAddress falls back to the HostUri taken from
            // the repository. Unlike UpdateRepositoryHost, this leaves HostUri and WebPageUrl as
            // the host's repository gave them.
            RepositoryHost = host;
        }

        /// <summary>
        /// Starts with an empty set of additional clones and an empty pull request list, so every
        /// constructor, and any subclass, begins with non-null collections.
        /// </summary>
        protected RepositoryModel(IAppContext appContext)
        {
            Ensure.ArgumentNotNull(appContext, nameof(appContext));

            this.appContext = appContext;
            AdditionalClones = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            OpenPullRequests = new List<PullRequestModel>();
        }

        public HostAddress HostAddress
        {
            get
            {
                // The attached host's address wins over HostUri. With neither, the repository has
                // no known host and the result is null.
                if (RepositoryHost != null) return RepositoryHost.Address;
                return HostUri != null ? HostAddress.Create(HostUri) : null;
            }
        }

        public int? Id
        {
            get { return id; }
            set { this.RaiseAndSetIfChanged(ref id, value); }
        }

        public bool IsLostOnDisk
        {
            get { return isLostOnDisk; }
            set { this.RaiseAndSetIfChanged(ref isLostOnDisk, value); }
        }

        public string LocalWorkingDirectory
        {
            get { return localWorkingDirectory; }
            set { this.RaiseAndSetIfChanged(ref localWorkingDirectory, value); }
        }

        public string LocalDotGitPath
        {
            get { return localDotGitPath; }
            set { this.RaiseAndSetIfChanged(ref localDotGitPath, value); }
        }

        public UriString CloneUrl
        {
            get { return cloneUrl; }
            set { this.RaiseAndSetIfChanged(ref cloneUrl, value); }
        }

        public UriString HttpsUrl
        {
            // Falls back to CloneUrl when that is an HTTP(S) URL. Setting null brings the fallback
            // back, and FixUpCloneUrl relies on that.
            get { return httpsUrl ?? (CloneUrl != null && CloneUrl.IsHypertextTransferProtocol ? CloneUrl : null); }
            set { this.RaiseAndSetIfChanged(ref httpsUrl, value); }
        }

        public UriString SshUrl
        {
            // Same pattern as HttpsUrl, falling back to CloneUrl only when it is a valid SSH
            // address.
            get { return sshUrl ?? (CloneUrl != null && CloneUrl.IsValidSshAddress ? CloneUrl : null); }
            set { this.RaiseAndSetIfChanged(ref sshUrl, value); }
        }

        public UriString UpstreamCloneUrl
        {
            get { return upstreamCloneUrl; }
            set { this.RaiseAndSetIfChanged(ref upstreamCloneUrl, value); }
        }

        public bool HasRemote
        {
            get { return CloneUrl != null; }
        }

        /// <summary>
        /// True when the host has told us about the repository (it has the host's id).
        /// </summary>
        public bool IsHosted
        {
            get { return Id.HasValue; }
        }

        public bool HasLocal
        {
            // Only the recorded .git path counts here. The folder may be gone from disk, which is
            // what IsLostOnDisk records and what OpenRepository checks.
            get { return !string.IsNullOrEmpty(LocalDotGitPath); }
        }

        public string Owner
        {
            get { return owner; }
            set { this.RaiseAndSetIfChanged(ref owner, value); }
        }

        public int? OwnerId
        {
            get { return ownerId; }
            set { this.RaiseAndSetIfChanged(ref ownerId, value); }
        }

        public string OwnerWithSlash
        {
            // For example, owner "owner" gives "owner/", and a null or empty owner gives an empty
            // string.
            get { return string.IsNullOrEmpty(Owner) ? string.Empty : Owner + "/"; }
        }

        public string Name
        {
            get { return name; }
            set { this.RaiseAndSetIfChanged(ref name, value); }
        }

        public string NameWithOwner
        {
            // Without an owner this is just Name, which may itself be null.
            get { return string.IsNullOrEmpty(Owner) ? Name : Owner + "/" + Name; }
        }

        public string Description
        {
            get { return description; }
            set { this.RaiseAndSetIfChanged(ref description, value); }
        }

        public Uri HostUri
        {
            get { return hostUri; }
            set { this.RaiseAndSetIfChanged(ref hostUri, value); }
        }

        public bool IsCollaborator
        {
            get { return isCollaborator; }
            set { this.RaiseAndSetIfChanged(ref isCollaborator, value); }
        }

        public bool IsCloning
        {
            get { return isCloning; }
            set { this.RaiseAndSetIfChanged(ref isCloning, value); }
        }

        public bool IsFork
        {
            get { return isFork; }
            set { this.RaiseAndSetIfChanged(ref isFork, value); }
        }

        public bool IsPrivate
        {
            get { return isPrivate; }
            set { this.RaiseAndSetIfChanged(ref isPrivate, value); }
        }

        public bool IsTutorial
        {
            get { return isTutorial; }
            set { this.RaiseAndSetIfChanged(ref isTutorial, value); }
        }

        public bool HasDeployedGitIgnore
        {
            get { return hasDeployedGitIgnore; }
            set { this.RaiseAndSetIfChanged(ref hasDeployedGitIgnore, value); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { this.RaiseAndSetIfChanged(ref isSelected, value); }
        }

        public bool CanViewOnHost
        {
            // A hosted repository still cannot be viewed when no web page URL could be built, for
            // example when the clone URL lacks an owner.
            get { return IsHosted && WebPageUrl != null; }
        }

        public IRepositoryHost RepositoryHost
        {
            get { return repositoryHost; }
            // Only the constructors, Update, PublishToHost, RemoveHostInformation and
            // UpdateRepositoryHost change the host.
            private set { this.RaiseAndSetIfChanged(ref repositoryHost, value); }
        }

        /// <summary>
        /// The host of a remote that is on no host the program knows, or null.
        /// </summary>
        public string NonGitHubRemoteHost
        {
            get { return !IsHosted && CloneUrl != null ? CloneUrl.Host : null; }
        }

        /// <summary>
        /// Update adds other .git paths of the same repository here when this model already has a
        /// clone at a different path.
        /// </summary>
        public HashSet<string> AdditionalClones { get; private set; }

        public Uri WebPageUrl
        {
            get { return webPageUrl; }
            set { this.RaiseAndSetIfChanged(ref webPageUrl, value); }
        }

        public int CloningProgressValue
        {
            get { return cloningProgressValue; }
            // Only Clone writes the progress values; it resets them before git starts and updates
            // them from each progress report.
            private set { this.RaiseAndSetIfChanged(ref cloningProgressValue, value); }
        }

        public string CloningProgressText
        {
            get { return cloningProgressText; }
            private set { this.RaiseAndSetIfChanged(ref cloningProgressText, value); }
        }

        public string DefaultBranch
        {
            get { return defaultBranch; }
            set { this.RaiseAndSetIfChanged(ref defaultBranch, value); }
        }

        public string UpstreamDefaultBranch
        {
            get { return upstreamDefaultBranch; }
            set { this.RaiseAndSetIfChanged(ref upstreamDefaultBranch, value); }
        }

        public List<PullRequestModel> OpenPullRequests
        {
            get { return openPullRequests; }
            set { this.RaiseAndSetIfChanged(ref openPullRequests, value); }
        }

        public IGitClient GitClient
        {
            get { return appContext.GitClient; }
        }

        public string ApiUrl
        {
            get { return apiUrl; }
            set { this.RaiseAndSetIfChanged(ref apiUrl, value); }
        }

        /// <summary>
        /// The remote of the repository that a fork was made from (named after its owner, as
        /// SetRemoteUpstream adds it), or null when this is no fork.
        /// </summary>
        public string UpstreamRemoteName
        {
            // For example, a fork of a repository owned by "owner" has an upstream remote named
            // "owner".
            get { return UpstreamCloneUrl == null ? null : UpstreamCloneUrl.Owner; }
        }

        public IHeadModel Head
        {
            get { return head; }
            private set { this.RaiseAndSetIfChanged(ref head, value); }
        }

        public IObservable<Unit> WorkingDirectoryUpdated
        {
            get { return workingDirectoryUpdated; }
        }

        public IObservable<IDictionary<string, UriString>> Remotes
        {
            // Each read asks git again through the git client; nothing is cached in the model.
            get { return GitClient.GetRemotes(this); }
        }

        public IObservable<Exception> CheckForCorruption()
        {
            return GitClient.CheckForCorruption(this);
        }

        public IObservable<Unit> FixUpBadProxyConfig()
        {
            return GitClient.FixUpBadProxyConfig(this);
        }

        /// <summary>
        /// Takes in what another model of this repository knows: the host's data when that one
        /// is hosted, and its clone on disk when this one has none (or lost it).
        /// </summary>
        public IObservable<IRepositoryModel> Update(IRepositoryModel repositoryModel)
        {
            Ensure.ArgumentNotNull(repositoryModel, nameof(repositoryModel));

            // The merge is deferred, so it runs when the result is subscribed and runs again on
            // each subscription.
            return Observable.Defer(() =>
            {
                // Merging a model into itself changes nothing, so it returns at once without
                // touching the remotes.
                if (ReferenceEquals(repositoryModel, this))
                {
                    return Observable.Return<IRepositoryModel>(this);
                }

                // Host fields are copied as they are, nulls included. Two exceptions:
                // DefaultBranch keeps its current value when the other model has none, and
                // RepositoryHost only ever changes to a non-null host.
                if (repositoryModel.IsHosted)
                {
                    Id = repositoryModel.Id;
                    Owner = repositoryModel.Owner;
                    OwnerId = repositoryModel.OwnerId;
                    Name = repositoryModel.Name;
                    Description = repositoryModel.Description;
                    CloneUrl = repositoryModel.CloneUrl;
                    HttpsUrl = repositoryModel.HttpsUrl;
                    SshUrl = repositoryModel.SshUrl;
                    UpstreamCloneUrl = repositoryModel.UpstreamCloneUrl;
                    HostUri = repositoryModel.HostUri;
                    IsCollaborator = repositoryModel.IsCollaborator;
                    IsFork = repositoryModel.IsFork;
                    IsPrivate = repositoryModel.IsPrivate;
                    WebPageUrl = repositoryModel.WebPageUrl;
                    ApiUrl = repositoryModel.ApiUrl;
                    DefaultBranch = repositoryModel.DefaultBranch ?? DefaultBranch;
                    UpstreamDefaultBranch = repositoryModel.UpstreamDefaultBranch;
                    if (repositoryModel.RepositoryHost != null)
                    {
                        RepositoryHost = repositoryModel.RepositoryHost;
                    }
                }
                else if (CloneUrl == null)
                {
                    CloneUrl = repositoryModel.CloneUrl;
                }

                if (repositoryModel.HasLocal)
                {
                    // The other clone is adopted when this model has none or its own is lost. A
                    // different path, compared without case, is kept as an additional clone
                    // instead, and the same path changes nothing.
                    if (!HasLocal || IsLostOnDisk)
                    {
                        LocalDotGitPath = repositoryModel.LocalDotGitPath;
                        LocalWorkingDirectory = repositoryModel.LocalWorkingDirectory;
                        IsLostOnDisk = repositoryModel.IsLostOnDisk;
                    }
                    else if (!string.Equals(LocalDotGitPath, repositoryModel.LocalDotGitPath, StringComparison.OrdinalIgnoreCase))
                    {
                        AdditionalClones.Add(repositoryModel.LocalDotGitPath);
                    }
                    // Here only a missing default branch is filled. In the hosted branch above, by
                    // contrast, the other model's value wins.
                    DefaultBranch = DefaultBranch ?? repositoryModel.DefaultBranch;
                }

                // Once either model has deployed the .gitignore, the flag stays set.
                HasDeployedGitIgnore |= repositoryModel.HasDeployedGitIgnore;
                // Finishes by adding the upstream remote when this is a fork with a clone on disk.
                // A failure there is logged and swallowed, so the merge still yields this model.
                return AddUpstreamRemote().Select(_ => (IRepositoryModel)this);
            });
        }

        /// <summary>
        /// Clones the repository into a folder of its name under the base directory, checks out
        /// the branch (or the pull request's head as pr/number) when one is given, and tracks the
        /// progress in CloningProgressValue and CloningProgressText.
        /// </summary>
        public IObservable<Unit> Clone(string baseRepositoryDirectory, string branchToClone, string prRef)
        {
            Ensure.ArgumentNotNullOrEmptyString(baseRepositoryDirectory, nameof(baseRepositoryDirectory));

            return Observable.Defer(() =>
            {
                // Thrown inside the Defer, so callers receive it as an OnError when they
                // subscribe.
                if (CloneUrl == null)
                {
                    throw new InvalidOperationException("The repository has no URL to clone from.");
                }

                var os = appContext.OperatingSystem;
                // Uses Name, or the repository name from the clone URL when Name is null. For
                // example, base "C:\src" and name "project" give "C:\src\project".
                var directory = Path.Combine(baseRepositoryDirectory, Name ?? CloneUrl.RepositoryName);
                // A missing or empty folder is accepted. A folder in which GetFiles finds anything
                // at the top level is refused with a CloneException that carries the folder path.
                if (os.DirectoryExists(directory) && os.GetFiles(directory, "*", SearchOption.TopDirectoryOnly).Any())
                {
                    throw new CloneException(string.Format(CultureInfo.InvariantCulture, "The folder '{0}' already exists and is not empty.", directory), directory, null);
                }
                // Only the base folder is created here; git clone creates the repository folder
                // itself.
                os.CreateDirectory(baseRepositoryDirectory);

                var args = new CommandArguments();
                args.AddArg("clone");
                args.AddArg("--progress");
                if (!string.IsNullOrEmpty(branchToClone))
                {
                    args.AddArg("--branch");
                    args.AddArg(branchToClone);
                }
                // The URL and the path are quoted so that spaces keep each one a single argument.
                args.AddArg("\"{0}\"", (string)CloneUrl);
                args.AddArg("\"{0}\"", directory);

                var text = string.Format(CultureInfo.InvariantCulture, "Cloning {0}", NameWithOwner ?? Name);
                log.Info(CultureInfo.InvariantCulture, "{0} into '{1}'", text, directory);
                // Progress is reset before git starts, so values left over from an earlier clone
                // are not shown.
                CloningProgressValue = 0;
                CloningProgressText = text;

                // git runs from the base folder, and each progress report updates the two cloning
                // properties as it arrives.
                var clone = appContext.Get<IGitProcessExecutor>()
                    .ExecuteProgress(args.ToString(), text, baseRepositoryDirectory, 10)
                    .Do(progress =>
                    {
                        CloningProgressValue = progress.ProgressValue;
                        CloningProgressText = progress.ProgressText;
                    })
                    .AsCompletion()
                    .Catch<Unit, Exception>(ex => Observable.Throw<Unit>(
                        ex is ProcessException && !(ex is BadHTTPSKeyGitException) && !(ex is SslCertificateGitException)
                            ? new CloneException(ex.Message, directory, ex)
                            : ex))
                    .Do(_ =>
                    {
                        // Runs only after the git stream and the error mapping, so a failed clone
                        // never reaches this point and the model records no path for it.
                        LocalWorkingDirectory = directory;
                        LocalDotGitPath = Path.Combine(directory, ".git");
                        IsLostOnDisk = false;
                        // The new clone is only asked for its default branch when no host supplied
                        // one, and the repository handle is disposed straight after.
                        if (DefaultBranch == null)
                        {
                            using (var repository = appContext.Get<IRepositoryFactory>().CreateRepository(LocalDotGitPath))
                            {
                                DefaultBranch = RepositoryModelFactory.GetDefaultBranch(repository);
                            }
                        }
                    })
                    .ContinueAfter(AddUpstreamRemote);

                // Without a pull request, the clone and its upstream remote are the whole job.
                if (string.IsNullOrEmpty(prRef))
                {
                    return clone;
                }

                // For example, prRef "42" fetches the refspec "pull/42/head:pr/42" and then checks
                // out "pr/42".
                var prBranch = "pr/" + prRef;
                // The fetch runs on a concurrent connection and the checkout on an exclusive one.
                // The checkout therefore waits behind queued changes, and Close reads the moved
                // head again.
                return clone
                    .ContinueAfter(() => CreateConcurrentConnection(conn => conn.Fetch(false, string.Format(CultureInfo.InvariantCulture, "pull/{0}/head:{1}", prRef, prBranch))))
                    .ContinueAfter(() => CreateExclusiveConnection(conn => conn.CheckoutBranch(prBranch)).AsCompletion());
            });
        }

        /// <summary>
        /// Points origin at the other model's URL and takes in what it knows.
        /// </summary>
        public IObservable<IRepositoryModel> UpdateRemoteOrigin(IRepositoryModel repo)
        {
            Ensure.ArgumentNotNull(repo, nameof(repo));

            // Update runs only after origin has been changed. If setting the URL fails, nothing is
            // merged.
            return GitClient.SetRemoteOriginUrl(this, repo.CloneUrl)
                .ContinueAfter(() => Update(repo));
        }

        /// <summary>
        /// Reads the URL of origin again (after the settings changed it) as the clone URL.
        /// </summary>
        public IObservable<Unit> FixUpCloneUrl()
        {
            // Results are observed on the UI thread because the setters below raise change
            // notifications.
            return GitClient.GetRemoteOriginUrl(this)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(url =>
                {
                    // An empty or missing origin URL clears the clone URL.
                    var newUrl = string.IsNullOrEmpty(url) ? null : new UriString(url);
                    // The explicit HTTPS and SSH URLs are cleared together with the clone URL, so
                    // both fall back to the new one where its scheme fits. An unchanged URL leaves
                    // them alone.
                    if (newUrl != CloneUrl)
                    {
                        CloneUrl = newUrl;
                        HttpsUrl = null;
                        SshUrl = null;
                    }
                })
                .AsCompletion();
        }

        /// <summary>
        /// Adds the repository that this one is a fork of as a remote named after its owner.
        /// </summary>
        public IObservable<Unit> UpdateRemoteUpstream(string newUpstreamCloneUrl)
        {
            Ensure.ArgumentNotNullOrEmptyString(newUpstreamCloneUrl, nameof(newUpstreamCloneUrl));

            var url = new UriString(newUpstreamCloneUrl);
            // UpstreamCloneUrl is recorded only after git has added the remote, and it is set on
            // the UI thread.
            return CreateExclusiveConnection(conn => conn.SetRemoteUpstream(url))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(_ => UpstreamCloneUrl = url);
        }

        /// <summary>
        /// Gives the clone of a fork its upstream remote; a failure is logged and stops nothing.
        /// </summary>
        IObservable<Unit> AddUpstreamRemote()
        {
            // There is nothing to add without an upstream URL or without a clone present on disk.
            if (UpstreamCloneUrl == null || !HasLocal || IsLostOnDisk)
                return Observable.Return(Unit.Default);
            return UpdateRemoteUpstream(UpstreamCloneUrl).AsCompletion()
                .Catch<Unit, Exception>(ex =>
                {
                    log.Warn("Could not add the upstream remote", ex);
                    return Observable.Return(Unit.Default);
                });
        }

        /// <summary>
        /// Forgets what the host told us (after signing out); what the clone itself says stays.
        /// </summary>
        public void RemoveHostInformation()
        {
            // The name, owner, description, URLs, IsFork and local paths stay. Clearing Id makes
            // IsHosted false, so CanViewOnHost turns false and NonGitHubRemoteHost reports the
            // clone URL's host.
            Id = null;
            OwnerId = null;
            RepositoryHost = null;
            HostUri = null;
            ApiUrl = null;
            IsCollaborator = false;
            IsPrivate = false;
            OpenPullRequests = new List<PullRequestModel>();
        }

        public CachedRepository GetCachedRepositoryData()
        {
            // The raw HTTPS and SSH fields are stored rather than the CloneUrl fallbacks, so
            // loading the record derives the fallbacks again.
            var cached = new CachedRepository
            {
                CloneUrl = CloneUrl,
                HttpsUrl = httpsUrl,
                SshUrl = sshUrl,
                UpstreamCloneUrl = UpstreamCloneUrl,
                Description = Description,
                HasDeployedGitIgnore = HasDeployedGitIgnore,
                HostUri = HostUri,
                Id = Id,
                IsCollaborator = IsCollaborator,
                IsLostOnDisk = IsLostOnDisk,
                IsPrivate = IsPrivate,
                IsFork = IsFork,
                IsTutorial = IsTutorial,
                LocalDotGitPath = LocalDotGitPath,
                LocalWorkingDirectory = LocalWorkingDirectory,
                Name = Name,
                Owner = Owner,
                OwnerId = OwnerId,
                DefaultBranch = DefaultBranch,
                UpstreamDefaultBranch = UpstreamDefaultBranch,
                OpenPullRequests = OpenPullRequests,
                ApiUrl = ApiUrl
            };
            cached.AdditionalClones.AddRange(AdditionalClones);
            return cached;
        }

        public void UpdateRepositoryHost(IRepositoryHost host)
        {
            // The host is replaced even when it is null. HostUri and WebPageUrl are only filled
            // when missing: HostUri from the host's API address, and WebPageUrl from its web
            // address plus the clone URL.
            RepositoryHost = host;
            if (host != null)
            {
                HostUri = HostUri ?? host.Address.ApiUri;
                WebPageUrl = WebPageUrl ?? GetWebPageUrl(host.Address, CloneUrl);
            }
        }

        /// <summary>
        /// Runs the operation on a connection of its own, off the UI thread. A clone that is not
        /// on disk any more is a MissingRepositoryException.
        /// </summary>
        public IObservable<T> CreateConcurrentConnection<T>(
            Func<IConcurrentRepositoryConnection, IObservable<T>> operation,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0)
        {
            Ensure.ArgumentNotNull(operation, nameof(operation));

            // The Defer opens the repository at subscribe time on the task pool, so a missing
            // clone arrives as an OnError rather than being thrown from this call.
            return Observable.Defer(() =>
            {
                var repository = OpenRepository(callerFilePath, callerLineNumber);
                var connection = new ConcurrentRepositoryConnection(repository,
                    appContext.Get<IGitProcessExecutor>(),
                    appContext.Get<IGitLfsSmudgeTail>(),
                    appContext.OperatingSystem);
                // Finally disposes the repository and reports changes whether the operation
                // completes, fails or is unsubscribed.
                return operation(connection).Finally(() => Close(repository, connection));
            })
            .SubscribeOn(RxApp.TaskpoolScheduler);
        }

        /// <summary>
        /// Runs the operation on an exclusive connection once the exclusive operations asked for
        /// before it on this repository have ended. When it has moved HEAD the head is read again,
        /// and when it has changed files WorkingDirectoryUpdated fires.
        /// </summary>
        public IObservable<T> CreateExclusiveConnection<T>(
            Func<IExclusiveRepositoryConnection, IObservable<T>> operation,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0)
        {
            Ensure.ArgumentNotNull(operation, nameof(operation));

            // The queue is keyed by ExclusiveKey, so operations on one repository run one after
            // another while other repositories proceed. The outer Defer means nothing is queued
            // until the result is subscribed.
            return Observable.Defer(() => appContext.Get<IKeyedOperationQueue>().EnqueueObservableOperation(ExclusiveKey, () =>
                Observable.Defer(() =>
                {
                    var repository = OpenRepository(callerFilePath, callerLineNumber);
                    // Unlike the concurrent connection, the exclusive one also receives the usage
                    // tracker.
                    var connection = new ExclusiveRepositoryConnection(repository,
                        appContext.Get<IGitProcessExecutor>(),
                        appContext.Get<IGitLfsSmudgeTail>(),
                        appContext.OperatingSystem,
                        appContext.Get<IUsageTracker>());
                    return operation(connection).Finally(() => Close(repository, connection));
                })
                .SubscribeOn(RxApp.TaskpoolScheduler)));
        }

        /// <summary>
        /// Ends once the exclusive operations asked for so far have ended.
        /// </summary>
        public IObservable<Unit> Shutdown()
        {
            // Without a clone it ends at once.
            if (!HasLocal)
            {
                return Observable.Return(Unit.Default);
            }
            // Queues an empty operation under the same key. Since that key's operations run in
            // order, it ends once every exclusive operation queued before it has ended.
            return Observable.Defer(() => appContext.Get<IKeyedOperationQueue>()
                .EnqueueObservableOperation(ExclusiveKey, () => Observable.Return(Unit.Default)));
        }

        /// <summary>
        /// Creates the repository on the host in the account, makes it this clone's origin and
        /// pushes the current branch when it has commits.
        /// </summary>
        public IObservable<Unit> PublishToHost(
            IRepositoryHost host,
            IOldBranchModel currentBranch,
            GitHubRepository gitHubRepository,
            IAccount account)
        {
            Ensure.ArgumentNotNull(host, nameof(host));
            Ensure.ArgumentNotNull(gitHubRepository, nameof(gitHubRepository));
            Ensure.ArgumentNotNull(account, nameof(account));

            // The account's login, and whether the account is a user, are passed on to the API's
            // repository creation. The push at the end is skipped when no branch was given or the
            // head has no branch or tip commit, as in a repository with no commits. The branch
            // pushed is the one named by currentBranch.
            return host.ApiClient.CreateRepository(gitHubRepository, account.Login, account.IsUser)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(created =>
                {
                    // The model takes the created repository's data and the host on the UI thread
                    // before origin is pointed at the new clone URL.
                    UpdateFromHost(created);
                    RepositoryHost = host;
                    return GitClient.SetRemoteOriginUrl(this, created.CloneUrl);
                })
                .ContinueAfter(() => CreateConcurrentConnection(conn => conn.GetHead()))
                .SelectMany(head => currentBranch == null || head.HeadBranch == null || head.HeadBranch.Tip == null
                    ? Observable.Return(Unit.Default)
                    : GitClient.PushBranchToRemote(this, currentBranch.Name))
                .AsCompletion();
        }

        public IObservable<IHeadModel> RefreshHead()
        {
            // Read on a concurrent connection, so it does not wait for queued exclusive work; Head
            // is set on the UI thread.
            return CreateConcurrentConnection(conn => conn.GetHeadModel(this))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(newHead => Head = newHead);
        }

        public IObservable<RepositorySettings> GetRepositorySettings(IRepositoryModel repository)
        {
            // A null argument reads this repository's own settings.
            return GitClient.GetRepositorySettings(repository ?? this);
        }

        /// <summary>
        /// Checks the branch out (a remote branch as a new local branch that tracks it) and reads
        /// the head again.
        /// </summary>
        public IObservable<IHeadModel> Checkout(IBranchModel branch)
        {
            Ensure.ArgumentNotNull(branch, nameof(branch));

            // The head is read again only after the checkout has completed.
            return GitClient.CheckoutBranch(this, branch.Name)
                .ContinueAfter(RefreshHead);
        }

        public override string ToString()
        {
            return DebuggerDisplay;
        }

        string ExclusiveKey
        {
            // Models of the same clone share this key and therefore one queue. Models with neither
            // a clone nor a name all share the empty key.
            get { return LocalDotGitPath ?? NameWithOwner ?? string.Empty; }
        }

        string DebuggerDisplay
        {
            get
            {
                // For example, "owner/project (C:\src\project)", or the clone URL in parentheses
                // when there is no local folder.
                return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", NameWithOwner, LocalWorkingDirectory ?? (string)CloneUrl);
            }
        }

        void UpdateFromHost(GitHubRepository repository)
        {
            Id = repository.Id;
            Name = repository.Name;
            Owner = repository.Owner.Login;
            Description = repository.Description;
            CloneUrl = repository.CloneUrl;
            IsPrivate = repository.Private;
            IsFork = repository.Fork;
            // A repository with no parent clears the upstream URL and branch, which also makes
            // UpstreamRemoteName null.
            UpstreamCloneUrl = repository.Parent?.CloneUrl;
            UpstreamDefaultBranch = repository.Parent?.DefaultBranch;
            HostUri = repository.HostUri;
            // Without an HTML URL the web page is cleared, not kept.
            WebPageUrl = repository.HtmlUrl != null ? new Uri(repository.HtmlUrl) : null;
        }

        LibGit2Sharp.IRepository OpenRepository(string callerFilePath, int callerLineNumber)
        {
            // Both the recorded path and the folder on disk must exist. Otherwise the exception
            // names the working directory, or the .git path when there is no working directory.
            if (!HasLocal || !appContext.OperatingSystem.DirectoryExists(LocalDotGitPath))
            {
                throw new MissingRepositoryException(LocalWorkingDirectory ?? LocalDotGitPath);
            }

            // The caller's file name and line, filled in by the compiler attributes, show in the
            // log which call opened the connection.
            log.Debug(CultureInfo.InvariantCulture, "Connecting to '{0}' for {1}:{2}", LocalDotGitPath, Path.GetFileName(callerFilePath ?? ""), callerLineNumber);
            return appContext.Get<IRepositoryFactory>().CreateRepository(LocalDotGitPath);
        }

        void Close(LibGit2Sharp.IRepository repository, IConcurrentRepositoryConnection connection)
        {
            // The repository is disposed first, and then the flags the operation left on the
            // connection are read.
            repository.Dispose();
            if (connection.HeadUpdated)
            {
                // The head is read again in the background. A failure is only logged, since Close
                // has no caller to report to.
                RefreshHead().Subscribe(_ => { }, ex => log.Warn("Could not read the head after a change", ex));
            }
            if (connection.WorkingDirectoryUpdated)
            {
                // Fires on whichever thread the operation ended on.
                workingDirectoryUpdated.OnNext(Unit.Default);
            }
        }

        static Uri GetWebPageUrl(HostAddress hostAddress, UriString cloneUrl)
        {
            if (hostAddress == null || cloneUrl == null || string.IsNullOrEmpty(cloneUrl.Owner) || string.IsNullOrEmpty(cloneUrl.RepositoryName))
            {
                return null;
            }
            return hostAddress.WebUri.WithAbsolutePath(cloneUrl.Owner + "/" + cloneUrl.RepositoryName);
        }
    }
}
