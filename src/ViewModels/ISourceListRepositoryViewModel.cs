/*
 * One repository row in the source list: the repository model, its icon, name and group among
 * GitHub, Enterprise or Other, plus flags for icon, spinner, visibility and full name.
 */
using GitHub.Models;
using GitHub.UI;
using ReactiveUI;
using System.Reactive;

namespace GitHub.ViewModels
{
    public interface ISourceListRepositoryViewModel : IReactiveObject
    {
        IRepositoryModel Model { get; }
        Octicon Icon { get; }
        string Name { get; }
        SourceListGroup Group { get; }
        bool ShowIcon { get; }
        bool ShowProgressSpinner { get; }
        bool IsCurrentlyVisibleRepository { get; set; }
        bool ShowFullName { get; set; }
    }
}
