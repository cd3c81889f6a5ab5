/*
 * Mutable, selectable branch model for branch lists. It holds head, publish and creation state,
 * the branch names and its repository.
 */
using System.Reactive;
using GitHub.Extensions;
using ReactiveUI;

namespace GitHub.Models
{
    public interface IOldBranchModel : ISelectable
    {
        bool CanPublish { get; }
        bool IsCreatingBranch { get; set; }
        bool IsHead { get; set; }
        bool IsPublished { get; }
        bool IsToBeCreated { get; }
        bool IsDetachedHead { get; }
        bool HasLocal { get; }
        bool IsPlaceholder { get; }
        string Name { get; set; }
        string CanonicalName { get; set; }
        string RemoteCanonicalName { get; set; }
        IRepositoryModel Repository { get; }
        string PublishText { get; }
        bool IsPublishing { get; set; }
        /// <summary>
        /// A ReactiveUI command, so views can bind to it and switch the branch between published
        /// and unpublished.
        /// </summary>
        ReactiveCommand<Unit> TogglePublishStateCommand { get; }
        bool IsDefaultBranch { get; set; }
    }
}
