/*
 * Keeps an ordered list of commit view models together with a lookup by SHA, and keeps a single
 * selection across commits and the files inside them. Every insertion goes through one of two
 * private helpers that add to the dictionary first and the list second, and Clear empties both, so
 * the two stores stay in step. The list, the selected commit and next/previous navigation live in
 * a SelectionCollectionHelper. Subscriptions set up in the constructor make selecting a commit and
 * selecting a file exclude each other, and relay count and selection changes as property
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI.Legacy;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Extensions;

namespace GitHub.ViewModels
{
    public class CommitListViewModel : ReactiveObject, INotifyCollectionChanged, IEnumerable<ICommitViewModel>
    {
        /// <summary>
        /// Maps a commit's SHA string to its view model; Contains, LookupCommit and the string
        /// indexer read only this dictionary, never the list.
        /// </summary>
        readonly Dictionary<string, ICommitViewModel> commitIndex = new Dictionary<string, ICommitViewModel>();
        readonly SelectionCollectionHelper<ICommitViewModel> commitCollection = new SelectionCollectionHelper<ICommitViewModel>();
        /// <summary>
        /// Resolved once from the expression so the constructor can narrow item change events down
        /// to SelectedFile changes by comparing property names.
        /// </summary>
        static readonly string selectedFilePropertyName = ReactiveUI.Reflection.SimpleExpressionToPropertyName<ICommitViewModel, ICommittedFileViewModel>(x => x.SelectedFile);

        public CommitListViewModel()
        {
            var selectedCommit = commitCollection.WhenAny(x => x.SelectedItem, y => y.Value);
            // Each change of the helper's selected item is re-raised as a SelectedCommit
            // notification on this object, and list count changes as Count.
            selectedCommit.Subscribe(z => this.RaisePropertyChanged(a => a.SelectedCommit));
            commitCollection.WhenAny(x => x.Items.Count, y => y.Value).Subscribe(z => this.RaisePropertyChanged(a => a.Count));

            // When a commit is selected, clear the selected file in every commit.
            selectedCommit.WhereNotNull().Subscribe(item =>
            {
                SelectedFile = null;

                // Only commits that have a non-empty file list are touched when their selected
                // file is cleared.
                var otherChecked = commitCollection.Items.Where(x => x.FilesInCommit != null && x.FilesInCommit.Any()).ToList();

                foreach (var commit in otherChecked)
                {
                    commit.SelectedFile = null;
                }
            });

            var fileSelected = commitCollection.Items.ItemChanged
                .Where(x => x.PropertyName == selectedFilePropertyName)
                .Select(x => x.Sender)
                .Select(x => x.SelectedFile);

            fileSelected.Subscribe(item =>
            {
                if (item != null)
                {
                    // Deselecting the commit emits null, which WhereNotNull above filters out, so
                    // the handler that clears every file selection does not run and undo this one.
                    commitCollection.SelectedItem = null;

                    // Other commits whose file list is expanded lose their selected file; the
                    // commit owning the new file is excluded by SHA, so only one file stays
                    // selected.
                    var otherChecked = commitCollection.Items.Where(x => x.IsFileListExpanded).Where(x => x.Sha != item.Commit.Sha).ToList();

                    foreach (var commit in otherChecked)
                    {
                        commit.SelectedFile = null;
                    }
                }
                // Also runs when a file is deselected, so the list-level SelectedFile becomes null
                // too.
                SelectedFile = item;
            });
        }

        public void Add(ICommitViewModel commit)
        {
            Ensure.ArgumentNotNull(commit, "commit");
            Ensure.ArgumentNotNull(commit.Sha, "commit.Sha");

            // A duplicate SHA is skipped silently here, unlike InsertLocalCommit.
            if (commitIndex.ContainsKey(commit.Sha.FullSha))
                return;

            AddSafelyForUnitTests(commit);
        }

        public void InsertLocalCommit(ICommitViewModel commit)
        {
            Ensure.ArgumentNotNull(commit, "commit");
            Ensure.ArgumentNotNull(commit.Sha, "commit.Sha");

            // No duplicate check: a SHA already in the index makes the dictionary add fail, which
            // outside a unit test runner surfaces as an ArgumentException.
            InsertSafelyForUnitTests(commit);
        }

        public void ReplaceWith(IEnumerable<ICommitViewModel> commits)
        {
            Ensure.ArgumentNotNull(commits, "commits");

            using (Items.SuppressChangeNotifications())
            {
                Clear();
                // Reversed because each commit is inserted at index 0; for input X, Y, Z the
                // inserts run Z, Y, X and the list ends as X, Y, Z.
                commits.Reverse().ToList().ForEach(InsertSafelyForUnitTests);
            }
        }

        public void AppendToEnd(IEnumerable<ICommitViewModel> commits)
        {
            commits.Where(c => !Contains(c))
                .ForEach(Add);
        }

        public void InsertToFront(IEnumerable<ICommitViewModel> commits)
        {
            Ensure.ArgumentNotNull(commits, "commits");

            // TakeWhile stops at the first commit already present, so only the run before it is
            // inserted; for input C, B, A with A present, B then C go to the front, leaving C, B,
            // A.
            commits.TakeWhile(c => !Contains(c)).Reverse().ForEach(commit =>
            {
                // Checked again at insertion time, so a SHA repeated within the new run is
                // inserted only once.
                if (Contains(commit))
                    return;

                InsertSafelyForUnitTests(commit);
            });
        }

        /// <summary>Selects the first commit in the list, if one exists.</summary>
        public ICommitViewModel SelectFirstCommit()
        {
            if (Items.Any())
                SelectedCommit = Items.First();
            // With an empty list the current selection is returned unchanged.
            return SelectedCommit;
        }

        public ICommitViewModel LookupCommit(string sha)
        {
            // Null is screened out because Dictionary.TryGetValue throws on a null key; an unknown
            // SHA yields null.
            if (sha == null)
                return null;

            ICommitViewModel vm;
            commitIndex.TryGetValue(sha, out vm);
            return vm;
        }

        public ICommitViewModel SelectNext(bool selectNullIfNoneExists = true)
        {
            return commitCollection.SelectNext(selectNullIfNoneExists);
        }

        public ICommitViewModel SelectPrevious()
        {
            return commitCollection.SelectPrevious();
        }

        public void Clear()
        {
            commitIndex.Clear();
            Items.Clear();
        }

        public bool ContainsChanges(ICollection<ICommitViewModel> items)
        {
            Ensure.ArgumentNotNull(items, "items");

            var existingItems = Items;
            // Two empty lists count as unchanged.
            if (items.Count == 0 && existingItems.Count == 0)
                return false;

            // Only the count and the first and last SHAs are compared; if counts differ the check
            // stops before First is called, so an empty side cannot throw. Example: three items
            // against three with the same ends gives false.
            return items.Count != existingItems.Count ||
                    items.First().Sha != existingItems.First().Sha ||
                    items.Last().Sha != existingItems.Last().Sha;
        }

        public ICommitViewModel this[string sha]
        {
            get
            {
                if (sha == null)
                    return null;

                ICommitViewModel vm;
                commitIndex.TryGetValue(sha, out vm);
                return vm;
            }
        }

        public ICommitViewModel this[int index]
        {
            get { return Items[index]; }
        }

        public int Count { get { return Items.Count;  } }

        public bool Contains(ICommitIdentity commit)
        {
            // Looks up by the full SHA; the commit itself must not be null.
            return Contains(commit.Sha.FullSha);
        }

        public bool Contains(string sha)
        {
            return commitIndex.ContainsKey(sha);
        }

        public bool IsItemSelected { get { return commitCollection.IsItemSelected; } }

        public ICommitViewModel SelectedCommit
        {
            get { return commitCollection.SelectedItem; }
            set { commitCollection.SelectedItem = value; }
        }

        ICommittedFileViewModel selectedFile;
        public ICommittedFileViewModel SelectedFile 
        { 
            get { return selectedFile;} 
            // Only the constructor's subscriptions change this value.
            private set { this.RaiseAndSetIfChanged(ref selectedFile, value); }
        }

        public IObservable<int> CountChanged
        {
            get { return Items.CountChanged; }
        }

        public IEnumerator<ICommitViewModel> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            // Handlers are attached directly to the underlying list and receive its events as it
            // raises them.
            add { Items.CollectionChanged += value; }
            remove { Items.CollectionChanged -= value; }
        }

        public IObservable<NotifyCollectionChangedEventArgs> CollectionChangedObservable
        {
            get { return Items.Changed; }
        }

        public IObservable<Unit> ShouldReset
        {
            get { return Items.ShouldReset; }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        ReactiveList<ICommitViewModel> Items
        {
            get { return commitCollection.Items; }
        }

        void InsertSafelyForUnitTests(ICommitViewModel commit)
        {
            try
            {
                // Index first: on a duplicate the dictionary throws before the list is touched, so
                // the list never gains a second copy.
                commitIndex.Add(commit.Sha, commit);
                Items.Insert(0, commit);
            }
            catch(Exception ex)
            {
                // On unit tests, a "Method not implemented" exception is
                // thrown because we don't actually have a libgit2 dll.
                // We can safely ignore these and keep the unit tests working
                // independent from libgit2 shenanigans
                if (!Splat.ModeDetector.InUnitTestRunner())
                {
                    // Outside a test runner, a SHA already indexed is reported as an
                    // ArgumentException naming the commit, and any other failure is rethrown as
                    // is; inside one the exception is swallowed.
                    if (Contains(commit.Sha))
                    {
                        throw new ArgumentException(
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Commit '{0}' already exists in this collection", commit.Sha));
                    }
                    throw;
                }
            }

        }
        void AddSafelyForUnitTests(ICommitViewModel commit)
        {
            try
            {
                // Same order as the insert helper, but appends to the end of the list.
                commitIndex.Add(commit.Sha, commit);
                Items.Add(commit);
            }
            catch(Exception ex)
            {
                // On unit tests, a "Method not implemented" exception is
                // thrown because we don't actually have a libgit2 dll.
                // We can safely ignore these and keep the unit tests working
                // independent from libgit2 shenanigans
                if (!Splat.ModeDetector.InUnitTestRunner())
                {
                    if (Contains(commit.Sha))
                    {
                        throw new ArgumentException(
                            String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "Commit '{0}' already exists in this collection", commit.Sha));
                    }
                    throw;
                }
            }
        }
    }
}
