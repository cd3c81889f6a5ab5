using System.Collections.Generic;

namespace GitHub.IO
{
    public interface IProcessLocator
    {
        IProcess GetCurrentProcess();
        IEnumerable<IProcess> GetProcessesByName(string processName);

        /// <summary>
        /// Gives ProcessLocator.NullProcess when no process with that id is running.
        /// </summary>
        IProcess GetProcessById(int processId);
    }
}
