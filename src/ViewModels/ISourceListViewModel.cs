/*
 * Repository list for the sidebar: the full and filtered lists, filter text with clear and focus
 * commands, the selected repository and selected entry in each list, a context menu, a refresh
 * signal and a grouping flag.
 */
using GitHub.Models;
using ReactiveUI;
using System;
using System.Reactive;

namespace GitHub.ViewModels
{
    public interface ISourceListViewModel : IReactiveObject
    {
        /// <summary>
        /// Both lists are IReactiveDerivedList, so they are read-only projections that ReactiveUI
        /// keeps in step with their source collection.
        /// </summary>
        IReactiveDerivedList<ISourceListRepositoryViewModel> Repositories { get; }
        string FilterText { get; set; }
        bool IsFiltered { get; }
        IReactiveDerivedList<ISourceListRepositoryViewModel> FilteredRepositories { get; }
        IRepositoryModel SelectedRepository { get; }
        ISourceListRepositoryViewModel SelectedRepositoryItem { get; set; }
        ISourceListRepositoryViewModel SelectedFilteredRepositoryItem { get; set; }
        ISourceListContextMenu ContextMenu { get; }
        IObservable<Unit> RefreshRepositoriesSignal { get; }
        ReactiveCommand<object> ClearFilterCommand { get; }
        ReactiveCommand<object> FocusFilterTextCommand { get; }
        bool ShowGroups { get; }
        bool SelectRepository(IRepositoryModel repository);
        IObservable<Unit> BindSelectedRepositoryToCache(bool restoreCachedSelectedRepositoryFirst);
    }
}
