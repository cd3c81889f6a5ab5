using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.ViewModels;
using ReactiveUI;
using ReactiveUI.Legacy;

namespace GitHub.Models
{
    /// <summary>
    /// Maintains a list of commits which belongs to a given branch.
    /// </summary>
    public class CommitGroup : ReactiveObject, INotifyCollectionChanged, IEnumerable<ICommitViewModel>
    {
        /// <summary>
        /// Maps sha to commit so lookups and duplicate checks need no scan of the list; it must
        /// hold exactly the commits in Items.
        /// </summary>
        readonly Dictionary<string, ICommitViewModel> commitIndex;
        readonly SelectionCollectionHelper<ICommitViewModel> commitCollection; 
        
        public CommitGroup()
        {
            commitIndex = new Dictionary<string, ICommitViewModel>();
            commitCollection = new SelectionCollectionHelper<ICommitViewModel>();

            // Forward change notifications
            commitCollection.WhenAny(x => x.SelectedItem, y => y.Value)
                .Subscribe(_ => this.RaisePropertyChanged(x => x.SelectedItem));
        }

        /// <summary>
        /// Add a commit to the collection.
        /// </summary>
        /// <remarks>
        /// Commits whose sha already exists in the collection are skipped.
        /// </remarks>
        /// <param name="commit"></param>
        public void Add(ICommitViewModel commit)
        {
            Ensure.ArgumentNotNull(commit, "commit");
            Ensure.ArgumentNotNullOrEmptyString(commit.Sha, "commit.Sha");

            // Duplicates are skipped without error, unlike InsertLocalCommit, which throws.
            if (commitIndex.ContainsKey(commit.Sha))
                return;

            commitIndex.Add(commit.Sha, commit);
            Items.Add(commit);
        }

        /// <summary>
        /// Add a commit that was made locally.
        /// </summary>
        /// <param name="commit">The local commit.</param>
        public void InsertLocalCommit(ICommitViewModel commit)
        {
            Ensure.ArgumentNotNull(commit, "commit");
            Ensure.ArgumentNotNullOrEmptyString(commit.Sha, "commit.Sha");

            // A local commit is new by definition, so an existing sha is treated as a caller error
            // rather than skipped.
            if (Contains(commit.Sha))
            {
                throw new ArgumentException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Commit '{0}' already exists in this collection",
                        commit.Sha));
            }

            commitIndex.Add(commit.Sha, commit);
            // Index 0 puts the local commit at the front, ahead of commits loaded earlier.
            Items.Insert(0, commit);
        }

        /// <summary>
        /// Replaces the current collection of commits with the provided one.
        /// </summary>
        /// <param name="commits"></param>
        public void ReplaceWith(IEnumerable<ICommitViewModel> commits)
        {
            Ensure.ArgumentNotNull(commits, "commits");

            // Clearing first empties both the index and the list, so shas from the old set never
            // block the new ones.
            Clear();
            commits.ForEach(Add);
        }

        /// <summary>
        /// Appends the provided list of commits to the end of the collection.
        /// </summary>
        /// <param name="commits"></param>
        /// <remarks>
        /// Duplicate commits based on the <see cref="Sha"/> value are skipped,
        /// </remarks>
        public void AppendToEnd(IEnumerable<ICommitViewModel> commits)
        {
            // Contains throws if a commit has a null sha; Add would reject it anyway.
            commits.Where(c => !Contains(c)).ForEach(Add);
        }

        /// <summary>
        /// Inserts the provided list of commits to the front of the collection.
        /// </summary>
        /// <param name="commits"></param>
        public void InsertToFront(IEnumerable<ICommitViewModel> commits)
        {
            Ensure.ArgumentNotNull(commits, "commits");
            
            // Due to the way the insertion works, its reversed and takes elements from the back of
            // sequence until it encounters the first duplicate element.
            commits.TakeWhile(c => !Contains(c)).Reverse().ForEach(commit =>
            {
                commitIndex[commit.Sha] = commit;
                Items.Insert(0, commit);
            });
        }

        /// <summary>
        /// Set the value of <see cref="SelectedItem"/> to the first commit in the collection.
        /// </summary>
        public ICommitViewModel SelectFirstCommit()
        {
            // On an empty collection the selection is left as it is and that value is returned.
            if (Items.Any())
                SelectedItem = Items.First();

            return SelectedItem;
        }

        /// <summary>
        /// Returns the commit with the provided sha
        /// </summary>
        /// <param name="sha"></param>
        /// <returns></returns>
        public ICommitViewModel SelectCommit(String sha)
        {
            // Dictionary lookup throws on a null key, so null is answered with null first.
            if (sha == null)
                return null;

            ICommitViewModel commit;
            // A missing sha leaves commit null, so unknown shas return null rather than throwing.
            commitIndex.TryGetValue(sha, out commit);
            return commit;
        }

        /// <summary>
        /// Picks the next commit in the collection and assigns it to SetSelectedItem
        /// </summary>
        /// <param name="selectNullIfNoneExists">Whether to keep existing selection if next commit
        /// does not exists.</param>
        /// <returns></returns>
        public ICommitViewModel SelectNext(Boolean selectNullIfNoneExists = true)
        {
            return commitCollection.SelectNext(selectNullIfNoneExists);
        }

        /// <summary>
        /// Picks the previous commit in the collection and assigns it to SetSelectedItem
        /// </summary>
        /// <returns></returns>
        public ICommitViewModel SelectPrevious()
        {
           return commitCollection.SelectPrevious();
        }

        /// <summary>
        /// Clears the collection of all commits.
        /// </summary>
        public void Clear()
        {
            commitIndex.Clear();
            Items.Clear();
        }

        /// <summary>
        /// Indexer to get a specific by sha
        /// </summary>
        public ICommitViewModel this[String sha]
        {
            get
            {
                if (sha == null)
                    return null;

                ICommitViewModel commit;
                commitIndex.TryGetValue(sha, out commit);
                return commit;
            }
        }

        /// <summary>
        /// Indexer to get a specific commit by index (opposed to SHA)
        /// </summary>
        public ICommitViewModel this[int index]
        {
            // Throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
            get { return Items[index]; }
        }

        /// <summary>
        /// The number of commits in the collection.
        /// </summary>
        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// Check whether a commit exists by commit. Uses <see cref="Sha"/> as a comparison value
        /// </summary>
        /// <param name="commit"></param>
        /// <returns></returns>
        public bool Contains(ICommitIdentity commit)
        {
            return Contains(commit.Sha);
        }

        /// <summary>
        /// Check whether a commit exists by sha.
        /// </summary>
        /// <param name="sha"></param>
        /// <returns></returns>
        public bool Contains(String sha)
        {
            // A null sha makes the dictionary throw ArgumentNullException.
            return commitIndex.ContainsKey(sha);
        }

        /// <summary>
        /// Indicates whether an item is selected
        /// </summary>
        public bool IsItemSelected { get { return commitCollection.IsItemSelected; } }

        /// <summary>
        /// The currently selected item
        /// </summary>
        public ICommitViewModel SelectedItem
        {
            get { return commitCollection.SelectedItem; }
            set { commitCollection.SelectedItem = value; }
        }

        /// <summary>
        /// Observable wrapper around the CountChanged property
        /// </summary>
        public IObservable<int> CountChanged
        {
            get { return Items.CountChanged; }
        }


        /// <summary>
        /// Pass-through to the underlying observable collection.
        /// </summary>
        public IEnumerator<ICommitViewModel> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        /// <summary>
        /// Pass-through to the CollectionChanged event of the underlying collection.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            // Handlers attach straight to the inner list, so the sender seen by them is that list,
            // not this group.
            add { Items.CollectionChanged += value; }
            remove { Items.CollectionChanged -= value; }
        }

        /// <summary>
        /// Event for consumption by ViewModel, acts like the CollectionChanged event but notifications
        /// are not dispatched on the UI Thread.
        /// </summary>
        public IObservable<NotifyCollectionChangedEventArgs> CollectionChangedObservable
        {
            get { return Items.Changed; }
        }

        /// <summary>
        /// Pass-through to the underlying observable collection.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        ReactiveList<ICommitViewModel> Items { get { return commitCollection.Items; } }
    }
}
