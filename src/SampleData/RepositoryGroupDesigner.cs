/*
 * Repository group that holds one selected repository and two empty indexed collections. The
 * GitHub collection is keyed by int and the non-GitHub collection by string. Merges, removal and
 * cache calls leave the state unchanged.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using GitHub.Api;
using GitHub.Extensions;
using GitHub.Models;
using ReactiveUI;
using GitHub.Helpers;
using LibGit2Sharp;

namespace GitHub.SampleData
{
    public class RepositoryGroupDesigner : SelectionCollectionHelper<IRepositoryModel>, IRepositoryGroup
    {
        public RepositoryGroupDesigner(IRepositoryModel selectedRepository)
        {
            Repos = new IndexedCollection<GitHubRepositoryModel, int, string>();
            Locals = new IndexedCollection<NonGitHubRepositoryModel, string, string>();

            // The selection is set directly without being added to any collection, so Repos and
            // Locals stay empty.
            SelectedItem = selectedRepository;
        }

        public IndexedCollection<NonGitHubRepositoryModel, string, string> Locals { get; private set; }
        public IndexedCollection<GitHubRepositoryModel, int, string> Repos { get; private set; }

        public void Merge(IEnumerable<GitHubRepository> repos)
        {
        }

        public void Merge(GitHubRepository repo)
        {
        }

        /// <summary>
        /// The completed callback is never invoked, so code that waits on it will not continue.
        /// </summary>
        public void Merge(GitHubRepository repo, Action completed)
        {
        }

        public void Merge(IEnumerable<NonGitHubRepositoryModel> repos, Action completed)
        {
        }

        public void Merge(NonGitHubRepositoryModel repo)
        {
        }

        public void Merge(NonGitHubRepositoryModel repo, Action completed)
        {
        }

        /// <summary>
        /// Reports success without removing anything.
        /// </summary>
        public bool Remove(IRepositoryModel repository)
        {
            return true;
        }

        /// <summary>
        /// Both save methods return null instead of an observable, so callers must not subscribe to
        /// them.
        /// </summary>
        public IObservable<Unit> SaveAndReloadLocalsOnly()
        {
            return null;
        }

        public IObservable<Unit> SaveToCache()
        {
            return null;
        }

        public void VoteForCachePersist()
        {
        }
    }
}
