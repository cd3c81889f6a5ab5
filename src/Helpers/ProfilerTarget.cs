using NLog.Targets;

namespace GitHub.Helpers
{
    /// <summary>
    /// The target for profiler measurements, assignable on the log manager.
    /// </summary>
    public class ProfilerTarget : TargetWithLayout
    {
    }
}
