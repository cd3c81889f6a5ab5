/*
 * Declares one increment per tracked action. Each takes no arguments and returns nothing, so
 * callers only report that the action happened.
 */
namespace GitHub.Helpers
{
    /// <summary>
    /// Counts how often the program's features are used.
    /// </summary>
    public interface IUsageTracker
    {
        /// <summary>
        /// Every action has its own member, so tracking a new action means adding a member here and
        /// in every implementation.
        /// </summary>
        void IncrementLaunchCount();
        void IncrementBranchSwitchCount();
        void IncrementCommitCount();
        void IncrementPartialCommitCount();
        void IncrementDiscardChangesCount();
        void IncrementLfsDiffCount();
        void IncrementMergeCommitCount();
        void IncrementMergeConflictCount();
        void IncrementOpenInEditorCount();
        void IncrementOpenInExplorerCount();
        void IncrementOpenInShellCount();
        void IncrementShellLaunchCount();
        void IncrementSyncCount();
        void IncrementTutorialRunCount();
        void IncrementUpstreamPullRequestCount();
        void IncrementNumberOfOpenedURLs();
    }
}
