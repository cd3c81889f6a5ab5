/*
 * Declares a master-instance flag and a call that takes a message and a string-keyed callback
 * table and returns a bool.
 */
using System;
using System.Collections.Generic;
using ReactiveUI;

namespace GitHub.Helpers
{
    public interface IAppInstanceCommunicator
    {
        bool IsMasterInstance { get; }
        bool SendMessageOrListenForMessagesIfMasterInstance(string message, Dictionary<string, Action<string>> messageCallbackTable);
    }
}
