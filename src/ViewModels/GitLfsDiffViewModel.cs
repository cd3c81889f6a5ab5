/*
 * Publishes a child diff view for an LFS diff. Each time Model becomes non-null, its media file
 * diff is loaded and turned into a view model by the factory, and the latest one becomes
 * DiffViewModel, which starts as null.
 */
using System.Linq;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public class GitLfsDiffViewModel : DiffViewModel<IGitLfsDiff>, IGitLfsDiffViewModel
    {
        readonly ObservableAsPropertyHelper<IDiffViewModel> diffViewModel;

        public GitLfsDiffViewModel(IGitLfsDiff model, IDiffViewModelFactory childViewModelFactory)
            : base(model)
        {
            Ensure.ArgumentNotNull(childViewModelFactory, "childViewModelFactory");

            // Missing-repository errors are routed through CatchMissingRepositoryAndThrowUserError
            // before reaching the property.
            diffViewModel = this.WhenAny(x => x.Model, x => x.Value)
                .WhereNotNull()
                .SelectMany(x => x.LoadMediaFileDiff())
                .Select(childViewModelFactory.CreateViewModel)
                .CatchMissingRepositoryAndThrowUserError()
                .ToProperty(this, x => x.DiffViewModel, null);
        }

        public IDiffViewModel DiffViewModel { get { return diffViewModel.Value; } }
    }
}
