namespace GitHub.Helpers
{
    /// <summary>
    /// How much a profiler entry matters.
    /// </summary>
    public enum Importance
    {
        Low,
        High
    }
}
