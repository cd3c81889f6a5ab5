using System;

namespace GitHub.Threading
{
    /// <summary>
    /// Carries text messages from a later instance to the master instance.
    /// </summary>
    public interface ICrossProcessMessageBus
    {
        void Send(string message);

        /// <summary>
        /// Blocks: each time the semaphore is released, hands every waiting message to the callback,
        /// oldest first. Returns when the semaphore is disposed.
        /// </summary>
        void Listen(IAppSemaphore semaphore, Action<string> messageReceived);
    }
}
