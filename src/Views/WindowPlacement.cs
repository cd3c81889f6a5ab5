/*
 * Saves and restores a window's placement through the Win32 GetWindowPlacement and
 * SetWindowPlacement calls, kept as one comma-separated string in Settings.WindowPlacement.
 * SavePlacement writes the normal rectangle and the show command, and RestorePlacement reads them
 * back, doing nothing when the text is missing or malformed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using GitHub.Native;
using GitHub.Properties;

namespace GitHub.Views
{
    /// <summary>
    /// Keeps a window's normal position and size, and whether it was maximized, in the user's
    /// settings, so the window comes back where the user left it.
    /// </summary>
    public static class WindowPlacement
    {
        const int showNormal = 1;
        const int showMinimized = 2;
        const int showMaximized = 3;

        public static WINDOWPLACEMENT GetPlacement(IntPtr windowHandle)
        {
            WINDOWPLACEMENT placement;
            UnsafeNativeMethods.GetWindowPlacement(windowHandle, out placement);
            return placement;
        }

        public static void SavePlacement(Window window, Settings settings)
        {
            var handle = new WindowInteropHelper(window).Handle;
            // Without a native handle there is nothing to read, so the settings are left
            // unchanged.
            if (handle == IntPtr.Zero)
                return;

            var placement = GetPlacement(handle);
            var rect = placement.normalPosition;
            // Five invariant-culture integers; for example, an 800 by 600 normal rectangle at
            // 100,50 that is maximized gives "100,50,900,650,3".
            settings.WindowPlacement = string.Join(",", new[] { rect.left, rect.top, rect.right, rect.bottom, placement.showCmd }
                .Select(x => x.ToString(CultureInfo.InvariantCulture)));
            settings.Save();
        }

        /// <summary>
        /// A window that was minimized when it was saved comes back in its normal state.
        /// </summary>
        public static void RestorePlacement(Window window, Settings settings)
        {
            var saved = settings.WindowPlacement;
            if (string.IsNullOrEmpty(saved))
                return;

            int[] values;
            try
            {
                values = saved.Split(',').Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            }
            catch (FormatException)
            {
                return;
            }
            // Text with more or fewer than five numbers is ignored, and the window keeps its
            // current placement.
            if (values.Length != 5)
                return;

            // Only maximized is carried over; minimized and any other show command restore as
            // normal.
            var placement = new WINDOWPLACEMENT
            {
                showCmd = values[4] == showMinimized ? showNormal : values[4] == showMaximized ? showMaximized : showNormal,
                normalPosition = new RECT { left = values[0], top = values[1], right = values[2], bottom = values[3] }
            };
            // SetWindowPlacement expects length to hold the structure's size.
            placement.length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(WINDOWPLACEMENT));

            UnsafeNativeMethods.SetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
        }
    }
}
