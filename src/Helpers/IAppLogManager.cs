using System;
using NLog.Targets;

namespace GitHub.Helpers
{
    /// <summary>
    /// Initializes the NLog system, making the default Logger instance available via <see cref="LogManager"/> and sets up targets.
    /// </summary>
    public interface IAppLogManager : IHaystackContext, IDisposable
    {
        /// <summary>
        /// Configures and initializes the logging system.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Settable, like HaystackTarget and ProfilerTarget, so these can be assigned after the
        /// manager is constructed.
        /// </summary>
        IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Gets the target with layout (i.e. the file target).
        /// </summary>
        TargetWithLayout Target { get; }

        /// <summary>
        /// Separate from Target, which is the layout (file) target.
        /// </summary>
        HaystackTarget HaystackTarget { get; set; }

        /// <summary>
        /// An assignable profiler target that can be replaced through its setter.
        /// </summary>
        ProfilerTarget ProfilerTarget { get; set; }

        /// <summary>
        /// Flushs in-flight trace messages before process exits (default is to drop in-flight messages).
        /// </summary>
        void FlushLogBeforeExit();

        /// <summary>
        /// Dumps all "rolling buffer" events (<see cref="RollingBufferTarget"/>) to a file on the Desktop.
        /// </summary>
        void SpillTheLogToDesktop();
    }
}
