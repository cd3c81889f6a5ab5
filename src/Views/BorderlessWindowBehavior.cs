using System;
using System.Windows;
using System.Windows.Interop;
using GitHub.Native;

namespace GitHub.Views
{
    /// <summary>
    /// What a window without the system frame needs: resizing from its own edges, and whether the
    /// desktop draws a frame shadow around it.
    /// </summary>
    public static class BorderlessWindowBehavior
    {
        const int wmSysCommand = 0x0112;
        const int scSize = 0xF000;

        /// <summary>
        /// Whether desktop composition (DWM) is on; false where Windows has none.
        /// </summary>
        public static bool IsDwmEnabled
        {
            get
            {
                try
                {
                    return UnsafeNativeMethods.DwmIsCompositionEnabled();
                }
                catch (DllNotFoundException)
                {
                    return false;
                }
            }
        }

        public static bool IsDropShadowEnabled
        {
            get { return SystemParameters.DropShadow; }
        }

        /// <summary>
        /// Hands the drag over to Windows' own sizing loop, from the given edge or corner.
        /// </summary>
        public static void Resize(Window window, ResizeDirection direction)
        {
            var handle = new WindowInteropHelper(window).Handle;
            UnsafeNativeMethods.ReleaseCapture();
            UnsafeNativeMethods.SendMessage(handle, wmSysCommand, (IntPtr)(scSize + (int)direction), IntPtr.Zero);
        }
    }
}
