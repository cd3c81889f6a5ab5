/*
 * Wraps each tracked repository in an item view model, keeps a name-filtered view of those items,
 * and tracks the selected item and its underlying model. Adding or removing a fork or its upstream
 * switches full-name display on both. Count and group changes are batched into a refresh signal
 * and into a flag that says whether more than one group exists. Selecting a repository asks every
 * autocomplete cache for suggestions, and the selection can be stored in and restored from the
 * shared cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Cache;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;
using System.Reactive.Subjects;

namespace GitHub.ViewModels
{
	/// <summary>
	/// The Shared policy gives one instance per composition container, so every importer sees the
	/// same selection and filter.
	/// </summary>
	[Export(typeof(ISourceListViewModel))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class SourceListViewModel : ReactiveObject, ISourceListViewModel
	{
		protected IAppContext AppContext { get; set; }
		protected ITrackedRepositories TrackedRepositories { get; set; }

		ISourceListContextMenu contextMenu;
		public ISourceListContextMenu ContextMenu
		{
			get { return contextMenu; }
			private set { this.RaiseAndSetIfChanged(ref contextMenu, value); }
		}

		IReactiveDerivedList<ISourceListRepositoryViewModel> repositories;
		public IReactiveDerivedList<ISourceListRepositoryViewModel> Repositories
		{
			get { return repositories; }
			private set { this.RaiseAndSetIfChanged(ref repositories, value); }
		}
		IReactiveDerivedList<ISourceListRepositoryViewModel> filteredRepositories;
		public IReactiveDerivedList<ISourceListRepositoryViewModel> FilteredRepositories
		{
			get { return filteredRepositories; }
			private set { this.RaiseAndSetIfChanged(ref filteredRepositories, value); }
		}

		string filterText;
		public string FilterText 
		{
			get { return filterText; }
			set { this.RaiseAndSetIfChanged(ref filterText, value); }
		}

		bool isFiltered;
		public bool IsFiltered 
		{
			get { return isFiltered; }
			private set { this.RaiseAndSetIfChanged(ref isFiltered, value); }
		}
		
		public IObservable<Unit> RefreshRepositoriesSignal { get; private set; }

		readonly ObservableAsPropertyHelper<IRepositoryModel> selectedRepository;
		public IRepositoryModel SelectedRepository
		{
			get { return selectedRepository.Value; }
		}

		ISourceListRepositoryViewModel selectedRepositoryItem;
		public ISourceListRepositoryViewModel SelectedRepositoryItem
		{
			get { return selectedRepositoryItem; }
			set { this.RaiseAndSetIfChanged(ref selectedRepositoryItem, value); }
		}

		ISourceListRepositoryViewModel selectedFilteredRepositoryItem;
		public ISourceListRepositoryViewModel SelectedFilteredRepositoryItem
		{
			get { return selectedFilteredRepositoryItem; }
			set { this.RaiseAndSetIfChanged(ref selectedFilteredRepositoryItem, value); }
		}

		readonly ObservableAsPropertyHelper<bool> showGroups;
		public bool ShowGroups 
		{
			get { return showGroups.Value; }
		}

		public ReactiveCommand<object> ClearFilterCommand { get; private set; }
		public ReactiveCommand<object> FocusFilterTextCommand { get; private set; }
		readonly ISharedCache sharedCache;

		[ImportingConstructor]
		public SourceListViewModel(ITrackedRepositories trackedRepositories, ISourceListContextMenu contextMenu, ISharedCache sharedCache, [ImportMany]IEnumerable<IAutoCompleteSourceCache> autoCompleteSuggestionCaches)
		{
			Ensure.ArgumentNotNull(trackedRepositories, "trackedRepositories");
			Ensure.ArgumentNotNull(contextMenu, "contextMenu");
			Ensure.ArgumentNotNull(sharedCache, "sharedCache");
			Ensure.ArgumentNotNull(autoCompleteSuggestionCaches, "autoCompleteSuggestionCaches");

			TrackedRepositories = trackedRepositories;
			ContextMenu = contextMenu;
			this.sharedCache = sharedCache;
			// The first derived collection mirrors the tracked list as it is, and the second wraps
			// each model in a new item view model.
			var repoListConnection = trackedRepositories.Repositories.CreateDerivedCollection(x => x);

			Repositories = repoListConnection.CreateDerivedCollection(x => (ISourceListRepositoryViewModel)new SourceListRepositoryViewModel(x));
			Repositories.ItemsAdded.Subscribe(UpdateRelatedRepositories);
			Repositories.ItemsRemoved.Subscribe(CleanupRelatedRepositories);

			// The predicate reads FilterText each time it runs, so a text change has no effect
			// until the Reset in the filter subscription below reruns it.
			FilteredRepositories = Repositories.CreateDerivedCollection(
				x => x, 
				x => FilterRepository(x));

			// Without change tracking, ItemChanged never fires, and a Group change would not
			// refresh ShowGroups.
			Repositories.ChangeTrackingEnabled = true;

			// Case-insensitive DistinctUntilChanged matches the filter's own comparison, so "abc"
			// to "ABC" causes no reset. The 100 ms throttle collapses rapid typing into one reset
			// on the main thread.
			var obsFilterText = this.WhenAny(x => x.FilterText, x => x.Value)
				.DistinctUntilChanged(StringComparer.OrdinalIgnoreCase)
				.Throttle(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler);
			obsFilterText
				.Subscribe(x => { 
					FilteredRepositories.Reset(); 
					IsFiltered = !String.IsNullOrWhiteSpace(x);
				});

			selectedRepository = this.WhenAny(x => x.SelectedRepositoryItem, x => x.Value)
				.Select(x => x == null ? null : x.Model)
				.ToProperty(this, x => x.SelectedRepository);

			// Scan carries the previous selection forward, so only the old and new items change
			// their visible flag.
			this.WhenAny(x => x.SelectedRepositoryItem, x => x.Value)
				.Scan<ISourceListRepositoryViewModel, ISourceListRepositoryViewModel>(null, (prev, current) => {
					if (prev != null)
						prev.IsCurrentlyVisibleRepository = false;
					if (current != null)
						current.IsCurrentlyVisibleRepository = true;
					return current;
				})
				.Subscribe();

			var refreshSignal = new Subject<Unit>();
			RefreshRepositoriesSignal = refreshSignal;

			var refreshOnCountChanged = Repositories.CountChanged;

			// When the first item gets added, recreate related repositories
			refreshOnCountChanged
				.Where(x => x > 0)
				.Take(1)
				.Subscribe(_ => Repositories.ForEach(x => UpdateRelatedRepositories(x)));

			// Each count change signals at once, and the throttled stream below signals again, so
			// subscribers can see two signals for one change.
			refreshOnCountChanged
				.Subscribe(x => refreshSignal.OnNext(Unit.Default));

			var refreshStream = refreshOnCountChanged
				.Select(_ => Repositories);

			var groupChangedRefreshStream = Repositories.ItemChanged
				.Where(x => x.PropertyName == "Group")
				.Select(_ => Repositories);

			// A burst of count and Group changes within 50 ms of each other yields one emission
			// once the burst goes quiet.
			var mergedRefreshStream = refreshStream
				.Merge(groupChangedRefreshStream)
				.Throttle(TimeSpan.FromMilliseconds(50), RxApp.MainThreadScheduler);

				mergedRefreshStream
					.Select(_ => Unit.Default)
					.Subscribe(refreshSignal);

				// Skip(1).Any() is true only with at least two distinct groups: {A, A} gives false
				// and {A, B} gives true. The value starts as false.
				showGroups = mergedRefreshStream
					.Select(x => Repositories.Select(r => r.Group).Distinct().Skip(1).Any())
					.ToProperty(this, x => x.ShowGroups, false);

			var selectedRepoChanged = this
				.WhenAny(x => x.SelectedRepository, x => x.Value)
				.WhereNotNull();

			// Each non-null model selected yields one observable per cache, and Merge subscribes
			// to them all. Their results are discarded.
			var repoTasks = selectedRepoChanged
				.SelectMany(repo => autoCompleteSuggestionCaches.Select(cache => cache.RetrieveSuggestions(repo)));

			repoTasks.Merge().Subscribe();

			ClearFilterCommand = ReactiveCommand.Create();
			// An empty filter makes IsFiltered false and lets every item through.
			ClearFilterCommand.Subscribe(x => FilterText = "");

			FocusFilterTextCommand = ReactiveCommand.Create();
		}

		/// <summary>
		/// When a fork leaves, its upstream goes back to the short name. When a non-fork leaves,
		/// every fork of it does, and the removed item itself is left as it was.
		/// </summary>
		void CleanupRelatedRepositories(ISourceListRepositoryViewModel vm)
		{
			if (vm.Model.IsFork)
			{
				var upstreamRepository = Repositories.FindUpstreamRepository(vm.Model.UpstreamCloneUrl);
				if (upstreamRepository != null)
				{
					upstreamRepository.ShowFullName = false;
				}
			}
			else
			{
				var forks = Repositories.FindForks(vm.Model.CloneUrl);
				if (forks.Any())
				{
					forks.ForEach(f => f.ShowFullName = false);
				}
			}
		}

		/// <summary>
		/// A fork whose upstream is listed, or a non-fork that has listed forks, shows its full
		/// name together with its counterparts, so that same-named entries can be told apart.
		/// </summary>
		void UpdateRelatedRepositories(ISourceListRepositoryViewModel vm)
		{
			if (vm.Model.IsFork)
			{
				var upstreamRepository = Repositories.FindUpstreamRepository(vm.Model.UpstreamCloneUrl);
				if (upstreamRepository != null)
				{
					vm.ShowFullName = true;
					upstreamRepository.ShowFullName = true;
				}
			}
			else
			{
				var forks = Repositories.FindForks(vm.Model.CloneUrl);
				if (forks.Any())
				{
					vm.ShowFullName = true;
					forks.ForEach(f => f.ShowFullName = true);
				}
			}
		}

		bool FilterRepository(ISourceListRepositoryViewModel repo)
		{
			// A null name or filter counts as empty, and IndexOf of "" is 0, so an empty filter
			// matches everything. For example, "HUB" matches "github".
			return (repo.Name ?? "").IndexOf((FilterText ?? ""), StringComparison.OrdinalIgnoreCase) != -1;
		}

		public bool SelectRepository(IRepositoryModel repository)
		{
			// The models are compared as references. When both sides are null this returns true
			// without searching.
			if (repository == SelectedRepository) return true;

			var item = Repositories.FirstOrDefault(x => x.Model == repository);
			if (item != null)
			{
				SelectedRepositoryItem = item;
				return true;
			}

			// No item wraps the model, so the selection stays unchanged.
			return false;
		}

		public IObservable<Unit> BindSelectedRepositoryToCache(bool restoreCachedSelectedRepositoryFirst)
		{
			if (restoreCachedSelectedRepositoryFirst)
			{
				// The restored key is looked up in the current Repositories. A null selection is
				// stored as an empty key.
				return sharedCache.RestoreAndBindPropertyToCache<SourceListViewModel, ISourceListRepositoryViewModel, string>(this,
					x => x.SelectedRepositoryItem,
					repo => repo != null ? repo.Model.GetCacheKeySafe() : string.Empty,
					cachedRepositoryKey => GetRepositoryByCacheKey(Repositories, cachedRepositoryKey),
					string.Empty);
			}

			return sharedCache.BindPropertyToCache<SourceListViewModel, ISourceListRepositoryViewModel, string>(this,
				x => x.SelectedRepositoryItem,
				repo => repo != null ? repo.Model.GetCacheKeySafe() : string.Empty);
		}

		/// <summary>
		/// Skips null items and null models, compares keys without regard to case, and returns null
		/// when nothing matches.
		/// </summary>
		private static ISourceListRepositoryViewModel GetRepositoryByCacheKey(IEnumerable<ISourceListRepositoryViewModel> repositories, string cacheKey)
		{
			return repositories.Where(r => r != null && r.Model != null)
				.FirstOrDefault(r => r.Model.GetCacheKeySafe().Equals(cacheKey, StringComparison.OrdinalIgnoreCase));
		}
	}
}
