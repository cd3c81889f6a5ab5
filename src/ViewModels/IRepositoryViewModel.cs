/*
 * Central contract for one open repository view. It exposes busy and visibility state with the
 * view type shown. It gives the services the view uses, such as the git client, committed file
 * fetcher, avatar and inline text providers, and branch sync. It holds child view models for new
 * commits, pull requests, publishing, branch creation, branches, comparison graph, history and
 * head. Popup, source list, refresh and merge-failed commands sit beside observable calls that
 * refresh the head, alone or with the branches.
 */
using System;
using System.Reactive;
using GitHub.Api;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.ViewModels.ComparisonGraph;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IRepositoryViewModel : IReactiveObject
    {
        bool IsBusy { get; }
        /// <summary>
        /// Separate from IsBusy so bindings can use the negation without a converter.
        /// </summary>
        bool IsNotBusy { get; }
        bool IsCheckingOutBranch { get; }
        bool NoCommitsVisible { get; }
        bool HistoryLoadingVisible { get; }
        bool IsLostOnDisk { get; }
        RepositoryViewType VisibleView { get; }

        IRepositoryModel Model { get; }

        IGitClient GitClient { get; }
        ICommittedFileForklift CommittedFilesFetcher { get; }
        IAvatarProvider AvatarProvider { get; }
        IInlineTextProvider InlineTextProvider { get;}
        IBranchSynchronizer Sync { get; }

        /// <summary>
        /// The only settable child view model here, so the new commit view model can be replaced
        /// after construction.
        /// </summary>
        INewCommitViewModel NewCommit { get; set; }
        IPullRequestViewModel PullRequest { get; }
        IPublishToHostPopupViewModel PublishToHost { get; }
        ICreateBranchPopupViewModel CreateBranch { get; }
        IBranchesViewModel Branches { get; }
        ComparisonGraphViewModel ComparisonGraph { get; }
        CommitToolTipViewModel CommitToolTip { get;  }

        IBranchSelectionViewModel BaseBranchSelector { get; }
        IBranchSelectionViewModel BranchSelector { get; }
        IBranchViewModel BaseBranch { get; }
        IHistoryViewModel History { get; }

        RepositoryOptionsMenu OptionsMenu { get; }
        HeadViewModel Head { get; }

        /// <summary>
        /// Refreshes only the head, while RefreshHeadAndBranches at the end also covers branches.
        /// </summary>
        IObservable<Unit> RefreshHead();
        void ShowSettings();

        IReactiveCommand<Unit> BrowseToPullRequest { get; }
        ITutorialViewModel Tutorial { get; }
        bool CreatePrVisible { get; set; }

        #region Show Popups

        bool IsPopupVisible { get; }
        ReactiveCommand<object> HidePopups { get;  }
        /// <summary>
        /// Exposed next to BackgroundRefresh as a second Unit command, so two refresh entry points
        /// exist.
        /// </summary>
        ReactiveCommand<Unit> Refresh { get;  }

        bool IsSourceListCollapsed { get; set; }
        ReactiveCommand<object> ShowSourceList { get;  }

        ReactiveCommand<Unit> ShowMergeFailed { get; }
        ReactiveCommand<Unit> BackgroundRefresh { get; }
        IOpenInExistingProgramViewModel OpenInExternalProgram { get; }
        #endregion Show Popups

        IObservable<Unit> RefreshHeadAndBranches();
    }
}
