using NLog.Targets;

namespace GitHub.Helpers
{
    /// <summary>
    /// The target for exception reports. A log event whose IsFatalExceptionProperty property is true
    /// reports the exception that ended the program.
    /// </summary>
    public class HaystackTarget : Target
    {
        public const string IsFatalExceptionProperty = "IsFatalException";
    }
}
