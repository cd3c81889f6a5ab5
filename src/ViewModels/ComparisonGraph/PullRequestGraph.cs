/*
 * Holds a pull request's two branches as an immutable pair and folds newly fetched commits into
 * them. SaveCommits returns this graph unchanged when the incoming graph's current branch has a
 * different branch point. Otherwise it rebuilds the graph through WithCurrentBranch and
 * WithBaseBranch for each branch whose NextSha appears in the commit list. Equality and hashing
 * are delegated to Graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GitHub.Helpers;
using GitHub.Models;

namespace GitHub.ViewModels.ComparisonGraph
{
    public class PullRequestGraph : IGraph
    {
        /// <summary>
        /// Holds two entries: index 0 is the current (feature) branch, index 1 the base (compare)
        /// branch, and the current and base properties and the With methods index into it by
        /// position.
        /// </summary>
        readonly IBranch[] branches;
        public string Command { get { return "drawPullRequest"; } }
        public IEnumerable<IBranch> Branches { get { return branches; } }
        public Optional<IBranch> CurrentBranch { get { return branches[0].ToOptional(); } }
        public Optional<IBranch> BaseBranch { get { return branches[1].ToOptional(); } }
        /// <summary>
        /// A new empty array is built on each read, so this graph offers no buttons.
        /// </summary>
        public IEnumerable<Button> Buttons { get { return new Button[]{}; } }

        public IGraph SaveCommits(IGraph graph, IEnumerable<ICommitModel> commits)
        {
            // Yields this graph only when both current branches are present and their
            // BranchPointSha values differ, which makes the save below return this graph
            // unchanged.
            var invalidated = CurrentBranch.SelectMany(oldBranch => graph.CurrentBranch.SelectMany(newBranch => (oldBranch.BranchPointSha.Equals(newBranch.BranchPointSha) ? null : this).ToOptional()));

            Func<Optional<string>, Optional<List<ICommitModel>>> commitsFromSha = sha => sha
                .SelectMany(branchPoint =>
                {
                    // Keeps the commits from the one matching the sha onward; for commits A, B, C
                    // and sha B this gives B, C. No match gives an empty list, which is turned
                    // into no result for that branch.
                    var f = commits.SkipWhile(c => c.Sha.FullSha != branchPoint).ToList();
                    return (f.Count == 0 ? null : f).ToOptional();
                });
            var currentBranch = branches[0];
            var baseBranch = branches[1];

            return invalidated.If(
                g => g,
                () =>
                {
                    var h = commitsFromSha(currentBranch.NextSha.ToOptional())
                        .Select(cs => WithCurrentBranch(currentBranch.WithCommits(cs).ToOptional()));
                    var i = commitsFromSha(baseBranch.NextSha.ToOptional())
                        .Select(cs => WithBaseBranch(baseBranch.WithCommits(cs).ToOptional()));
                    // Combines the two per-branch results with Merge and falls back to this graph
                    // via Or.
                    return h.Merge(i).Or(this);
                }
            );
        }

        public IGraph WithCurrentBranch(Optional<IBranch> currentBranch)
        {
            return currentBranch.If(
                nBranch => new PullRequestGraph(nBranch, branches[1]),
                () => this
            );
        }

        public IGraph WithBaseBranch(Optional<IBranch> baseBranch)
        {
            return baseBranch.If(
                bBranch => new PullRequestGraph(branches[0], bBranch),
                () => this
            );
        }

        public PullRequestGraph(IBranch feature, IBranch compare)
        {
            feature.ArgumentNotNull("feature");
            compare.ArgumentNotNull("compare");
            branches = new[] { feature, compare };
        }

        public override bool Equals(object obj)
        {
            return Graph.Equals(this, (IGraph)obj);
        }

        public override int GetHashCode()
        {
            return Graph.GetHashCode(this);
        }
    }
}
