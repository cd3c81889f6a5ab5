/*
 * Contract for the create-branch popup. It holds a branch selector, the source branch and a new
 * name, each paired with a validator. Create and Cancel commands sit beside a flag for a creation
 * in progress.
 */
using GitHub.Models;
using GitHub.Validation;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface ICreateBranchPopupViewModel
    {
        IBranchSelectionViewModel BranchSelection { get; }

        ReactiveCommand<System.Reactive.Unit> Create { get; }
        bool IsCreatingBranch { get; }
        ReactiveCommand<System.Reactive.Unit> Cancel { get; }

        IBranchModel FromBranch { get;  }
        bool IsPopupVisible { get; set;  }
        string NewBranchName { get; }
        /// <summary>
        /// This name has a setter and NewBranchName does not, so input is written here. The
        /// sanitized-name warning is exposed as a separate read-only flag.
        /// </summary>
        string NewBranchNameImmediate { get; set; }
        bool ShowBranchNameSanitizedWarning { get; }

        ReactivePropertyValidator FromBranchValidator { get; }
        ReactivePropertyValidator NewBranchNameValidator { get; }
    }
}
