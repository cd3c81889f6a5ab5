using System;
using System.Windows;

namespace GitHub.ViewModels
{
    /// <summary>
    /// The ViewModel that handles supporting dropping folders on the repository dashboard.
    /// </summary>
    public interface IDropRepositoryViewModel
    {
        /// <summary>
        /// Determines whether the view model should anticipate a drop due to drag/drop being in
        /// in progress.
        /// </summary>
        bool IsAnticipatingDrop { get; set; }

        /// <summary>
        /// Determines whether to show the static help explaining to drag repositories on to the
        /// dashboard area when dragging over it.
        /// </summary>
        bool IsShowingDragInReposHelp { get; }

        /// <summary>
        /// Gets the name of the cloned repository.
        /// </summary>
        string RepositoryToCloneName { get; }

        /// <summary>
        /// Determines if we are dropping a folder.
        /// </summary>
        bool IsDroppingFolder { get; }

        /// <summary>
        /// Determines if we are dropping a repository.
        /// </summary>
        bool IsDroppingRepository { get; }

        /// <summary>
        /// Determines if we are dropping a url.
        /// </summary>
        bool IsDroppingUrl { get; }

        /// <summary>
        /// Determines whether the drop target should allow drops.
        /// </summary>
        /// <param name="dragEventArgs">Drag event args provided by the platform.</param>
        /// <returns>A cold observable that will let us set the drop target's effect.
        /// during the course of the check to see whether the repository is a repository.</returns>
        IObservable<bool> CanDrop(DragEventArgs dragEventArgs);

        /// <summary>
        /// Performs drop onto the dashboard view.
        /// </summary>
        /// <param name="dragEventArgs">Drag event args provided by the platform.</param>
        void OnDrop(DragEventArgs dragEventArgs);
    }
}
