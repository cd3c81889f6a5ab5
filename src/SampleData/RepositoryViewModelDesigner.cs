/*
 * Repository workspace built from other design-time models: the constructor wires in a
 * GitClientDesigner, AvatarProviderDesigner, PublishToHostPopUpViewModelDesigner and
 * HistoryViewModelDesigner, plus a BranchViewModelDesigner for master in the default branch group,
 * and opens the changes view. Every property is a plain auto-property, so setting one raises no
 * change notice and nothing derived follows it. The two refresh methods give a single Unit and
 * complete without reading any repository, and ShowSettings does nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Api;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.ViewModels;
using GitHub.ViewModels.ComparisonGraph;
using ReactiveUI;

namespace GitHub.SampleData
{
    /// <summary>
    /// Design-time repository workspace: the changes tab, not busy, with a design-time git client,
    /// avatars, publish popup, history and base branch; the other parts stay null.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class RepositoryViewModelDesigner : ReactiveObject, IRepositoryViewModel
    {
        public RepositoryViewModelDesigner()
        {
            // IsNotBusy is set true by hand while IsBusy stays false; the two are not tied
            // together, so a change to one has to be matched in the other.
            IsNotBusy = true;
            VisibleView = RepositoryViewType.Changes;
            GitClient = new GitClientDesigner();
            AvatarProvider = new AvatarProviderDesigner();
            PublishToHost = new PublishToHostPopUpViewModelDesigner();
            // The history's commit list is empty, yet NoCommitsVisible and HistoryLoadingVisible
            // stay false, since nothing here derives them.
            History = new HistoryViewModelDesigner();
            // BaseBranch is filled in, but BaseBranchSelector and BranchSelector stay null, so
            // nothing here offers a list of branches to choose from.
            BaseBranch = new BranchViewModelDesigner { DisplayName = "master", Group = BranchGroup.DefaultBranch };
        }

        public bool IsBusy { get; set; }
        public bool IsNotBusy { get; set; }
        public bool IsCheckingOutBranch { get; set; }
        public bool NoCommitsVisible { get; set; }
        public bool HistoryLoadingVisible { get; set; }
        public bool IsLostOnDisk { get; set; }
        public RepositoryViewType VisibleView { get; set; }
        public IRepositoryModel Model { get; set; }
        public IGitClient GitClient { get; set; }
        public ICommittedFileForklift CommittedFilesFetcher { get; set; }
        public IAvatarProvider AvatarProvider { get; set; }
        public IInlineTextProvider InlineTextProvider { get; set; }
        public IBranchSynchronizer Sync { get; set; }
        public INewCommitViewModel NewCommit { get; set; }
        public IPullRequestViewModel PullRequest { get; set; }
        public IPublishToHostPopupViewModel PublishToHost { get; set; }
        public ICreateBranchPopupViewModel CreateBranch { get; set; }
        public IBranchesViewModel Branches { get; set; }
        public ComparisonGraphViewModel ComparisonGraph { get; set; }
        public CommitToolTipViewModel CommitToolTip { get; set; }
        public IBranchSelectionViewModel BaseBranchSelector { get; set; }
        public IBranchSelectionViewModel BranchSelector { get; set; }
        public IBranchViewModel BaseBranch { get; set; }
        public IHistoryViewModel History { get; set; }
        public RepositoryOptionsMenu OptionsMenu { get; set; }
        public HeadViewModel Head { get; set; }
        public IReactiveCommand<Unit> BrowseToPullRequest { get; set; }
        public ITutorialViewModel Tutorial { get; set; }
        public bool CreatePrVisible { get; set; }
        public bool IsPopupVisible { get; set; }
        public ReactiveCommand<object> HidePopups { get; set; }
        public ReactiveCommand<Unit> Refresh { get; set; }
        public bool IsSourceListCollapsed { get; set; }
        public ReactiveCommand<object> ShowSourceList { get; set; }
        public ReactiveCommand<Unit> ShowMergeFailed { get; set; }
        public ReactiveCommand<Unit> BackgroundRefresh { get; set; }
        public IOpenInExistingProgramViewModel OpenInExternalProgram { get; set; }

        public IObservable<Unit> RefreshHead()
        {
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> RefreshHeadAndBranches()
        {
            return Observable.Return(Unit.Default);
        }

        public void ShowSettings()
        {
        }
    }
}
