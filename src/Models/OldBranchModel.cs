/*
 * Reactive view-model for one branch in a repository view. Settable flags (local presence, HEAD
 * and detached state, selection) and the remote canonical name feed derived observables, which
 * compute whether the branch can be published or unpublished, the publish button text, and a busy
 * flag. Three commands run git work through the repository view-model's git client: creating a
 * branch from this one, deleting the local and/or remote branch, and toggling publish state.
 * Results are moved onto the main thread scheduler before properties or the shared branch list
 * change. IsPublished is driven by RemoteCanonicalName through a constructor subscription.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.ViewModels;
using NLog;
using ReactiveUI;

namespace GitHub.Models
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class OldBranchModel : ReactiveObject, IOldBranchModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        readonly ObservableAsPropertyHelper<bool> canPublish;
        readonly ObservableAsPropertyHelper<bool> canUnPublish;
        readonly ObservableAsPropertyHelper<bool> isActionInProgress;
        readonly ObservableAsPropertyHelper<string> publishText;
        readonly IRepositoryViewModel repoVm;
        string branchNameToCreate;
        string canonicalName;
        bool hasLocal;
        bool isCreatingBranch;
        bool isHead;
        bool isDetachedHead;
        bool isPublished;
        bool isSelected;

        string remoteCanonicalName;

        public OldBranchModel(IRepositoryViewModel repoVm)
        {
            Ensure.ArgumentNotNull(repoVm, nameof(repoVm));

            this.repoVm = repoVm;

            // Publishing needs all three conditions: a local branch, not yet published, and not a
            // detached HEAD. For example, HasLocal=true, IsPublished=false, IsDetachedHead=false
            // gives true, and any one of them flipped gives false.
            canPublish = this.WhenAny(
                local => local.HasLocal,
                published => published.IsPublished,
                detached => detached.IsDetachedHead,
                (local, published, detached) => local.Value && !published.Value && !detached.Value)
                .ToProperty(this, x => x.CanPublish);
            // Unpublishing needs both a local branch and a published one.
            canUnPublish = this.WhenAny(x => x.HasLocal, y => y.IsPublished, (x, y) => x.Value && y.Value)
                .ToProperty(this, x => x.CanUnPublish);

            // This picks the guard that matches the current state. A published branch enables
            // toggling only if CanUnPublish is true, and an unpublished one only if CanPublish is
            // true.
            var canTogglePublish = this.WhenAny(
                x => x.IsPublished,
                y => y.CanPublish,
                z => z.CanUnPublish,
                (isPub, canPub, canUnPub) => isPub.Value ? canUnPub.Value : canPub.Value);

            // IsPublished is read when the command executes, not when it is created, so each run
            // chooses between deleting the remote branch and publishing.
            TogglePublishStateCommand = ReactiveCommand.CreateAsyncObservable(
                canTogglePublish,
                y => IsPublished ? DeleteRemoteBranch() : PublishBranch());
            // IsPublishing is a plain settable property, so it is set from this executing stream.
            TogglePublishStateCommand.IsExecuting.Subscribe(x => { IsPublishing = x; });

            // Delete has no can-execute guard, and it handles its own errors inside Delete().
            DeleteCommand = ReactiveCommand.CreateAsyncObservable(_ => Delete());

            CreateCommand = ReactiveCommand.CreateAsyncObservable(_ => Create());

            // Create failures reach the user through ThrownExceptions, because Create() has no
            // Catch of its own.
            CreateCommand.ThrownExceptions.Subscribe(ex => StandardUserErrors.ShowUserErrorMessage(
                ex, ErrorType.BranchCreateFailed));

            // Show progress when something is in flight (will fire false->true)
            // and when the last thing that was in flight ended (will fire true->false)
            isActionInProgress = DeleteCommand.IsExecuting.CombineLatest(
                TogglePublishStateCommand.IsExecuting,
                (x, y) => x || y)
                .ToProperty(this, x => x.IsActionInProgress);

            // WhenAny emits the current value on subscription, so IsPublished starts false while
            // RemoteCanonicalName is null. From then on it is true exactly when a remote name is
            // set.
            this.WhenAny(x => x.RemoteCanonicalName, x => x.Value != null)
                .Subscribe(x => { IsPublished = x; });

            // The text is "Unpublish" when published and "Publish" otherwise. The null initial
            // value is replaced by WhenAny's immediate first emission.
            publishText = this.WhenAny(
                x => x.IsPublished,
                x => (x.Value ? "Unpublish" : "Publish"))
                .ToProperty(this, x => x.PublishText, (string)null);

            // Deselecting the branch while it is in branch-creation mode leaves that mode.
            // Selecting it does nothing here.
            this.WhenAny(x => x.IsSelected, x => !x.Value && x.Sender.IsCreatingBranch)
                .Subscribe(_ => { IsCreatingBranch = false; });
        }

        public string BranchNameToCreate
        {
            get { return branchNameToCreate; }
            set { this.RaiseAndSetIfChanged(ref branchNameToCreate, value); }
        }

        public bool CanPublish { get { return canPublish.Value; } }

        public bool CanUnPublish { get { return canUnPublish.Value; } }

        public string CanonicalName
        {
            get { return canonicalName; }
            set { this.RaiseAndSetIfChanged(ref canonicalName, value); }
        }

        public ReactiveCommand<Unit> CreateCommand { get; private set; }

        public ReactiveCommand<Unit> DeleteCommand { get; private set; }

        public bool HasLocal
        {
            get { return hasLocal; }
            set { this.RaiseAndSetIfChanged(ref hasLocal, value); }
        }

        public bool IsActionInProgress { get { return isActionInProgress.Value; } }

        public bool IsCreatingBranch
        {
            get { return isCreatingBranch; }
            set { this.RaiseAndSetIfChanged(ref isCreatingBranch, value); }
        }

        public bool IsHead
        {
            get { return isHead; }
            set { this.RaiseAndSetIfChanged(ref isHead, value); }
        }

        public bool IsDetachedHead
        {
            get { return isDetachedHead; }
            set { this.RaiseAndSetIfChanged(ref isDetachedHead, value); }
        }

        public bool IsPlaceholder { get; set; }

        public bool IsPublished
        {
            get { return isPublished; }
            set { this.RaiseAndSetIfChanged(ref isPublished, value); }
        }

        public bool IsToBeCreated
        {
            get { return isToBeCreated; }
            set { this.RaiseAndSetIfChanged(ref isToBeCreated, value); }
        }

        public string Name
        {
            get { return name; }
            set { this.RaiseAndSetIfChanged(ref name, value); }
        }

        public string PublishText { get { return publishText.Value; } }

        public string RemoteCanonicalName
        {
            get { return remoteCanonicalName; }
            set { this.RaiseAndSetIfChanged(ref remoteCanonicalName, value); }
        }

        public IRepositoryModel Repository { get { return repoVm.Model; } }

        public ReactiveCommand<Unit> TogglePublishStateCommand { get; private set; }
        string name;
        public bool IsDefaultBranch { get { return isDefaultBranch; } set { this.RaiseAndSetIfChanged(ref isDefaultBranch, value); } }
        bool isDefaultBranch;
        public bool IsSelected { get { return isSelected; } set { this.RaiseAndSetIfChanged(ref isSelected, value); } }

        public IObservable<Unit> Create()
        {
            // BranchNameToCreate must be non-null. Spaces become hyphens, so "my new feature"
            // becomes "my-feature" style names like "my-new-feature".
            var newBranchName = BranchNameToCreate.Replace(' ', '-');
            // The new branch starts from this branch's CanonicalName. It is added to the shared
            // branch list on the main thread, because that list is UI-bound.
            return repoVm.GitClient.CreateBranch(repoVm, newBranchName, CanonicalName)
                .CatchMissingRepositoryAndThrowUserError()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(b => repoVm.Branches.Branches.Items.Add(b))
                .AsCompletion();
        }

        public IObservable<Unit> Delete()
        {
            // Defer makes HasLocal be checked on subscription rather than when Delete() is called.
            // The local branch is deleted first, then the remote one if published. Only after both
            // steps does this model leave the branch list, and any failure shows a
            // BranchDeleteFailed error instead.
            return Observable.Defer(() => HasLocal ? repoVm.GitClient.DeleteBranch(repoVm.Model, Name) : Observable.Return(Unit.Default))
                .ContinueAfter(() => IsPublished ? DeleteRemoteBranch() : Observable.Return(Unit.Default))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(_ => repoVm.Branches.Branches.Items.Remove(this))
                .Catch<Unit, Exception>(ex => StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.BranchDeleteFailed, repoVm.Model).AsCompletion())
                .AsCompletion();
        }

        public bool IsPublishing { get { return isPublishing; } set { this.RaiseAndSetIfChanged(ref isPublishing, value); } }
        bool isPublishing;

        IObservable<Unit> DeleteRemoteBranch()
        {
            var gitClient = repoVm.GitClient;
            var repository = repoVm.Model;

            // If the remote branch is already gone, the "origin" remote is pruned instead, so that
            // stale remote-tracking data is cleared.
            return gitClient.DeleteBranchFromRemote(repository, Name)
                .Catch<Unit, RemoteBranchDoesNotExistException>(e => gitClient.PruneRemote(repository, "origin")
                    .Catch<Unit, Exception>(ex => {
                        // A failed prune is ignored, so the flow still reaches the step that
                        // clears the published state.
                        return Observable.Return(Unit.Default);
                    }))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(_ => { IsPublished = false; RemoteCanonicalName = null; })
                .Catch<Unit, Exception>(ex =>
                {
                    // Other failures skip the preceding Do, so IsPublished and RemoteCanonicalName
                    // keep their values. The error is shown as BranchUnpublishFailed.
                    return StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.BranchUnpublishFailed, repoVm.Model).AsCompletion();
                });
        }

        IObservable<Unit> PublishBranch()
        {
            var gitClient = repoVm.GitClient;
            var repository = repoVm.Model;
            // After the push completes, IsPublished is set, the remote canonical name is fetched
            // and stored (which keeps IsPublished true through the constructor subscription), and
            // HEAD is refreshed.
            return gitClient.PushBranchToRemote(repository, Name)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(_ => { }, () => IsPublished = true)
                .ContinueAfter(() => gitClient.GetRemoteCanonicalName(this))
                .Do(remoteName => RemoteCanonicalName = remoteName)
                .SelectMany(_ =>
                {
                    // By default nothing extra happens when the refresh completes.
                    Action selectDefaultCommit = () => { };
                    // The selection is checked before the refresh. If no commit was selected, the
                    // first commit is selected once the refresh finishes.
                    if (repoVm.History.Commits.SelectedCommit == null)
                    {
                        selectDefaultCommit = () => repoVm.History.Commits.SelectFirstCommit();
                    }

                    return repoVm.RefreshHead().Do(x => { }, selectDefaultCommit);
                })
                .Catch<Unit, Exception>(ex =>
                {
                    // This catches a failure from any step of the chain, the push included, so the
                    // warning text may not match the step that failed.
                    log.Warn("Failed to get remote canonical name.", ex);
                    return StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.BranchPublishFailed, repoVm.Model).AsCompletion();
                });
        }

        /// <summary>
        /// CanonicalName and RemoteCanonicalName together show in the debugger whether and where
        /// the branch is published.
        /// </summary>
        internal string DebuggerDisplay
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "Branch - CanonicalName: {0}, RemoteCanonicalName: {1}",
                    CanonicalName, RemoteCanonicalName);
            }
        }
        bool isToBeCreated;
    }
}
