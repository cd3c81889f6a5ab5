/*
 * Declares Win32 calls from kernel32, user32 and dwmapi, together with the structs they take. Only
 * AttachConsole is wrapped, turning a missing library or entry point into false. The other methods
 * are called directly, so a missing library throws DllNotFoundException. Every bool result is
 * marshalled as the 4-byte Win32 BOOL.
 */
using System;
using System.Runtime.InteropServices;

namespace GitHub.Native
{
    public static class UnsafeNativeMethods
    {
        /// <summary>
        /// Attaches the process to a console; -1 is the console of the parent process. Where the
        /// system has no such call (not Windows) the process already writes to its parent's
        /// console, and this gives false.
        /// </summary>
        public static bool AttachConsole(int processId)
        {
            // These two exceptions are raised at the first call, when the runtime binds the
            // import.
            try
            {
                return AttachConsoleNative(processId);
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// EntryPoint lets the managed name differ from the export. With SetLastError,
        /// Marshal.GetLastWin32Error gives the cause after false.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "AttachConsole", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool AttachConsoleNative(int processId);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr windowHandle);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr windowHandle, int command);

        /// <summary>
        /// The caller must set placement.length to the size of WINDOWPLACEMENT before the call.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowPlacement(IntPtr windowHandle, out WINDOWPLACEMENT placement);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPlacement(IntPtr windowHandle, [In] ref WINDOWPLACEMENT placement);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// What the result means depends on the message sent.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr windowHandle, int message, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// PreserveSig=false turns a failing HRESULT into an exception and returns the out value as
        /// the result.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DwmIsCompositionEnabled();
    }

    /// <summary>
    /// Sequential layout keeps the native field order, so the fields must not be reordered.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        /// <summary>
        /// The size of this struct in bytes. SetWindowPlacement and GetWindowPlacement read it.
        /// </summary>
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }
}
