/*
 * Extension methods that turn an IGraph into a GraphSelection. Each method tries candidates in a
 * fixed order and falls back to an uncommitted-changes selection when no candidate has a value.
 * Branch lookup by name feeds the branch-based selection.
 */
using System;
using System.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.ViewModels.ComparisonGraph;

namespace GitHub.Models
{
    public static class GraphExtensions
    {
        public static GraphSelection SelectionWithCommit(this IGraph graph, string sha)
        {
            // Takes only the first commit on the branch whose Sha, cast to string, equals the
            // given text; an absent branch yields an absent selection.
            Func<Optional<IBranch>, Optional<GraphSelection>> commitWithSha = branch =>
                branch.SelectMany(b => Optional.ToOptional(
                    b.Commits.FirstOrDefault(c => (string)c.Sha == sha),
                    c => new GraphSelection(c, b)));

            Func<Optional<IBranch>, Optional<GraphSelection>> firstCommit = branch =>
                branch.SelectMany(b => Optional.ToOptional(
                    b.Commits.FirstOrDefault(),
                    c => new GraphSelection(c, b)));

            // Candidates are listed in this order: the SHA match on the current branch, the SHA
            // match on the base branch, the first commit of the current branch, then the first
            // commit of the base branch. For example, if the SHA exists only on the base branch,
            // that commit is chosen together with the base branch.
            return
                Optional.Merge(
                    Optional.Merge(
                        Optional.Merge(commitWithSha(graph.CurrentBranch), commitWithSha(graph.BaseBranch)),
                        firstCommit(graph.CurrentBranch)),
                    firstCommit(graph.BaseBranch))
                .Or(GraphSelection.UncommittedChanges());
        }

        public static GraphSelection SelectionWithCurrentBranch(this IGraph graph)
        {
            return SelectionWithBranch(graph.CurrentBranch);
        }

        public static GraphSelection SelectionWithBranch(this IGraph graph, string branch)
        {
            return SelectionWithBranch(graph.BranchWithName(branch));
        }

        static GraphSelection SelectionWithBranch(Optional<IBranch> branch)
        {
            return branch.Select(b => new GraphSelection(b))
                .Or(GraphSelection.UncommittedChanges());
        }

        public static Optional<IBranch> BranchWithName(this IGraph graph, string branchName)
        {
            // Uses the first branch whose Name matches exactly with string ==; any later branches
            // with the same name are ignored.
            return graph.Branches.FirstOrDefault(b => b.Name == branchName).ToOptional();
        }
    }
}
