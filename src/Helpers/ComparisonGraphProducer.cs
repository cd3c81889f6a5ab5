/*
 * Builds a deferred operation that looks up two branches, finds their merge base and the current
 * branch's merge base with its tracked branch, and loads commit lists into a ComparisonGraphState;
 * GetGraph then turns such a state into a graph. The private helpers each wrap one primitive
 * lookup and pass Pure as its continuation, so each returns an operation whose result is the
 * lookup's value. CreateGraphState combines them with Operation.Zip and SelectMany, so nothing is
 * fetched until the returned operation is run. GetGraph is separate and only reads an already
 * built state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GitHub.Models;
using GitHub.Services;
using GitHub.ViewModels.ComparisonGraph;

namespace GitHub.Helpers
{
    public static class ComparisonGraphProducer
    {
        private static IOperation<Optional<IBranchModel>> GetBranch(Optional<string> name)
        {
            // With a name present this wraps a branch lookup; with none it returns an operation
            // yielding null, so the caller's Optional.Zip sees a missing branch and falls back to
            // the blank state.
            return name.If(n => new GetBranch<Optional<IBranchModel>>(n, Pure), () => Pure<Optional<IBranchModel>>(null));
        }

        private static IOperation<Optional<IBranchModel>> GetBranch(Optional<RemoteAndBranchName> remoteAndName)
        {
            return remoteAndName.
                If(n => new GetBranch<Optional<IBranchModel>>(n.RemoteName, n.BranchName, Pure), () => Pure<Optional<IBranchModel>>(null));
        }

        private static IOperation<Optional<Sha>> FindMergeBase(Sha a, Sha b)
        {
            return new FindMergeBase<Optional<Sha>>(a, b, Pure);
        }

        private static IOperation<IEnumerable<ICommitModel>> GetCommits(Sha latest, Optional<Sha> mergeBase)
        {
           return new GetCommits<IEnumerable<ICommitModel>>(latest, mergeBase, Pure);
        }

        /// <summary>
        /// Wraps a finished value in Return; used as the continuation of every primitive and for
        /// constant results such as the blank state.
        /// </summary>
        private static IOperation<TRet> Pure<TRet>(TRet value)
        {
            return new Return<TRet>(value);
        }

        public static IOperation<ComparisonGraphState> CreateGraphState(Optional<string> currentName, Optional<RemoteAndBranchName> baseName, bool pr)
        {
            // Fallback state with no branches, no merge bases and empty commit lists, still
            // carrying the pull request flag; returned when either branch is missing or has no
            // tip.
            var blank = Pure(new ComparisonGraphState(null, null,
                null, Enumerable.Empty<ICommitModel>(), null,
                Enumerable.Empty<ICommitModel>(), pr));

            // The inner lambda itself returns an operation, so the zipped result is an operation
            // of an operation, which the trailing SelectMany(x => x) flattens into one.
            return
                Operation.Zip(
                    GetBranch(currentName),
                    GetBranch(baseName),
                    (maybeCurrent, maybeBase) =>
                    Optional.Zip(maybeCurrent, maybeBase, (currentBranch, baseBranch) =>
                        {
                            if (currentBranch.TipSha == null || baseBranch.TipSha == null)
                                return blank;
                            Optional<Sha> trackingBranchTipSha = Optional.ToOptional(currentBranch.TrackedBranch, x => x.TipSha);

                            // Merge base between the current tip and its tracked branch's tip, or
                            // None without a tracked branch; it is shared by all three branches
                            // below.
                            var findSyncedSha = trackingBranchTipSha.
                                If(
                                    sha => FindMergeBase(currentBranch.TipSha, sha),
                                    () => Pure(Optional.None<Sha>()));

                            // Comparing a branch with itself: there is no merge base, so its full
                            // history from the tip is loaded once and used for both sides.
                            if (Object.Equals(currentBranch, baseBranch))
                            {
                                var commits = GetCommits(currentBranch.TipSha, null);
                                return Operation
                                    .Zip(
                                        commits,
                                        findSyncedSha,
                                        (commitz, syncedSha) =>
                                        {
                                            // Materialized once so both sides of the state hold
                                            // the same list instead of enumerating the lookup
                                            // result twice.
                                            var enumerated = commitz.ToList();
                                            return new ComparisonGraphState(null, syncedSha,
                                                currentBranch, enumerated,
                                                baseBranch, enumerated, pr);
                                        });
                            }
                            // Distinct branches: when a merge base exists, each side loads only
                            // commits from its tip back to that base, for example feature and
                            // master sharing base B each list just their own commits after B.
                            return FindMergeBase(currentBranch.TipSha, baseBranch.TipSha)
                            .SelectMany(merge => merge
                                .If(mergeBase =>
                                    Operation
                                        .Zip(GetCommits(currentBranch.TipSha, mergeBase), GetCommits(baseBranch.TipSha, mergeBase),
                                             findSyncedSha,
                                             (currentCommits, baseCommits, syncedSha) => new ComparisonGraphState(mergeBase,
                                                 syncedSha.If(x => x, () => null),
                                                 currentBranch,
                                                 currentCommits,
                                                 baseBranch,
                                                 baseCommits, pr)),
                                () =>
                                    Operation.Zip(
                                        GetCommits(currentBranch.TipSha, null),
                                        findSyncedSha,
                                        (commits, syncedSha) =>
                                        {
                                            // No common ancestor: the current branch's full
                                            // history stands in for both sides and the merge base
                                            // stays null.
                                            var enumerated = commits.ToList();
                                            return new ComparisonGraphState(null, syncedSha,
                                                currentBranch, enumerated,
                                                baseBranch, enumerated, pr);
                                        })));
                        })
                        .Or(blank))
                .SelectMany(x => x);
        }

        /// <summary>
        /// Checks run in order: an invalid state gives an empty graph, a missing branch gives a
        /// single placeholder "master" branch, equal branches give one branch, and otherwise a
        /// two-branch graph, chosen by the pull request flag.
        /// </summary>
        public static IGraph GetGraph(ComparisonGraphState state)
        {
            if (!state.IsValidState)
                return new EmptyGraph();

            if (state.FeatureBranch == null || state.CompareBranch == null)
                return new BranchGraph(new Branch("master", null, null, null));

            if (state.FeatureBranch.Equals(state.CompareBranch))
                return new BranchGraph(new Branch(
                        state.FeatureBranch.Name,
                        state.MergeBaseBetweenCurrentAndTracking,
                        state.MergeBaseBetweenCurrentAndBase,
                        state.FeatureCommits));

            var current = new Branch(
                    state.FeatureBranch.Name,
                    state.MergeBaseBetweenCurrentAndTracking,
                    state.MergeBaseBetweenCurrentAndBase,
                    state.FeatureCommits);
            // Unlike the current branch, the compare branch gets its own tip sha in the second
            // slot instead of a tracking merge base.
            var compare = new Branch(
                    state.CompareBranch.Name,
                    new Sha((string)state.CompareBranch.TipSha),
                    state.MergeBaseBetweenCurrentAndBase,
                    state.CompareCommits);

            if (!state.HasPullRequest)
                return new ComparisonGraph(current, compare);

            return new PullRequestGraph(current, compare);
        }
    }
}
