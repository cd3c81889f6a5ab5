using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using GitHub.Models;

namespace GitHub.ViewModels.ComparisonGraph
{
    /// <summary>
    /// How the drawn graph changes into the next one: either a redraw, or per branch (in the order
    /// of After.Branches) the commits to remove and the new commits to insert on top, with the new
    /// synced sha when it moved.
    /// </summary>
    public class GraphDifferential
    {
        static readonly ICommitModel[][] none = new ICommitModel[0][];

        GraphDifferential(IGraph after, bool redraw, ICommitModel[][] toDelete, ICommitModel[][] toInsert, Sha syncedSha)
        {
            After = after;
            Redraw = redraw;
            ToDelete = toDelete;
            ToInsert = toInsert;
            SyncedSha = syncedSha;
        }

        public IGraph After { get; private set; }

        public bool Redraw { get; private set; }

        public ICommitModel[][] ToDelete { get; private set; }

        public ICommitModel[][] ToInsert { get; private set; }

        /// <summary>
        /// The current branch's new synced sha, or null when it did not change.
        /// </summary>
        public Sha SyncedSha { get; private set; }

        public bool NextGraphIsValid
        {
            get { return IsDrawable(After); }
        }

        /// <summary>
        /// Nothing drawn yet: the next graph is drawn in full.
        /// </summary>
        public static GraphDifferential Calculate()
        {
            return new GraphDifferential(new EmptyGraph(), true, none, none, null);
        }

        public static GraphDifferential Calculate(IGraph before, IGraph after)
        {
            var redraw = new GraphDifferential(after ?? new EmptyGraph(), true, none, none, null);

            if (!IsDrawable(before) || !IsDrawable(after) || before.Command != after.Command)
                return redraw;

            var oldBranches = before.Branches.ToList();
            var newBranches = after.Branches.ToList();
            if (!oldBranches.Select(b => b.Name).SequenceEqual(newBranches.Select(b => b.Name)))
                return redraw;

            var toDelete = new ICommitModel[newBranches.Count][];
            var toInsert = new ICommitModel[newBranches.Count][];
            for (int i = 0; i < newBranches.Count; i++)
            {
                var oldBranch = oldBranches[i];
                var newBranch = newBranches[i];
                if (!oldBranch.BranchPointSha.Equals(newBranch.BranchPointSha))
                    return redraw;

                var oldShas = new HashSet<Sha>(oldBranch.Commits.Select(c => c.Sha));
                var newShas = new HashSet<Sha>(newBranch.Commits.Select(c => c.Sha));
                var kept = oldBranch.Commits.Where(c => newShas.Contains(c.Sha)).Select(c => c.Sha).ToList();

                // The commits both graphs hold must keep their order, or the history was rewritten.
                if (!kept.SequenceEqual(newBranch.Commits.Where(c => oldShas.Contains(c.Sha)).Select(c => c.Sha)))
                    return redraw;
                if (kept.Count == 0 && oldShas.Count > 0)
                    return redraw;

                // New commits go on top. Those after the last kept one are earlier commits the view
                // loaded itself (GetCommitsBefore); one between kept commits needs a redraw.
                var inserted = newBranch.Commits.TakeWhile(c => !oldShas.Contains(c.Sha)).ToArray();
                var lastKept = kept.Count == 0 ? null : kept[kept.Count - 1];
                if (newBranch.Commits
                        .SkipWhile(c => !oldShas.Contains(c.Sha))
                        .TakeWhile(c => c.Sha != lastKept)
                        .Any(c => !oldShas.Contains(c.Sha)))
                    return redraw;

                toDelete[i] = oldBranch.Commits.Where(c => !newShas.Contains(c.Sha)).ToArray();
                toInsert[i] = inserted;
            }

            var oldSynced = before.CurrentBranch.SelectMany(b => b.SyncedSha);
            var newSynced = after.CurrentBranch.SelectMany(b => b.SyncedSha);
            if (oldSynced.Equals(newSynced))
                return new GraphDifferential(after, false, toDelete, toInsert, null);
            // A branch that stopped being published has no synced sha to send.
            if (!newSynced.HasValue)
                return redraw;
            return new GraphDifferential(after, false, toDelete, toInsert, newSynced.Value);
        }

        static bool IsDrawable(IGraph graph)
        {
            return graph != null && graph.Command != null && graph.Branches.Any();
        }
    }

    public static class GraphDifferentialExtensions
    {
        /// <summary>
        /// The differential of each graph against the one before it; the first is a redraw.
        /// </summary>
        public static IObservable<GraphDifferential> ScanForNextGraph(this IObservable<IGraph> graphs)
        {
            return graphs.Scan(GraphDifferential.Calculate(), (previous, next) => GraphDifferential.Calculate(previous.After, next));
        }
    }
}
