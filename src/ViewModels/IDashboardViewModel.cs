using System;
using System.Reactive;
using Caliburn.Micro;
using GitHub.Models;
using GitHub.Primitives;
using GitHub.Views;
using ReactiveUI;
using IScreen = Caliburn.Micro.IScreen;

namespace GitHub.ViewModels
{
    /// <summary>
    /// Combines a Caliburn.Micro screen with IDisposable, so the owner must dispose it in addition
    /// to closing the screen.
    /// </summary>
    public interface IDashboardViewModel : IScreen, IReactiveObject, IDisposable
    {
        /// <summary>
        /// The child view models are get-only, so the view can bind to them but cannot swap them
        /// out.
        /// </summary>
        ISourceListViewModel SourceListViewModel { get; }
        IAddOrCreatePopupViewModel AddOrCreatePopupViewModel { get; }
        ICloneProgressViewModel CurrentRepositoryCloneProgressViewModel { get; }
        IDropRepositoryViewModel DropRepositoryViewModel { get; }
        IRepositoryViewModel CurrentRepositoryViewModel { get; }
        IRepositoryNotFoundViewModel RepositoryNotFoundViewModel { get; }
        RepositoryView CurrentRepositoryView { get; }
        OptionsMenu OptionsMenuViewModel { get; }
        double SourceColumnWidth { get; set; }
        bool IsPopupVisible { get;  }
        bool ShowOptionsButton { get; }
        /// <summary>
        /// The Show flags are get-only; the view reads them but cannot set them through this
        /// interface.
        /// </summary>
        bool ShowRepositoryView { get; }
        bool ShowNoRepositorySelectedView { get;  }
        bool ShowNoRepositoryAvailableView { get;  }
        bool ShowCloneProgressView { get; }
        bool ShowRepositoryNotFoundView { get;  }
        ReactiveCommand<object> HidePopups { get;  }
        bool IsLoadingRepositories { get; }
        bool IsAnimationRunning { get; }
        /// <summary>
        /// The same settable flag appears on IRepositoryViewModel, so the two must be kept in step
        /// when either changes.
        /// </summary>
        bool IsSourceListCollapsed { get; set; }

        /// <summary>
        /// Attempts to initiate a clone of a repositories by showing the Repository Hosting selection dialog.
        /// </summary>
        /// <param name="repoCloneUrl">The clone url of the repository to clone.</param>
        /// <returns>A cold observable that will invoke the <see cref="RepositoryModel"/> for the
        /// repository the user selected upon repository hosting service selection.</returns>
        /// <remarks>
        /// Sequence through:
        ///   - Summon repository hosting service selection dialog
        ///   - Summon repo picker dialog or dialog for a branch to create after determining the tolopogy of the
        ///     repository after succeeding a login attempt.
        /// </remarks>
        IObservable<IRepositoryModel> SelectPathAndCloneRepo(UriString repoCloneUrl);

        /// <summary>
        /// Clones a repository again to the same directory it was originally cloned to.
        /// </summary>
        /// <param name="repository">The repository to clone again.</param>
        /// <returns>A cold observable that will invoke the <see cref="RepositoryModel"/> for the
        /// repository the user selected upon repository hosting service selection.</returns>
        IObservable<IRepositoryModel> CloneAgain(IRepositoryModel repository);
    }
}
