/*
 * Branch picker: a filterable derived list of branch view models, a popup flag, and commands to
 * refresh, accept or cancel. SelectBranch and SelectDefault choose a branch from code.
 * DefaultSelection is either Head or DefaultBranch, and BranchGroup sorts entries into default,
 * recent or normal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Reactive;
using GitHub.Helpers;
using Splat;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.Services;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public enum BranchGroup
    {
        DefaultBranch,
        Recent,
        Normal,
    }

    public enum BranchSelection
    {
        Head,
        DefaultBranch
    }

    public interface IBranchSelectionViewModel : IReactiveNotifyPropertyChanged
    {
        IBranchModel SelectedBranch { get; }
        IBranchViewModel SelectedBranchViewModel { get; }
        /// <summary>
        /// Unlike SelectedBranchViewModel, this Immediate variant is settable.
        /// </summary>
        IBranchViewModel SelectedBranchViewModelImmediate { get; set; }
        IReactiveDerivedList<IBranchViewModel> Branches { get; }
        string FilterText { get; set; }
        bool IsPopupVisible { get; set; }
        IObservable<Unit> SelectBranch(string branchDisplayName);
        IObservable<Unit> SelectDefault();

        BranchSelection DefaultSelection { get; set; }
        bool RefreshWhenShown { get; set; }

        ReactiveCommand<Unit> RefreshBranches { get; }
        ReactiveCommand<Unit> Accept { get; }
        ReactiveCommand<Unit> Cancel { get; }

        bool IsRefreshing { get; }

        /// <summary>
        /// These two flags control whether a detached head and the current head may be chosen.
        /// </summary>
        bool AllowSelectingDetachedHead { get; set; }
        bool AllowSelectingHead { get; set; }
    }
}
