/*
 * Immutable description of what is selected in the comparison graph: one commit on a branch, a
 * whole branch with its commits, or uncommitted changes with neither. Equality and hashing combine
 * the type, the ordered commit sequence and the branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.ViewModels.ComparisonGraph;

namespace GitHub.Models
{
    public sealed class GraphSelection : IEquatable<GraphSelection>
    {
        public GraphSelectionType Type { get; private set; }
        public Optional<IReadOnlyList<ICommitModel>> Commits { get; private set; }
        public Optional<IBranch> Branch { get; private set; }

        public GraphSelection(ICommitModel commit, IBranch branch)
        {
            Type = GraphSelectionType.Commit;
            // Wraps the single commit in a one-item list so it has the same Commits shape as a
            // branch selection.
            Commits = new[] {commit}.ToList();
            Branch = branch.ToOptional();
        }

        public GraphSelection(IBranch branch)
        {
            Type = GraphSelectionType.Branch;
            Branch = branch.ToOptional();
            // Derived from Branch, so Commits has a value exactly when Branch does.
            Commits = Branch.Select(b => b.Commits.AsReadOnlyList());
        }

        GraphSelection()
        {
            Type = GraphSelectionType.UncommittedChanges;
        }

        public static GraphSelection UncommittedChanges()
        {
            return new GraphSelection();
        }

        public override bool Equals(object obj)
        {
            var other = obj as GraphSelection;
            if (other == null)
                return false;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            // Order-sensitive rolling hash. For commits A then B it is (17*31 + hA)*31 + hB,
            // wrapping on overflow because of unchecked. Absent commits contribute 0.
            var commitsHash = Commits.HasValue
                ? Commits.Value.Aggregate(17, (h, c) => unchecked(h * 31 + (c == null ? 0 : c.GetHashCode())))
                : 0;
            return Type.GetHashCode() ^ commitsHash ^ Branch.GetHashCode();
        }

        public bool Equals(GraphSelection other)
        {
            if (other == null)
                return false;

            // When commits are present here, they are compared element by element and in order;
            // when they are absent here, the other selection must lack them as well.
            return Type == other.Type
                   && Commits.If(c => c.SequenceEqual(other.Commits.Value),
                       () => !other.Commits.HasValue)
                   && Branch.Equals(other.Branch);
        }
    }
}
