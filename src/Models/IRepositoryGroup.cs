using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using GitHub.Api;
using GitHub.Extensions;
using ReactiveUI;

namespace GitHub.Models
{
    /// <summary>
    /// This collection is bound to in the UI. It holds either lists of GitHub repos or other
    /// locally owned repos. Additionally it allows you to either add repos from an external
    /// source which will be merged with what's here or you can pass a NotifyCollectionChanged.Reset
    /// inside.
    /// </summary>
    public interface IRepositoryGroup : IReactiveNotifyPropertyChanged
    {
        /// <summary>
        /// A lookup table of locals by path.
        /// </summary>
        IndexedCollection<NonGitHubRepositoryModel, String, String> Locals { get; }

        /// <summary>
        /// A lookup table of repos by Owner which has a lookup table with Repo Name.
        /// </summary>
        IndexedCollection<GitHubRepositoryModel, int, string> Repos { get; } // Owner account id, repo

        /// <summary>
        /// True while SelectedItem is set.
        /// </summary>
        bool IsItemSelected { get; }

        /// <summary>
        /// The setter stays public, so binding code can replace the whole collection.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly",
            Justification = "We'll fix this as we need to make changes.")]
        ReactiveUI.ReactiveCollection<IRepositoryModel> Items { get; }
        IRepositoryModel SelectedItem { get; set; }

        /// <summary>
        /// Merge a bunch of repositories into our list
        /// </summary>
        /// <param name="repos">A list of repositories - typically from GitHub or the XML
        /// cache</param>
        void Merge(IEnumerable<GitHubRepository> repos);

        /// <summary>
        /// Merge a single repository into our list
        /// </summary>
        /// <param name="repo">A repository - typically from GitHub or the XML
        /// cache</param>
        void Merge(GitHubRepository repo);
        /// <summary>
        /// completed runs after the merge work finishes.
        /// </summary>
        void Merge(GitHubRepository repo, Action completed);

        /// <summary>
        /// Merge a bunch of repositories into our list
        /// </summary>
        /// <param name="repos">A list of repositories - typically from the Locals</param>
        /// <param name="completed">A block that will be inlined at the end of the function that performs
        /// the Merge work - useful to perform certain actions after this function has
        /// completed.</param>
        void Merge(IEnumerable<NonGitHubRepositoryModel> repos, Action completed);

        /// <summary>
        /// Merge a single repository into our list
        /// </summary>
        /// <param name="repo">A repository - typically from the Locals</param>
        void Merge(NonGitHubRepositoryModel repo);
        /// <summary>
        /// completed runs after the merge work finishes.
        /// </summary>
        void Merge(NonGitHubRepositoryModel repo, Action completed);

        /// <summary>
        /// Remove the passed repository from our model.
        /// </summary>
        /// <param name="repository">The repository to remove - must not be null!</param>
        /// <returns>True true if the repository was removed, false if it was not present.</returns>
        bool Remove(IRepositoryModel repository);

        /// <summary>
        /// Save our current repos minus the ones that are no longer local, in memory as well
        /// as in the DB, then reload us so we reset ourself from the loaded data.
        /// </summary>
        IObservable<System.Reactive.Unit> SaveAndReloadLocalsOnly();

        /// <summary>
        /// Save a list of repositories and reload us so we reset stuff based on the current
        /// list of repositories. If we've just been reset, there may be nothing to save.
        /// </summary>
        IObservable<Unit> SaveToCache();

        /// <summary>
        /// Call this function when you're OK if we don't persist (basically AutoSave only when
        /// it is convenient). You may need to call this in a loop a bunch of times until it
        /// decides to save
        /// </summary>
        void VoteForCachePersist();

        /// <summary>
        /// When there is no next item, null is selected if selectNullIfNoneExists is true.
        /// Otherwise the current selection is kept.
        /// </summary>
        IRepositoryModel SelectNext(bool selectNullIfNoneExists = true);
        IRepositoryModel SelectPrevious();
    }
}
