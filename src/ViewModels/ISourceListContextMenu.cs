/*
 * Context menu for the repository source list: its menu items and a settable selected repository
 * entry.
 */
using System.Collections.Generic;
using ReactiveUI;
using System.Reactive;
using GitHub.Models;

namespace GitHub.ViewModels
{
    public interface ISourceListContextMenu : IReactiveObject
    {
        IList<MenuItem> Items { get; }
        ISourceListRepositoryViewModel SelectedRepositoryViewModel { get; set; }
    }
}
