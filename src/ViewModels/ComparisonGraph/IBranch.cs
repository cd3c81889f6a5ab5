/*
 * Describes a branch with its commits, local commits, load flags and SHAs, all get-only, so
 * changes go through WithCommits and WithHasLoadedAllCommits, which return an IBranch.
 */
using System.Collections.Generic;
using GitHub.Models;
using GitHub.Helpers;
using LibGit2Sharp;

namespace GitHub.ViewModels.ComparisonGraph
{
    public interface IBranch
    {
        string Name { get; }
        string DisplayName { get; }
        /// <summary>
        /// Optional, so a branch may carry no synced SHA.
        /// </summary>
        Optional<Sha> SyncedSha { get; }

        IList<ICommitModel> Commits { get; }
        IList<ICommitModel> LocalCommits { get; }

        bool IsValid { get; }
        string NextSha { get; }

        bool HasTriedLoadingCommits { get; }
        bool HasLoadedAllCommits { get; }

        IBranch WithHasLoadedAllCommits(bool hasLoadedCommits);
        IBranch WithCommits(IList<ICommitModel> commits);
        Optional<Sha> BranchPointSha { get; }
    }
}
