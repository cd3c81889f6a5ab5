namespace GitHub.Helpers
{
    /// <summary>
    /// How a pull brings in the remote's commits: only Rebase passes --rebase; the others let
    /// git merge (which fast-forwards when the branch has no commits of its own).
    /// </summary>
    public enum PullStrategy
    {
        Merge,
        Rebase,
        FastForward
    }
}
