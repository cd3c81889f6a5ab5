/*
 * Coordinates single-instance startup across processes. Whether appSemaphore already existed
 * decides the role: the first process is master and starts a long-running listener on the
 * cross-process message bus. A later process sends its message, releases the semaphore and asks
 * another process with the same name to show itself. Calling a method meant for the other role
 * throws InvalidOperationException. Dispose disposes the semaphore passed to the constructor.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GitHub.IO;
using GitHub.Threading;
using NLog;

namespace GitHub.Helpers
{
    public sealed class AppInstance : IDisposable
    {
        readonly Logger log = LogManager.GetCurrentClassLogger();
        readonly IAppSemaphore appSemaphore;
        readonly ICrossProcessMessageBus crossProcessMessageBus;
        readonly IProcessLocator processLocator;

        public AppInstance(IAppSemaphore appSemaphore, ICrossProcessMessageBus crossProcessMessageBus,
            IProcessLocator processLocator)
        {
            Ensure.ArgumentNotNull(appSemaphore, "appSemaphore");
            Ensure.ArgumentNotNull(crossProcessMessageBus, "crossProcessMessageBus");
            Ensure.ArgumentNotNull(processLocator, "processLocator");

            this.appSemaphore = appSemaphore;
            this.crossProcessMessageBus = crossProcessMessageBus;
            this.processLocator = processLocator;
        }

        /// <summary>
        /// True when appSemaphore reports that it did not already exist, that is, when this process
        /// came first.
        /// </summary>
        public bool IsMaster => !appSemaphore.AlreadyExists;

        public bool SendMessage(string message)
        {
            if (IsMaster)
                throw new InvalidOperationException("Cannot send crossprocess message from the master instance.");

            log.Info(CultureInfo.InvariantCulture, "Sending message '{0}' to the master instance.", message);
            crossProcessMessageBus.Send(message);
            // Returns false only when the release throws SemaphoreFullException, and then no
            // window is shown.
            return Release(appSemaphore);
        }

        public void ListenForMessages(IAppSemaphoreFactory appSemaphoreFactory, Action<string> messageReceivedCallback)
        {
            if (!IsMaster)
                throw new InvalidOperationException("Only the master instance can listen for crossprocess messages.");

            log.Info("Starting up as master instance of GitHub Desktop");

            // The listener gets its own semaphore from the factory, passed in as task state and
            // cast back inside the lambda.
            var mySemaphore = appSemaphoreFactory.Create();
            // LongRunning hints the scheduler to use a dedicated thread, so the listener does not
            // tie up a pool thread.
            Task.Factory.StartNew(x => crossProcessMessageBus.Listen((IAppSemaphore)x, messageReceivedCallback),
                mySemaphore, TaskCreationOptions.LongRunning);
        }

        public void Dispose()
        {
            appSemaphore?.Dispose();
        }

        bool Release(IAppSemaphore semaphore)
        {
            try
            {
                semaphore.Release();
            }
            catch (SemaphoreFullException ex)
            {
                // SemaphoreFullException means the release would push the count past its maximum.
                log.Error("ASSERT! Semaphore full for some reason.", ex);
                return false;
            }
            // Focus is only moved after a release that succeeds.
            GiveMasterAppWindowFocus();

            return true;
        }

        void GiveMasterAppWindowFocus()
        {
            var currentProcess = processLocator.GetCurrentProcess();
            var processes = processLocator.GetProcessesByName(currentProcess.ProcessName);
            // This picks the first same-named process other than the current one; when there is
            // none, nothing is shown, and with several the choice follows the order the locator
            // returns them in.
            var other = processes.FirstOrDefault(x => x.Id != currentProcess.Id);
            other?.Show();
        }
    }
}
