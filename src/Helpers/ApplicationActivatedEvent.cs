namespace GitHub.Helpers
{
    /// <summary>
    /// Published on the event aggregator each time the program's window becomes the active one.
    /// </summary>
    public class ApplicationActivatedEvent
    {
    }
}
