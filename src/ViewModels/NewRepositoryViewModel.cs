/*
 * Backs the dialog that creates a local repository and, optionally, publishes it to GitHub, plus a
 * popup that publishes an existing local repository. FullPath is recomputed from
 * BaseRepositoryPath and RepositoryName, and validation over those properties drives CanCreate.
 * Create checks for a local .git directory and a same-named GitHub repository, initialises the
 * repository, copies the suggested Git files, then either merges the local model into the
 * dashboard or creates the GitHub repository and merges both. Finish persists the push and private
 * choices for the next OnActivate. PushToGitHubViewModel reuses the GitHub path; SetUp must run
 * before Push, because DoPush and the post-merge hook read the stored repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;

using NLog;
using ReactiveUI;
using ReactiveUI.Xaml;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.IO;
using GitHub.Models;
using GitHub.UI;
using GitHub.Helpers;
using System.Net;

namespace GitHub.ViewModels
{
    /// <summary>
    /// With the NonShared creation policy, MEF builds a fresh instance for each import, so one
    /// dialog's name, path and progress state never carry over to another.
    /// </summary>
    [Export(typeof(NewRepositoryViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class NewRepositoryViewModel : ReactiveModalScreen
    {
        protected IAppContext AppContext { get; private set; }

        public ReactiveAsyncCommand ViewBilling { get; private set; }

        /// <summary>
        /// Mirrors IsValid, so CanCreate is false while any validation attribute or the
        /// IsRepositoryNameValid check fails.
        /// </summary>
        readonly ObservableAsPropertyHelper<bool> canCreate;
        SelectableCollectionView<IAccount> accounts;
        public SelectableCollectionView<IAccount> Accounts { get { return accounts; } set { this.RaiseAndSetIfChanged(ref accounts, value); } }

        string baseRepositoryPath;
        public string BaseRepositoryPath { get { return baseRepositoryPath; } set { this.RaiseAndSetIfChanged(ref baseRepositoryPath, value); } }

        public bool CanChangeNameAndPath { get; set; }

        public bool CanCreate { get { return canCreate.Value; } }

        /// <summary>
        /// Watches the nested path AppContext.CurrentHost.IsLoggedIn, so the value follows logins
        /// and logouts on the current host.
        /// </summary>
        readonly ObservableAsPropertyHelper<bool> canPushToGitHub;
        public bool CanPushToGitHub { get { return canPushToGitHub.Value; } }

        public bool IsEnterprise { get; private set; }

        [Import]
        public IDashboardViewModel Dashboard { get; set; }

        string description;
        public string Description { get { return description; } set { this.RaiseAndSetIfChanged(ref description, value); } }

        string fullPath;
        /// <summary>
        /// Only the constructor subscriptions and OnActivate set this value; validation requires a
        /// rooted directory path shorter than 200 characters.
        /// </summary>
        [Required(ErrorMessage = "Please enter a repository path")]
        [StringLength(200, ErrorMessage = "The path must be less than 200 characters")]
        [Validation.Directory(RequireRootedPath = true)]
        public string FullPath { get { return fullPath; } private set { this.RaiseAndSetIfChanged(ref fullPath, value); } }

        bool isCreateInProgress;
        public bool IsCreateInProgress
        {
            get { return isCreateInProgress; }
            set { this.RaiseAndSetIfChanged(ref isCreateInProgress, value); }
        }

        bool keepPrivate;
        public bool KeepPrivate { get { return keepPrivate; } set { this.RaiseAndSetIfChanged(ref keepPrivate, value); } }

        bool pushToGitHub;
        public bool PushToGitHub { get { return pushToGitHub; } set { this.RaiseAndSetIfChanged(ref pushToGitHub, value); } }

        public string PushToGitHubLabel { get; private set; }

        string repositoryName;
        /// <summary>
        /// RegularExpressionAttribute must match the whole value, so "my repo" fails on the space
        /// while "my-repo.v2" passes. With AllowBlanks and AllowNull, empty and null skip the
        /// method check and are left to Required.
        /// </summary>
        [Required(ErrorMessage = "Please enter a repository name")]
        [StringLength(100, ErrorMessage = "repository name must be less than 100 characters")]
        [RegularExpression("[0-9A-Za-z_\\-\\.]+", ErrorMessage = "repository name cannot have special characters")]
        [ValidatesViaMethod(ErrorMessage = "repository already exists", AllowBlanks = true, AllowNull = true)]
        public string RepositoryName { get { return repositoryName; } set { this.RaiseAndSetIfChanged(ref repositoryName, value); } }

        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly IWindows windows;
        readonly IOperatingSystem operatingSystem;
        readonly IUserSettings settings;

        [ImportingConstructor]
        public NewRepositoryViewModel(IAppContext appContext) : base(appContext)
        {
            Ensure.ArgumentNotNull(appContext, "appContext");

            AppContext = appContext;
            operatingSystem = AppContext.Get<IOperatingSystem>();
            settings = AppContext.Get<IUserSettings>();
            windows = AppContext.Get<IWindows>();

            IsEnterprise = AppContext.IsEnterprise;
            // The leading underscore marks the following letter as the WPF access key for the
            // label.
            PushToGitHubLabel = String.Format(CultureInfo.InvariantCulture, "_Push to {0}", AppContext.IsEnterprise ? "github:enterprise" : "github");

            // This subscription is registered before BaseRepositoryPath is assigned below, so that
            // assignment already computes FullPath; the initial null is filtered out. For example,
            // base "C:\Repos\" with no name gives "C:\Repos\".
            this.WhenAny(x => x.BaseRepositoryPath, x => x.Value)
                .WhereNotNull()
                .Subscribe(path =>
                {
                    FullPath = Path.Combine(path, RepositoryName ?? String.Empty);
                });
            BaseRepositoryPath = settings.BaseRepositoryDirectory.EnsureEndsWith(Path.DirectorySeparatorChar);
            CanChangeNameAndPath = true;
            // Because of WhereNotNull, setting RepositoryName to null (as Finish does) leaves
            // FullPath unchanged. For example, base "C:\Repos\" and name "demo" give
            // "C:\Repos\demo".
            this.WhenAny(x => x.RepositoryName, x => x.Value)
                .WhereNotNull()
                .Subscribe(repoName =>
                {
                    FullPath = Path.Combine(BaseRepositoryPath, repoName ?? String.Empty);
                });

            canCreate = this.WhenAny(x => x.IsValid, x => x.Value)
                .ToProperty(this, x => x.CanCreate);
            canPushToGitHub = this.WhenAny(x => x.AppContext.CurrentHost.IsLoggedIn, x => x.Value)
                .ToProperty(this, x => x.CanPushToGitHub);

            // The billing page is opened through an async command, so the browser launch runs off
            // the calling thread.
            ViewBilling = new ReactiveAsyncCommand();
            ViewBilling.RegisterAsyncAction(x => ViewBillingInfo());
        }

        /// <summary>
        /// Critical exceptions are rethrown; any other exception from CreateImpl is logged, clears
        /// the progress flag and is shown to the user. Failures of the GitHub request arrive later,
        /// in CreateOnGitHub's error handler, not here.
        /// </summary>
        public void Create()
        {
            try
            {
                CreateImpl();
            }
            catch (Exception ex)
            {
                if (ex.IsCriticalException())
                    throw;

                log.ErrorException(String.Format(CultureInfo.InvariantCulture, "Error creating a repo '{0}'", FullPath), ex);
                IsCreateInProgress = false;
                StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.RepoCreationFailed);
            }
        }

        /// <summary>
        /// Both collision checks return before IsCreateInProgress is set, so those early exits
        /// leave no progress state to undo.
        /// </summary>
        void CreateImpl()
        {
            if (IsAlreadyRepoAtPath())
            {
                log.Warn(CultureInfo.InvariantCulture, "Found an existing repo at {0}", FullPath ?? "");
                StandardUserErrors.ShowUserThatRepoAlreadyExists(RepositoryName, FullPath);
                return;
            }

            var existingRepositoryWithSameNameAndOwner = FindGitHubRepositoryWithName(RepositoryName);
            if (existingRepositoryWithSameNameAndOwner != null)
            {
                log.Warn("Found an existing repo: {0}", existingRepositoryWithSameNameAndOwner);
                StandardUserErrors.ShowUserThatRepoAlreadyExistsOnGitHub(existingRepositoryWithSameNameAndOwner, Accounts.SelectedItem, AppContext);
                return;
            }

            IsCreateInProgress = true;

            string localRepositoryPath;
            try
            {
                log.Info(CultureInfo.InvariantCulture, "Creating and initializing new local repository here '{0}'", FullPath);
                // Init returns the repository path that is then used to load the local model; if
                // Init fails, the user gets an error that points them to the shell.
                localRepositoryPath = AppContext.GitClient.Init(FullPath);
            }
            catch (Exception ex)
            {
                if (ex.IsCriticalException())
                    throw;

                StandardUserErrors.ShowUserErrorThatRequiresOpeningShellToDebug(ex, ErrorType.RepoCreationFailed, FullPath);
                IsCreateInProgress = false;
                return;
            }

            NonGitHubRepositoryModel localRepositoryModel = null;
            localRepositoryModel = AppContext.GetLocalRepository(localRepositoryPath, null);
            log.Info(CultureInfo.InvariantCulture, "Succeeded: '{0}'", localRepositoryPath);

            // The suggested files are copied before any push or merge, so they are already in the
            // working directory.
            DeployGitIgnore(localRepositoryModel);

            // When pushing, Finish is called from CreateOnGitHub's callbacks after the request
            // ends; otherwise the local model is merged and the dialog finishes at once.
            if (PushToGitHub)
                CreateOnGitHub(localRepositoryModel);
            else
            {
                Dashboard.Accounts.RepoGroup.Merge(localRepositoryModel);
                Finish();
            }
        }

        protected IObservable<Unit> CreateOnGitHub(NonGitHubRepositoryModel localRepositoryModel)
        {
            log.Info(CultureInfo.InvariantCulture, "Creating on {0} in account '{1}'",
                        "github.com", Accounts.SelectedItem.Name);

            // When the selected account is the signed-in user, no login is passed; when another
            // account is selected, its name is passed so the repository is created under that
            // account.
            var userLogin = Accounts.SelectedItem.Name == AppContext.CurrentHost.User.Login ?
                            null : Accounts.SelectedItem.Name;

            var toCreateRepository = new GitHubRepository()
            {
                Name = RepositoryName,
                Description = Description,
                Private = KeepPrivate,
                HasIssues = true,
                HasWiki = true,
                HasDownloads = true
            };

            var repositoryObs = AppContext.GitHubClient.CreateRepository(toCreateRepository, userLogin);
            // Only a 201 Created status counts as success. Any other status is logged with the
            // response body and shown as an error. Finish runs after success, after a failed
            // status and after an exception alike.
            repositoryObs.Subscribe(res =>
            {
                if (res.StatusCode == HttpStatusCode.Created)
                {
                    MergeCreatedGitHubRepo(res.Data, localRepositoryModel);
                }
                else
                {
                    log.Error("Failed to create repo on '{0}': '{1}'. Response: {2}",
                                "github.com", localRepositoryModel.LocalDotGitPath, res.Content);
                    StandardUserErrors.ShowUserErrorMessage(new InvalidOperationException("StatusCode: " + res.StatusCode), ErrorType.RepoCreationOnGitHubFailed);
                }
                Finish();
            },
            ex =>
            {
                StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.RepoCreationOnGitHubFailed);
                Finish();
            });

            // Returned as Unit so that callers such as the Push command can watch for completion
            // without handling the response.
            return repositoryObs.SelectUnit();
        }

        /// <summary>
        /// The owner returned by GitHub is copied onto the local model, and origin is pointed at
        /// the new repository. The GitHub repository is merged only from the callback of the local
        /// merge, and the final hook then runs from that second merge.
        /// </summary>
        private void MergeCreatedGitHubRepo(GitHubRepository githubRepository, NonGitHubRepositoryModel localRepositoryModel)
        {
            localRepositoryModel.Owner = githubRepository.Owner.Login;
            localRepositoryModel.UpdateRemoteOrigin(githubRepository);

            Dashboard.Accounts.RepoGroup.Merge(localRepositoryModel, () =>
            {
                Dashboard.Accounts.RepoGroup.Merge(githubRepository, OnAfterGithubRepositoryMerge);
            });
        }

        /// <summary>
        /// Base behaviour only refilters the dashboard list; the override in PushToGitHubViewModel
        /// selects the new repository first.
        /// </summary>
        protected virtual void OnAfterGithubRepositoryMerge()
        {
            Dashboard.Accounts.ReFilterRepos();
        }

        /// <summary>
        /// The local check looks at the current FullPath, not at value; value is used only for the
        /// GitHub lookup. The result is false if either finds a clash.
        /// </summary>
        public bool IsRepositoryNameValid(string value)
        {
            return !IsAlreadyRepoAtPath() && FindGitHubRepositoryWithName(value) == null;
        }

        /// <summary>
        /// The base directory is created first so that the browse dialog can start inside it. A
        /// cancelled browse returns null and keeps the old path.
        /// </summary>
        public void OpenPath()
        {
            var localBaseRepositoryPath = BaseRepositoryPath;

            if (!String.IsNullOrEmpty(localBaseRepositoryPath))
                operatingSystem.CreateDirectory(localBaseRepositoryPath);

            string chosenDirectory = windows.BrowseForFolder(localBaseRepositoryPath, "Select Base Folder") ?? localBaseRepositoryPath;
            try
            {
                // Setting this runs the FullPath subscription, so an exception from recomputing
                // the path surfaces here, where it is logged instead of propagated.
                BaseRepositoryPath = chosenDirectory;
            }
            catch (Exception ex)
            {
                if (ex.IsCriticalException())
                    throw;
                log.ErrorException(String.Format(CultureInfo.InvariantCulture,
                                                 "Failed to set base repository path.{0}" +
                                                 "localBaseRepositoryPath = {1}{0}" +
                                                 "BaseRepositoryPath = {2}{0}" +
                                                 "Chosen directory = {3}",
                                                 Environment.NewLine,
                                                 localBaseRepositoryPath.DebugRepresentation(),
                                                 BaseRepositoryPath.DebugRepresentation(),
                                                 chosenDirectory.DebugRepresentation()),
                                   ex);
            }
        }

        /// <summary>
        /// Nothing opens when no account is selected.
        /// </summary>
        public void ViewBillingInfo()
        {
            if (Accounts.SelectedItem == null)
                return;

            AppContext.Get<IBrowser>().OpenUrl(GitHubUrls.Billing(Accounts.SelectedItem));
        }

        /// <summary>
        /// When logged in, the last push and private choices are restored from settings, FullPath
        /// is recomputed and the account list is built without local items. When logged out,
        /// pushing and private are forced off and Accounts is cleared, which turns off GitHub
        /// collision checks. Validate runs last, so CanCreate reflects the new values.
        /// </summary>
        protected override void OnActivate()
        {
            if (AppContext.CurrentHost.IsLoggedIn)
            {
                PushToGitHub = settings.PushNewReposToGitHub;
                KeepPrivate = settings.CreateNewReposAsPrivate;
                FullPath = Path.Combine(BaseRepositoryPath, RepositoryName ?? String.Empty);
                Accounts = new SelectableCollectionView<IAccount>(Dashboard.Accounts.Items, (p) => !p.IsLocalItem);
            }
            else
            {
                PushToGitHub = false;
                KeepPrivate = false;
                Accounts = null;
            }

            Validate();
        }

        /// <summary>
        /// The saved choices are what the next OnActivate restores. FullPath is not reset here
        /// because of the null filter on RepositoryName, but OnActivate recomputes it.
        /// </summary>
        protected virtual void Finish()
        {
            RepositoryName = null;
            Description = null;

            settings.PushNewReposToGitHub = PushToGitHub;
            settings.CreateNewReposAsPrivate = KeepPrivate;

            IsCreateInProgress = false;
            TryClose(false);
        }

        bool IsAlreadyRepoAtPath()
        {
            return AppContext.OperatingSystem.ContainsGitDirectory(FullPath);
        }

        /// <summary>
        /// Returns null when not pushing, when there is no account list or when no account is
        /// selected, so a same-named GitHub repository blocks creation only when a push will
        /// happen.
        /// </summary>
        protected IRepositoryModel FindGitHubRepositoryWithName(string name)
        {
            if (!PushToGitHub)
                return null;
            
            if (Accounts == null || !Accounts.IsItemSelected)
                return null;

            return Dashboard.Accounts.FindRepositoryByNameAndOwner(name, Accounts.SelectedItem.Name);
        }

        /// <summary>
        /// Each suggested file in Portable Git's etc directory is copied into the new working
        /// directory under its dotted name. An IOException on one file is logged at info level and
        /// the other file is still tried; other exception types reach Create's handler.
        /// </summary>
        void DeployGitIgnore(IRepositoryModel model)
        {
            var pgit = AppContext.Get<GitHub.PortableGit.Helpers.IPortableGitManager>();
            var cd = pgit.EtcDirectoryPath;
            var mapping = new[] {
                Tuple.Create("gitattributes.suggested", ".gitattributes"),
                Tuple.Create("gitignore.suggested", ".gitignore")
            };
            foreach (var tup in mapping) {
                try {
                    operatingSystem.GetFile(Path.Combine(cd, tup.Item1)).CopyTo(Path.Combine(model.LocalWorkingDirectory, tup.Item2), false);
                } catch (IOException ex) {
                    log.InfoException("Failed copying file " + tup.Item1, ex);
                }
            }
        }
    }

    /// <summary>
    /// Publishes an already existing local repository from a popup. It keeps the base validation
    /// and GitHub creation, but Finish only hides the popup instead of saving settings and closing
    /// a dialog.
    /// </summary>
    [Export(typeof(IPushToGitHubViewModel))]
    public class PushToGitHubViewModel : NewRepositoryViewModel, IPushToGitHubViewModel
    {
        bool isPopupVisible;
        public bool IsPopupVisible
        {
            get { return isPopupVisible; }
            set { this.RaiseAndSetIfChanged(ref isPopupVisible, value); }
        }

        readonly IAppContext appContext;

        [ImportingConstructor]
        public PushToGitHubViewModel(IAppContext appContext) : base(appContext)
        {
            Ensure.ArgumentNotNull(appContext, "appContext");

            this.appContext = appContext;

            PushToGitHubTitle = String.Format(CultureInfo.InvariantCulture, "push to {0}", appContext.IsEnterprise ? appContext.GitHubHost : "github");
            PushToGitHubTooltip = String.Format(CultureInfo.InvariantCulture, "push this repository to {0}", appContext.GitHubHost);

            // The error handler is empty; request failures are already shown by CreateOnGitHub's
            // error callback.
            Push = new ReactiveAsyncCommand();
            Push.RegisterAsyncObservable(x => DoPush(), ex => {})
                .Subscribe();
        }

        public string PushToGitHubTitle { get; private set; }
        public string PushToGitHubTooltip { get; private set; }
        public ReactiveAsyncCommand Push { get; set; }

        /// <summary>
        /// Only the GitHub collision is checked, because the local repository already exists. The
        /// stored repository's model is passed to CreateOnGitHub, so SetUp must have run first.
        /// </summary>
        IObservable<Unit> DoPush()
        {
            var existingRepositoryWithSameNameAndOwner = FindGitHubRepositoryWithName(RepositoryName);
            if (existingRepositoryWithSameNameAndOwner != null)
            {
                log.Warn("Found an existing repo: {0}", existingRepositoryWithSameNameAndOwner);
                StandardUserErrors.ShowUserThatRepoAlreadyExistsOnGitHub(existingRepositoryWithSameNameAndOwner, Accounts.SelectedItem, appContext);
                return Observable.Empty<Unit>();
            }

            IsCreateInProgress = true;
            return CreateOnGitHub(repo.Model as NonGitHubRepositoryModel);
        }

        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        IRepositoryViewModel repo;

        /// <summary>
        /// repo.Model is the object whose Owner was set during the merge, and its NameWithOwner is
        /// looked up in the secondary index. The freshly merged GitHub model is selected and shown
        /// before the base refilter. If the entry is missing, an exception is thrown and nothing is
        /// selected.
        /// </summary>
        protected override void OnAfterGithubRepositoryMerge()
        {
            var repoGroup = Dashboard.Accounts.RepoGroup;

            var model = repo.Model;

            GitHubRepositoryModel newRepositoryModel;
            if (!repoGroup.Repos.SecondaryIndex.TryGetValue(model.NameWithOwner, out newRepositoryModel))
            {
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "After merging, could not find a repository in the Secondary Index matching '{0}' for repo with local working dir: '{1}' and clone URL '{2}'", model.NameWithOwner, model.LocalWorkingDirectory, model.CloneUrl));
            }

            repoGroup.SelectedItem = newRepositoryModel;
            Dashboard.ShowRepository();

            base.OnAfterGithubRepositoryMerge();
        }

        /// <summary>
        /// Unlike the base version, this keeps the name, saves no settings and does not close
        /// anything; it only clears the progress flag and hides the popup.
        /// </summary>
        protected override void Finish()
        {
            IsCreateInProgress = false;
            IsPopupVisible = false;
        }

        /// <summary>
        /// The popup is hidden and the progress flag cleared before the base cancellation runs.
        /// </summary>
        public override void Cancel()
        {
            Finish();
            base.Cancel();
        }

        /// <summary>
        /// OnActivate loads the accounts and saved settings. PushToGitHub is then forced to true,
        /// overriding the saved choice, so GitHub name collisions are checked and validated.
        /// </summary>
        public void SetUp(IRepositoryViewModel repositoryViewModel)
        {
            repo = repositoryViewModel;
            OnActivate();
            PushToGitHub = true;

            RepositoryName = repo.Model.Name;

            // Update the repository name whenever the popup is opened
            this.WhenAny(x => x.IsPopupVisible, x => x.Value)
                .Where(x => x)
                .Subscribe(_ =>
                {
                    RepositoryName = repo.Model.Name;
                });
        }
    }
}
