/*
 * Describes a comparison graph: its branches, optional current and base branch, command text and
 * buttons, with With methods returning an IGraph for new branch choices.
 */
using System.Collections.Generic;
using GitHub.Models;
using GitHub.Helpers;
using GitHub.Extensions;
using GitHub.ViewModels;

namespace GitHub.ViewModels.ComparisonGraph
{
    public interface IGraph
    {
        IGraph WithCurrentBranch(Optional<IBranch> currentBranch);
        string Command { get; }
        IEnumerable<IBranch> Branches { get; }
        Optional<IBranch> CurrentBranch { get; }
        Optional<IBranch> BaseBranch { get; }
        IEnumerable<Button> Buttons { get; }

        /// <summary>
        /// Takes a graph argument besides the instance it is called on, plus commits, and returns
        /// an IGraph.
        /// </summary>
        IGraph SaveCommits(IGraph graph, IEnumerable<ICommitModel> commits);
        IGraph WithBaseBranch(Optional<IBranch> baseBranch);
    }
}
