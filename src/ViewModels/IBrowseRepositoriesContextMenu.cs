/*
 * Context menu for repository browsing: its items, and the settable repository tile they act on.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Models;
using GitHub.Api;
using GitHub.Services;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public interface IBrowseRepositoriesContextMenu : IReactiveNotifyPropertyChanged
    {
        IList<MenuItem> Items { get; }
        IBrowseRepositoriesRepositoryTileViewModel SelectedRepositoryViewModel { get; set; }
    }
}
