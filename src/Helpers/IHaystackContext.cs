namespace GitHub.Helpers
{
    /// <summary>
    /// What the exception-report target (HaystackTarget) reports from: the log manager.
    /// </summary>
    public interface IHaystackContext
    {
    }
}
