using System;

namespace GitHub.IO
{
    /// <summary>
    /// A process that ended with a non-zero exit code. Output holds what it wrote to standard
    /// output and standard error.
    /// </summary>
    public class ProcessException : Exception
    {
        public ProcessException(string message, int exitCode, string output)
            : base(message)
        {
            ExitCode = exitCode;
            Output = output;
        }

        /// <summary>
        /// A more specific failure recognized in a process's output; the original is kept as the
        /// inner exception.
        /// </summary>
        protected ProcessException(ProcessException processException)
            : base(processException.Message, processException)
        {
            ExitCode = processException.ExitCode;
            Output = processException.Output;
        }

        public int ExitCode { get; private set; }
        public string Output { get; private set; }
    }
}
