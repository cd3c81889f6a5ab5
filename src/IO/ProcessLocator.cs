/*
 * Finds running processes and hands them out as IProcess wrappers around
 * System.Diagnostics.Process. An id with no running process yields the shared NullProcess instead
 * of an exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using GitHub.Native;

namespace GitHub.IO
{
    [Export(typeof(IProcessLocator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProcessLocator : IProcessLocator
    {
        /// <summary>
        /// Stands for a process that is not running.
        /// </summary>
        public static readonly IProcess NullProcess = new NoProcess();

        public IProcess GetCurrentProcess()
        {
            return new ProcessWrapper(Process.GetCurrentProcess());
        }

        public IEnumerable<IProcess> GetProcessesByName(string processName)
        {
            // ToList builds the wrappers once, so every enumeration of the result gives the same
            // objects.
            return Process.GetProcessesByName(processName).Select(p => (IProcess)new ProcessWrapper(p)).ToList();
        }

        public IProcess GetProcessById(int processId)
        {
            try
            {
                return new ProcessWrapper(Process.GetProcessById(processId));
            }
            catch (ArgumentException)
            {
                // Process.GetProcessById throws ArgumentException when no process has that id.
                return NullProcess;
            }
        }

        class ProcessWrapper : IProcess
        {
            /// <summary>
            /// The value passed to ShowWindow to restore a minimized window to its former size and
            /// position.
            /// </summary>
            const int restoreWindow = 9; // SW_RESTORE
            readonly Process process;

            public ProcessWrapper(Process process)
            {
                this.process = process;
            }

            public int Id
            {
                get { return process.Id; }
            }

            public string ProcessName
            {
                get { return process.ProcessName; }
            }

            public void Show()
            {
                var window = process.MainWindowHandle;
                // A process with no main window has a zero handle, so there is nothing to show.
                if (window == IntPtr.Zero) return;
                // The window is restored before it is brought forward, so a minimized window also
                // becomes visible.
                UnsafeNativeMethods.ShowWindow(window, restoreWindow);
                UnsafeNativeMethods.SetForegroundWindow(window);
            }
        }

        class NoProcess : IProcess
        {
            public int Id
            {
                // Id -1 and an empty name are what callers see for a process that isn't running.
                get { return -1; }
            }

            public string ProcessName
            {
                get { return string.Empty; }
            }

            public void Show()
            {
            }
        }
    }
}
