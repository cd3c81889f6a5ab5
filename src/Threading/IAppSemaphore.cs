using System;

namespace GitHub.Threading
{
    /// <summary>
    /// The named semaphore that marks the running (master) instance; other instances release it to
    /// wake the master.
    /// </summary>
    public interface IAppSemaphore : IDisposable
    {
        /// <summary>
        /// True when another handle of this semaphore was open before this one was created.
        /// </summary>
        bool AlreadyExists { get; }

        /// <summary>
        /// Throws SemaphoreFullException when the master has not yet taken the previous signal.
        /// </summary>
        void Release();

        void Wait();
    }
}
