/*
 * Drives the commit list shown for a graph selection. Selections other than uncommitted changes
 * are shared and turned into the selected branch's commit sequence. That sequence is compared with
 * the previous one on the task pool and applied to the CommitListViewModel on the main thread,
 * either as a full replacement or as an append. A second pipeline reduces the same selection to a
 * single commit and, whenever the list or that commit changes, selects the matching row. The
 * selected row is pushed into the injected selected-commit view model, while HasCommits and
 * IsCommitSelected follow the list's count and selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.ViewModels.ComparisonGraph;
using ReactiveUI;
using System.Reactive.Subjects;

namespace GitHub.ViewModels
{
	/// <summary>
	/// A view model for the <see cref="CommitListViewModel"/> that is displayed in the Graph UI.
	/// </summary>
	public class HistoryViewModel : ReactiveObject, IHistoryViewModel
	{
	    readonly ObservableAsPropertyHelper<bool> isCommitSelected;
	    readonly ObservableAsPropertyHelper<bool> hasCommits;

		/// <summary>
		/// Initializes a new instance of the <see cref="HistoryViewModel"/> class.
		/// </summary>
		/// <param name="selectedCommitViewModel">Receives the selected commit.</param>
		/// <param name="commitFetcher">Commit fetcher to use for the History</param>
		/// <param name="repository">For retrieving the history.</param>
		/// <param name="graphSelection">Selections made in the graph.</param>
		/// <param name="loadMoreCommits">Command that loads more commits.</param>
		public HistoryViewModel(IRepositoryModel repository, ISelectedCommitViewModel selectedCommitViewModel, ICommitFetcher commitFetcher, 
            IReactiveCommand<System.Reactive.Unit> loadMoreCommits, IObservable<GraphSelection> graphSelection)
		{
            Ensure.ArgumentNotNull(repository, "repository");
            Ensure.ArgumentNotNull(selectedCommitViewModel, "selectedCommitViewModel");

		    // Replay(1).RefCount() shares one subscription to the source between the list pipeline
		    // and the selection pipeline below, and replays the latest selection to whichever of
		    // them subscribes later.
		    graphSelection = graphSelection
		        .Where(x => x.Type != GraphSelectionType.UncommittedChanges)
                .Replay(1)
                .RefCount();

		    SelectedCommitViewModel = selectedCommitViewModel;

		    Commits = new CommitListViewModel();
		    hasCommits = Commits.CountChanged
		        .Select(x => x > 0)
                .ToProperty(this, x => x.HasCommits, false);

		    // Every change of the list's selected row, null included, is forwarded to the injected
		    // selected-commit view model.
		    this.WhenAny(x => x.Commits.SelectedCommit, x => x.Value)
		        .Subscribe(x => SelectedCommitViewModel.SelectedCommit = x);

			LoadMoreCommits = loadMoreCommits;


		    // Only a branch selection yields a commit sequence here; other selections map to null,
		    // which WhereNotNull drops, and DistinctUntilChanged skips a consecutive equal
		    // sequence.
		    var listUpdater = graphSelection
                .Select(selection =>
                {
                    var branch = selection.Branch;
                    return branch.Select(b => b.Commits).Or(null);
                })
		        .DistinctUntilChanged()
		        .WhereNotNull()
                .ObserveOn(RxApp.TaskpoolScheduler)
                .Scan(new
                {   
                    replaceAll = true,
                    commits = new List<ICommitModel>(), 
                    commitsToAppend = new List<ICommitModel>()
                }, (prev, newCommits) =>
                {
                    var commits = prev.commits;
                    var newList = newCommits.ToList();

                    // The scan keeps the last full list and chooses between replacing everything
                    // and appending only the new tail. It replaces whenever either list is empty,
                    // the old list is longer, or the first commits differ.
                    if (!commits.Any() || !newList.Any())
                        return new { replaceAll = true, commits = newList, commitsToAppend = new List<ICommitModel>() };

                    if (commits.Count > newList.Count)
                        return new { replaceAll = true, commits = newList, commitsToAppend = new List<ICommitModel>() };

                    var first = commits.First();

                    if (!first.Equals(newList.FirstOrDefault()))
                        return new { replaceAll = true, commits = newList, commitsToAppend = new List<ICommitModel>() };

                    // From here newList[0] equals first, so the loop sets firstReached at index 0
                    // and then compares position by position. An append is chosen only when every
                    // old commit matches up to the old list's last index; for example, old [A,B,C]
                    // and new [A,B,C,D,E] match at i=2 = Count-1, so D and E are appended.
                    var firstReached = false;

                    for (var i = 0; i < newList.Count; i++)
                    {
                        if (newList[i].Equals(first))
                        {
                            firstReached = true;
                        }
                        else if (firstReached)
                        {
                            // If the new list runs past the old one before a decision, as with old
                            // [A] and new [A,B], the loop breaks and the fallback below replaces
                            // everything.
                            if (i >= commits.Count)
                                break;
                            var last = commits[i];
                            if (last.Equals(newList[i]) && commits.Count - 1 == i)
                                return new { replaceAll = false, commits = newList, commitsToAppend = newList.Skip(i + 1).ToList() };

                            if (!last.Equals(newList[i]))
                                return new { replaceAll = true, commits = newList, commitsToAppend = new List<ICommitModel>() };
                        }
                    }

                    return new { replaceAll = true, commits = newList, commitsToAppend = new List<ICommitModel>() };

                })
                .Select(replaceAllAndCommits =>
                {
                    // Only the part that will be used is turned into view models. Select is
                    // deferred, so CreateCommitViewModel runs when the sequence is enumerated, not
                    // at this step.
                    return new
                    {
                        replaceAll = replaceAllAndCommits.replaceAll, 
                        commits = (replaceAllAndCommits.replaceAll ? replaceAllAndCommits.commits : replaceAllAndCommits.commitsToAppend)
                            .Select(c => commitFetcher.CreateCommitViewModel(repository, c))
                    };
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(replaceAllAndCommits =>
                {
                    // This Select applies the change as a side effect and runs once per
                    // subscription. listUpdater is subscribed only through the CombineLatest in
                    // syncer, and that subscription is what makes the list update at all.
                    if (replaceAllAndCommits.replaceAll)
                    {
                        Commits.ReplaceWith(replaceAllAndCommits.commits);
                    }
                    else
                    {
                        Commits.AppendToEnd(replaceAllAndCommits.commits);
                    }
                    return Commits;
                });

            // Reduces a selection to one commit to highlight: the first selected commit for a
            // commit selection, the branch's first commit for a branch selection, and null for
            // anything else.
            var graphSelections = graphSelection
                    .Select(selection =>
                    {
                        switch (selection.Type)
                        {
                            case GraphSelectionType.Commit:
                                var commitSelections = selection.Commits;
                                var firstSelectedCommit = commitSelections.SelectMany(cs => cs.FirstOrDefault().ToOptional());
                                return firstSelectedCommit.Or(null);
                            case GraphSelectionType.Branch:
                                var branch = selection.Branch;
                                var firstCommit = branch.SelectMany(b => b.Commits.FirstOrDefault().ToOptional());
                                return firstCommit.Or(null);
                            default:
                                return (ICommitModel) null;
                        }
                    })
                    .DistinctUntilChanged();

            // CombineLatest emits once both sides have produced a value, then again on each list
            // update or selection change. A selection made before its commits load is therefore
            // applied when the list arrives, and a commit with no matching row is dropped by
            // WhereNotNull.
            var syncer = listUpdater.CombineLatest(graphSelections, (list, selection) => selection)
                .Select(commit => Commits.FirstOrDefault(viewModel => viewModel.Model.Equals(commit)))
                .WhereNotNull()
		        .ObserveOn(RxApp.MainThreadScheduler);
            syncer.Subscribe(viewModel =>
            {
                Commits.SelectedCommit = viewModel;
            });

            isCommitSelected = this.WhenAny(x => x.Commits.SelectedCommit, x => x.Value != null)
		        .ToProperty(this, x => x.IsCommitSelected, false);
		}

		public bool IsCommitSelected => isCommitSelected.Value;

		public bool HasCommits => hasCommits.Value;

		public CommitListViewModel Commits { get; private set; }

		public IReactiveCommand<System.Reactive.Unit> LoadMoreCommits
		{
			get;
			private set;
		}
		public ISelectedCommitViewModel SelectedCommitViewModel { get; private set; }
	}
}
