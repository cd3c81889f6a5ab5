/*
 * Derives delete-branch command state from the repository view model's non-null Head: a menu
 * label, the cached current branch, and whether deletion is allowed.
 */
using ReactiveUI;
using System;
using System.Globalization;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.ViewModels;
using GitHub.Helpers;

namespace GitHub.Models
{
    public class DeleteBranchState : ReactiveObject
    {
        private readonly IObservable<HeadViewModel> whenAnyHead;
        private readonly ObservableAsPropertyHelper<IBranchModel> currentBranch;

        public DeleteBranchState(IRepositoryViewModel repositoryViewModel)
        {
            Ensure.ArgumentNotNull(repositoryViewModel, "repositoryViewModel");

            whenAnyHead = repositoryViewModel.WhenAny(x => x.Head, x => x.Value)
                .WhereNotNull();

            var whenBranch = whenAnyHead.Select(b => b.Branch);

            currentBranch = whenBranch.ToProperty(this, x => x.CurrentBranch);
            
            // Each head change yields "Delete <branch name>…", and StartWith makes subscribers get
            // the master label before any head arrives.
            MenuItemLabel = whenBranch.Select(x => x.Name)
                .Select(x => string.Format(CultureInfo.InvariantCulture, "Delete {0}…", x))
                .StartWith("Delete master…");
        }

        public IObservable<string> MenuItemLabel { get; private set; }
        public IBranchModel CurrentBranch { get { return currentBranch.Value; } }

        /// <summary>
        /// Gets the CanExecute observable for the delete branch command
        /// </summary>
        public IObservable<bool> GetCanExecuteObservable()
        {
            // Emits false for a detached head or a branch named master and true otherwise, and
            // stays silent until the first non-null head.
            return whenAnyHead
                .Select(x => !x.IsDetached && x.Branch.Name != "master");
        }
    }
}
