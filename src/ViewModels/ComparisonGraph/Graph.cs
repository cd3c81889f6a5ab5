/*
 * Compares and hashes graphs by value. Equals matches the command with ==, then the branches and
 * buttons in order. GetHashCode mixes only the command and the branches, so graphs that Equals
 * calls equal also hash alike.
 */
using System.Linq;

namespace GitHub.ViewModels.ComparisonGraph
{
    /// <summary>
    /// Value equality of graphs: the same drawing command, branches and buttons.
    /// </summary>
    public static class Graph
    {
        public static bool Equals(IGraph graph, IGraph other)
        {
            if (ReferenceEquals(graph, other)) return true;
            if (graph == null || other == null) return false;

            return graph.Command == other.Command
                && graph.Branches.SequenceEqual(other.Branches)
                && graph.Buttons.SequenceEqual(other.Buttons);
        }

        public static int GetHashCode(IGraph graph)
        {
            unchecked
            {
                // A null command counts as 0. Each branch then multiplies the running value by 397
                // and XORs in its own hash, wrapping on overflow inside unchecked.
                var hashCode = graph.Command != null ? graph.Command.GetHashCode() : 0;
                foreach (var branch in graph.Branches)
                    hashCode = (hashCode * 397) ^ branch.GetHashCode();
                return hashCode;
            }
        }
    }
}
