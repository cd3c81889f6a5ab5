/*
 * A graph with no command, branches or buttons, which GraphDifferential treats as undrawable, so
 * any change from or to it is a full redraw. Only setting a current branch leaves this state:
 * WithCurrentBranch starts a BranchGraph, while saved commits or a base branch are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using GitHub.Helpers;
using GitHub.Models;

namespace GitHub.ViewModels.ComparisonGraph
{
    /// <summary>
    /// The graph of a state that cannot be drawn: no branches and no buttons. It has no command,
    /// so it is never sent to the view.
    /// </summary>
    public class EmptyGraph : IGraph
    {
        public string Command
        {
            get { return null; }
        }

        public IEnumerable<IBranch> Branches
        {
            get { return Enumerable.Empty<IBranch>(); }
        }

        public Optional<IBranch> CurrentBranch
        {
            get { return Optional.None<IBranch>(); }
        }

        public Optional<IBranch> BaseBranch
        {
            get { return Optional.None<IBranch>(); }
        }

        public IEnumerable<Button> Buttons
        {
            get { return Enumerable.Empty<Button>(); }
        }

        public IGraph SaveCommits(IGraph graph, IEnumerable<ICommitModel> commits)
        {
            return this;
        }

        public IGraph WithCurrentBranch(Optional<IBranch> currentBranch)
        {
            return currentBranch.If<IGraph>(branch => new BranchGraph(branch), () => this);
        }

        public IGraph WithBaseBranch(Optional<IBranch> baseBranch)
        {
            // A base branch set here is lost, so it has to be set on the graph that
            // WithCurrentBranch returns.
            return this;
        }

        public override bool Equals(object obj)
        {
            // Equals and GetHashCode both go through Graph, so they must change together.
            return Graph.Equals(this, obj as IGraph);
        }

        public override int GetHashCode()
        {
            return Graph.GetHashCode(this);
        }
    }
}
