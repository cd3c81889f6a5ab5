/*
 * Modal branches screen built on the older branch model. It holds the current branch,
 * selection-helper collections, a filtered derived view and commands to check out or create a
 * branch.
 */
using System;
using System.Reactive;
using GitHub.Extensions;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IBranchesViewModel : IReactiveNotifyPropertyChanged, IModalScreen
    {
        IOldBranchModel CurrentBranch { get; set; }
        SelectionCollectionHelper<IOldBranchModel> CurrentBranchCollection { get; }
        SelectionCollectionHelper<IOldBranchModel> Branches { get; }
        /// <summary>
        /// A derived list, so it follows changes in its source collection.
        /// </summary>
        IReactiveDerivedList<IOldBranchModel> BranchesCollectionView { get; }
        bool IsPopupVisible { get; set; }
        string FilterText { get; set; }

        IObservable<Unit> RefreshBranches();

        ReactiveCommand<Unit> CheckoutBranch { get; }
        ReactiveCommand<Unit> CreateBranch { get; }

        bool IsCreatingNewBranch { get; }
        string NewBranchName { get; }
    }
}
