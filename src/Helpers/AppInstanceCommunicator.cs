/*
 * Decides once, through an AppInstance built from a new app semaphore, the message bus and the
 * process locator, whether this process is the master.
 * SendMessageOrListenForMessagesIfMasterInstance then either hands the message to the master, or
 * starts listening and routes each incoming "Prefix:value" message to the callback registered
 * under its prefix. Dispose releases the AppInstance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using GitHub.IO;
using GitHub.Threading;
using NLog;

namespace GitHub.Helpers
{
    /// <summary>
    /// The process's one AppInstance: the first instance becomes the master and listens; a later
    /// one hands its message ("Prefix:value") to the master.
    /// </summary>
    [Export(typeof(IAppInstanceCommunicator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class AppInstanceCommunicator : IAppInstanceCommunicator, IDisposable
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Kept in a field because listening needs the factory again after the constructor has run.
        /// </summary>
        readonly IAppSemaphoreFactory appSemaphoreFactory;
        readonly AppInstance appInstance;

        [ImportingConstructor]
        public AppInstanceCommunicator(IAppSemaphoreFactory appSemaphoreFactory, ICrossProcessMessageBus crossProcessMessageBus,
            IProcessLocator processLocator)
        {
            Ensure.ArgumentNotNull(appSemaphoreFactory, "appSemaphoreFactory");

            this.appSemaphoreFactory = appSemaphoreFactory;
            appInstance = new AppInstance(appSemaphoreFactory.Create(), crossProcessMessageBus, processLocator);
        }

        public bool IsMasterInstance
        {
            get { return appInstance.IsMaster; }
        }

        /// <summary>
        /// Returns false for the master, which keeps running and listens; otherwise it returns what
        /// SendMessage reports.
        /// </summary>
        public bool SendMessageOrListenForMessagesIfMasterInstance(string message, Dictionary<string, Action<string>> messageCallbackTable)
        {
            Ensure.ArgumentNotNull(messageCallbackTable, "messageCallbackTable");

            if (!appInstance.IsMaster)
            {
                // Without a message the master is only brought to the front.
                return appInstance.SendMessage(message);
            }

            appInstance.ListenForMessages(appSemaphoreFactory, received => Dispatch(received, messageCallbackTable));
            return false;
        }

        static void Dispatch(string message, Dictionary<string, Action<string>> messageCallbackTable)
        {
            // Splits at the first colon, so values may hold colons: "open:C:\repo" calls the
            // "open" callback with "C:\repo". A message without a colon, or with a prefix not in
            // the table, is logged as a warning and dropped.
            var separator = message.IndexOf(':');
            Action<string> callback;
            if (separator < 0 || !messageCallbackTable.TryGetValue(message.Substring(0, separator), out callback))
            {
                log.Warn(CultureInfo.InvariantCulture, "No handler for the message '{0}'", message);
                return;
            }

            callback(message.Substring(separator + 1));
        }

        public void Dispose()
        {
            appInstance.Dispose();
        }
    }
}
