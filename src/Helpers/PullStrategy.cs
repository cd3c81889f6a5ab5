namespace GitHub.Helpers
{
    /// <summary>
    /// How a pull brings in the remote's commits. A branch without merge commits of its own is
    /// brought up to date by rebasing its commits onto the remote's (FastForward is that rebase,
    /// so the history stays a line); Merge merges.
    /// </summary>
    public enum PullStrategy
    {
        Merge,
        Rebase,
        FastForward = Rebase
    }
}
