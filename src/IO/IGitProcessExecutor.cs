using System;

namespace GitHub.IO
{
    /// <summary>
    /// Runs git with a command line (see CommandArguments) in a working directory.
    /// </summary>
    public interface IGitProcessExecutor
    {
        ObservableProcess Execute(string arguments, bool logOutput);
        ObservableProcess Execute(string arguments, string workingDirectory, bool logOutput);

        /// <summary>
        /// Runs a command that reports progress (clone, fetch, pull, checkout). Git's progress
        /// lines move the value from firstSegment to 100; failures come out as the exceptions of
        /// GitProcessErrorFilter.
        /// </summary>
        IObservable<ProgressResult> ExecuteProgress(string arguments, string progressText, string workingDirectory, int firstSegment);
    }
}
