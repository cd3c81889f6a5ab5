/*
 * Models a branch as its name, optional synced sha, branch point and commit list in list order,
 * and treats the commits ahead of the synced sha as local. WithCommits and WithHasLoadedAllCommits
 * build new branches rather than changing this one, so local commits are recomputed for each.
 * BranchEx adds a published check and slicing of commits after a given sha. Json.NET attributes
 * expose the synced sha as a plain string and hide derived members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Extensions;
using Newtonsoft.Json;

namespace GitHub.ViewModels.ComparisonGraph
{
    public static class BranchEx
    {
        public static bool IsPublished(this IBranch branch)
        {
            // True exactly when SyncedSha holds a value.
            return branch.SyncedSha.If(_ => true, () => false);
        }

        /// <summary>
        /// Returns the commits after the first one whose sha string matches, e.g. commits A, B, C
        /// with sha B give C. An unmatched sha gives an empty list.
        /// </summary>
        public static IReadOnlyList<ICommitModel> CommitsBeforeSha(this IBranch branch, string sha)
        {
            var commit = branch.Commits.FirstOrDefault(c => (string)c.Sha == sha);
            return commit != null
                ? branch.Commits.Skip(branch.Commits.IndexOf(commit) + 1).AsReadOnlyList()
                : new List<ICommitModel>();
        }
    }

    public class Branch : IBranch, IEquatable<Branch>
    {
        private readonly string name;
        private readonly Optional<Sha> syncedSha;
        private readonly IList<ICommitModel> commits;
        private readonly IList<ICommitModel> localCommits;

        public Branch(string name, Optional<Sha> syncedSha, Optional<Sha> branchPointSha, IEnumerable<ICommitModel> commits)
            : this(name, syncedSha, branchPointSha, commits, false)
        {
        }

        public Branch(string name, Optional<Sha> syncedSha, Optional<Sha> branchPointSha, IEnumerable<ICommitModel> commits, bool hasLoadedAllCommits)
        {
            Ensure.ArgumentNotNull(name, "name");

            this.name = name;
            this.syncedSha = syncedSha;

            HasLoadedAllCommits = hasLoadedAllCommits;
            BranchPointSha = branchPointSha;
            // A null sequence becomes an empty list, so Commits is never null.
            this.commits = commits != null ? commits.ToList() : new List<ICommitModel>();
            // Takes commits from the front until the synced sha is met. For A, B, C synced at B
            // the local commits are just A; with no synced sha, or one not in the list, all
            // commits are local.
            localCommits = this.commits
                .TakeWhile(commit => !commit.Sha.ToOptional().Equals(syncedSha))
                .ToList();
        }

        public Optional<Sha> BranchPointSha { get; private set; }

        public string Name { get { return name; } }

        public string DisplayName => Name;

        [JsonIgnore]
        public Optional<Sha> SyncedSha { get { return syncedSha; } }

        [JsonProperty(PropertyName = "syncedSHA")]
        public string SyncedShaString
        {
            // Null when the branch has no synced sha, otherwise the full sha text.
            get { return SyncedSha.If(x => x.FullSha, () => null); }
        }

        [JsonIgnore]
        public IList<ICommitModel> LocalCommits { get { return localCommits; } }

        [JsonIgnore]
        public bool IsValid { get { return commits != null; } }

        public IList<ICommitModel> Commits { get { return commits; } }

        [JsonIgnore]
        public string NextSha
        {
            // The first parent of the last loaded commit, where the next page of history would
            // start. With no commits it falls back to the branch point sha or null.
            get { return Commits.LastOrDefault() != null ? Commits.Last().ParentShas.FirstOrDefault() : BranchPointSha.Or(null); }
        }

        public bool HasTriedLoadingCommits
        {
            // True once commits are present or the branch is marked fully loaded, even if that
            // load returned nothing.
            get { return HasLoadedAllCommits || Commits.Any(); }
        }

        public bool HasLoadedAllCommits
        {
            get;
            private set;
        }

        public IBranch WithHasLoadedAllCommits(bool hasLoadedAllCommits)
        {
            return new Branch(Name, SyncedSha, BranchPointSha, Commits, hasLoadedAllCommits);
        }

        public IBranch WithCommits(IList<ICommitModel> newCommits)
        {
            // New commits are appended after the existing ones, so list order is kept across
            // pages.
            return new Branch(Name, SyncedSha, BranchPointSha, Commits.Concat(newCommits), HasLoadedAllCommits);
        }

        public bool Equals(Branch other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Branch point and the loaded flag are not compared; only name, synced sha and the
            // commit sequence decide equality.
            return string.Equals(name, other.name) && Equals(syncedSha, other.syncedSha) && Commits.SequenceEqual(other.Commits);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Branch)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (name != null ? name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ syncedSha.If(x => x.GetHashCode(), () => 0);
                // Uses the commit count rather than the commit contents, which stays consistent
                // with Equals because equal sequences have equal counts.
                hashCode = (hashCode * 397) ^ (commits != null ? commits.Count : 0);
                return hashCode;
            }
        }
    }
}
