using System.Collections.Generic;
using GitHub.Helpers;
using GitHub.Models;

namespace GitHub.ViewModels.ComparisonGraph
{
    /// <summary>
    /// What the comparison of the current (feature) branch with its base (compare) branch found:
    /// the two branches, the commits of each since their merge base, the merge bases, and whether
    /// a pull request exists. The blank state has no branches.
    /// </summary>
    public class ComparisonGraphState
    {
        public ComparisonGraphState(
            Optional<Sha> mergeBaseBetweenCurrentAndBase,
            Optional<Sha> mergeBaseBetweenCurrentAndTracking,
            IBranchModel featureBranch,
            IEnumerable<ICommitModel> featureCommits,
            IBranchModel compareBranch,
            IEnumerable<ICommitModel> compareCommits,
            bool hasPullRequest)
        {
            MergeBaseBetweenCurrentAndBase = mergeBaseBetweenCurrentAndBase;
            MergeBaseBetweenCurrentAndTracking = mergeBaseBetweenCurrentAndTracking;
            FeatureBranch = featureBranch;
            FeatureCommits = featureCommits;
            CompareBranch = compareBranch;
            CompareCommits = compareCommits;
            HasPullRequest = hasPullRequest;
        }

        public Optional<Sha> MergeBaseBetweenCurrentAndBase { get; private set; }
        public Optional<Sha> MergeBaseBetweenCurrentAndTracking { get; private set; }
        public IBranchModel FeatureBranch { get; private set; }
        public IEnumerable<ICommitModel> FeatureCommits { get; private set; }
        public IBranchModel CompareBranch { get; private set; }
        public IEnumerable<ICommitModel> CompareCommits { get; private set; }
        public bool HasPullRequest { get; private set; }

        /// <summary>
        /// A state can be drawn when both commit lists were produced.
        /// </summary>
        public bool IsValidState
        {
            get { return FeatureCommits != null && CompareCommits != null; }
        }
    }
}
