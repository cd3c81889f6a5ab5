/*
 * Backs a popup for creating a branch and checking it out. The user's typed name is passed through
 * GetSafeReferenceName into NewBranchName, and the source branch comes from an embedded branch
 * selection. Both values feed validators, and the validators decide whether Create can run. Create
 * makes the branch, checks it out, then runs Cancel, which closes the popup and resets the typed
 * name and the selection. Each time the popup becomes visible while the view model is active, the
 * branch list is refreshed and the default branch is selected.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using Akavache;
using ReactiveUI;
using GitHub.Models;
using GitHub.Services;
using GitHub.Helpers;
using GitHub.Validation;
using GitHub.Extensions;
using static GitHub.Helpers.GitClient;
using System.Reactive.Subjects;
using NLog;
using LibGit2Sharp;

namespace GitHub.ViewModels
{
    public class CreateBranchPopupViewModel : ReactiveObject, ICreateBranchPopupViewModel
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        IRepositoryModel repository;
        bool isPopupVisible;
        IBranchSelectionViewModel branchSelection;
        readonly ObservableAsPropertyHelper<IBranchModel> fromBranch;
        ReactivePropertyValidator fromBranchValidator;
        ReactiveCommand<Unit> create;
        ReactiveCommand<Unit> cancel;
        string newBranchNameImmediate;
        readonly ObservableAsPropertyHelper<bool> showBranchNameSanitizedWarning;
        readonly ObservableAsPropertyHelper<bool> isCreatingBranch;
        readonly ObservableAsPropertyHelper<string> newBranchName;
        ReactivePropertyValidator newBranchNameValidator;

        public CreateBranchPopupViewModel(IRepositoryModel repository, IGitClient gitClient, IObservable<bool> prerequisitesAvailable)
        {
            // Must exist before WhenActivated below, which only runs its subscriptions while this
            // activator is active.
            Activator = new ViewModelActivator();

            Repository = repository;

            // RefreshWhenShown is off because refreshing is driven by the popup-visibility
            // subscription in WhenActivated.
            BranchSelection = new BranchSelectionViewModel(repository, prerequisitesAvailable)
            {
                DefaultSelection = ViewModels.BranchSelection.Head,
                RefreshWhenShown = false,
                AllowSelectingDetachedHead = true,
                AllowSelectingHead = true
            };

            // A null typed name becomes "" rather than being passed to GetSafeReferenceName.
            newBranchName = this.WhenAny(x => x.NewBranchNameImmediate, x => x.Value)
                .Select(x => x == null ? "" : GetSafeReferenceName(x))
                .ToProperty(this, x => x.NewBranchName);

            fromBranch = this.WhenAny(x => x.BranchSelection.SelectedBranch, x => x.Value)
                .ToProperty(this, x => x.FromBranch);

            // True only when the converted name differs from the typed text and the name has a
            // validation result that passed. The null check covers the time before any result
            // exists.
            showBranchNameSanitizedWarning = this.WhenAny(
                x => x.NewBranchNameImmediate,
                y => y.NewBranchName,
                z => z.NewBranchNameValidator.ValidationResult,
                (x, y, z) => x.Value != y.Value && z.Value != null && z.Value.IsValid
            ).ToProperty(this, x => x.ShowBranchNameSanitizedWarning, initialValue: false);

            // The async check returns true when the branch already exists, and true here marks the
            // name invalid. An empty name passes this rule, but createCanExecute still rejects
            // blank names.
            NewBranchNameValidator = ReactivePropertyValidator.For(this, x => x.NewBranchName)
                .IfTrueAsync(name => {
                    if (string.IsNullOrEmpty(name))
                    {
                        return Observable.Return(false);
                    }

                    // Looking the branch up with GetBranch decides the result: a found branch
                    // means a clash, BranchDoesNotExistException means the name is free. Any other
                    // error is logged and treated as free, so the check does not block creation.
                    return gitClient.GetBranch(Repository, null, name)
                        .Select(_ => true)
                        .Catch<bool, BranchDoesNotExistException>(_ => Observable.Return(false))
                        .Catch<bool, Exception>(ex =>
                        {
                            log.Warn("Could not load branch for validation", ex);
                            return Observable.Return(false);
                        });
                }, "There's already a branch by that name");

            FromBranchValidator = ReactivePropertyValidator.For(this, x => x.FromBranch)
                .IfNull("Must select a branch");

            // Create is enabled only when the converted name is non-blank and both validators
            // report valid.
            var createCanExecute = this.WhenAny(
                x => x.NewBranchName,
                y => y.NewBranchNameValidator.ValidationResult,
                x => x.FromBranchValidator.ValidationResult,
                (x, y, z) => !string.IsNullOrWhiteSpace(x.Value) && y.Value.IsValid && z.Value.IsValid
            );

            Create = ReactiveCommand.CreateAsyncObservable(createCanExecute, _ => CreateImpl());
            isCreatingBranch = Create.IsExecuting.ToProperty(this, x => x.IsCreatingBranch, false);

            // Hides the popup and clears the typed name, then cancels the branch selection and
            // restores its default choice. CreateImpl also runs this command after a successful
            // checkout.
            Cancel = ReactiveCommand.CreateAsyncObservable(_ => {
                IsPopupVisible = false;
                NewBranchNameImmediate = "";
                return BranchSelection.Cancel.ExecuteAsync().ContinueAfter(BranchSelection.SelectDefault);
            });

            // Switch drops a reset that is still pending when the popup is shown again, so only
            // the latest reset completes.
            this.WhenActivated(d =>
            {
                d(this.WhenAny(x => x.IsPopupVisible, x => x.Value)
                    .Where(x => x)
                    .Select(_ =>
                    {
                        return ResetBranchSelection();
                    })
                    .Switch()
                    .Subscribe());
            });
        }

        /// <summary>
        /// Waits for the first moment RefreshBranches can execute, refreshes once, then reselects
        /// the default branch.
        /// </summary>
        IObservable<Unit> ResetBranchSelection()
        {
            return BranchSelection.RefreshBranches.CanExecuteObservable
                .Where(x => x)
                .Take(1)
                .SelectMany(x => {
                    return BranchSelection.RefreshBranches
                        .ExecuteAsync()
                        .ContinueAfter(BranchSelection.SelectDefault);
                });
        }

        /// <summary>
        /// Defer makes NewBranchName and FromBranch be read when Create runs, not when the command
        /// is built.
        /// </summary>
        IObservable<Unit> CreateImpl()
        {
            return Observable.Defer(() => {
                // MissingRepositoryException is caught before Exception because the general
                // handler would otherwise swallow it under the wrong error type. Either creation
                // failure ends with Empty, so no checkout is tried.
                return repository.CreateConcurrentConnection(conn =>
                        conn.CreateBranch(NewBranchName, FromBranch.Name)
                            .Select(b => new BranchModel(b, repository.UpstreamRemoteName, false)))
                    .Catch<BranchModel, MissingRepositoryException>(ex => {
                        StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.RepoCreationFailed);
                        return Observable.Empty<BranchModel>();
                    })
                    .Catch<BranchModel, Exception>(ex => {
                        StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.BranchCreateFailed);
                        return Observable.Empty<BranchModel>();
                    })
                    .SelectMany(branch => repository.Checkout(branch)
                        .ObserveOn(RxApp.MainThreadScheduler)
                        .SelectMany(_ => Cancel.ExecuteAsync()))
                    .Catch<Unit, Exception>(ex => {
                        StandardUserErrors.ShowUserErrorMessage(ex, ErrorType.BranchCheckoutFailed);
                        return Observable.Empty<Unit>();
                    })
                    .AsCompletion();
            });
        }

        /// <inheritdoc/>
        public IRepositoryModel Repository
        {
            get { return repository; }
            private set { this.RaiseAndSetIfChanged(ref repository, value); }
        }

        /// <inheritdoc/>
        public bool IsPopupVisible
        {
            get { return isPopupVisible; }
            set { this.RaiseAndSetIfChanged(ref isPopupVisible, value); }
        }

        /// <inheritdoc/>
        public IBranchSelectionViewModel BranchSelection
        {
            get { return branchSelection; }
            private set { this.RaiseAndSetIfChanged(ref branchSelection, value); }
        }

        /// <inheritdoc/>
        public IBranchModel FromBranch
        {
            get { return fromBranch.Value; }
        }

        /// <inheritdoc/>
        public ReactivePropertyValidator FromBranchValidator
        {
            get { return fromBranchValidator; }
            private set { this.RaiseAndSetIfChanged(ref fromBranchValidator, value); }
        }

        /// <inheritdoc/>
        public ReactiveCommand<Unit> Create
        {
            get { return create; }
            private set { this.RaiseAndSetIfChanged(ref create, value); }
        }

        /// <inheritdoc/>
        public ReactiveCommand<Unit> Cancel
        {
            get { return cancel; }
            private set { this.RaiseAndSetIfChanged(ref cancel, value); }
        }

        /// <inheritdoc/>
        public string NewBranchNameImmediate
        {
            get { return newBranchNameImmediate; }
            set { this.RaiseAndSetIfChanged(ref newBranchNameImmediate, value); }
        }

        /// <inheritdoc/>
        public bool ShowBranchNameSanitizedWarning
        {
            get { return showBranchNameSanitizedWarning.Value; }
        }

        /// <inheritdoc/>
        public bool IsCreatingBranch
        {
            get { return isCreatingBranch.Value; }
        }

        /// <inheritdoc/>
        public string NewBranchName
        {
            get { return newBranchName.Value; }
        }

        /// <inheritdoc/>
        public ReactivePropertyValidator NewBranchNameValidator
        {
            get { return newBranchNameValidator; }
            private set { this.RaiseAndSetIfChanged(ref newBranchNameValidator, value); }
        }

        /// <inheritdoc/>
        public ViewModelActivator Activator { get; private set; }
    }
}
