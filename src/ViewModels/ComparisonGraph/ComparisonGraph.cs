/*
 * Models the graph of two branches, a current one and a base it is compared against, kept in a
 * two-element array with current at index 0 and base at index 1. Each With method returns a new
 * ComparisonGraph that replaces one slot. SaveCommits returns this same instance when the other
 * graph's current branch point differs or no commits match, so callers must keep the returned
 * graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GitHub.Helpers;
using GitHub.Models;

namespace GitHub.ViewModels.ComparisonGraph
{
    public class ComparisonGraph : IGraph
    {
        readonly IBranch[] branches;

        public string Command => "drawComparison";

        public IEnumerable<IBranch> Branches => branches;

        public Optional<IBranch> CurrentBranch => branches[0].ToOptional();

        public Optional<IBranch> BaseBranch => branches[1].ToOptional();

        /// <summary>
        /// UpdateButton takes the base first, so index 1 is passed before index 0.
        /// </summary>
        public IEnumerable<Button> Buttons => new[] { Button.UpdateButton(branches[1], branches[0]), Button.ViewBranchButton(), Button.PublishOrSyncButton(branches[0]) };

        public IGraph SaveCommits(IGraph graph, IEnumerable<ICommitModel> commits)
        {
            // ob holds this graph only when both graphs have a current branch and their
            // BranchPointSha values differ; in that case the commits are not applied.
            var ob = CurrentBranch.SelectMany(o =>
                graph.CurrentBranch.SelectMany(n =>
                    (!o.BranchPointSha.Equals(n.BranchPointSha) ? this : null).ToOptional()));

            Func<Optional<string>, Optional<List<ICommitModel>>> commitsFromSha =
                sha => sha.SelectMany<List<ICommitModel>>(branchPoint =>
                {
                    var newCommits = commits.SkipWhile(c => c.Sha.FullSha != sha).ToList();
                    return (newCommits.Count == 0 ? null : newCommits).ToOptional();
                });

            var currentBranch = branches[0];
            var baseBranch = branches[1];

            return ob.If<IGraph>(g => g, () =>
            {
                // Only when ob is empty are the current and base branches matched against the
                // commits. Each is matched on its own NextSha and builds its own graph from this
                // one.
                var gc =
                    from c in commitsFromSha(currentBranch.NextSha.ToOptional())
                    select WithCurrentBranch(currentBranch.WithCommits(c).ToOptional());

                var gb =
                    from b in commitsFromSha(baseBranch.NextSha.ToOptional())
                    select WithBaseBranch(baseBranch.WithCommits(b).ToOptional());

                // Both results go to Optional.Merge, and Or falls back to this graph.
                return Optional.Merge(gc, gb).Or(this);
            });
        }

        public IGraph WithCurrentBranch(Optional<IBranch> currentBranch)
        {
            // Replaces slot 0 and keeps the base in slot 1; an empty argument returns this.
            return currentBranch.If(nBranch => new ComparisonGraph(nBranch, branches[1]), () => this);
        }

        public IGraph WithBaseBranch(Optional<IBranch> baseBranch)
        {
            return baseBranch.If(bBranch => new ComparisonGraph(branches[0], bBranch), () => this);
        }

        public ComparisonGraph(IBranch current, IBranch @base)
        {
            Ensure.ArgumentNotNull(current, nameof(current));
            Ensure.ArgumentNotNull(@base, nameof(@base));

            branches = new[] { current, @base };
        }

        public override bool Equals(object obj)
        {
            return Graph.Equals(this, obj as IGraph);
        }

        public override int GetHashCode()
        {
            return Graph.GetHashCode(this);
        }
    }
}
