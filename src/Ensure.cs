using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace GitHub
{
    /// <summary>
    /// Argument and thread guards; each throws when its condition does not hold.
    /// </summary>
    public static class Ensure
    {
        public static void ArgumentNotNull(this object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        public static void ArgumentNotNullOrEmptyString(string value, string name)
        {
            ArgumentNotNull(value, name);
            if (value.Length == 0)
                throw new ArgumentException("String cannot be empty", name);
        }

        public static void ArgumentNonNegative(int value, string name)
        {
            if (value < 0)
                throw new ArgumentOutOfRangeException(name, value, "The value must not be negative");
        }

        public static void ArgumentInRange(int value, int minimum, string name)
        {
            if (value < minimum)
                throw new ArgumentOutOfRangeException(name, value, "The value must be at least " + minimum);
        }

        public static void OnUIThread(string operation = null)
        {
            var uiThread = GetUIThread();
            if (uiThread != null && uiThread != Thread.CurrentThread)
                throw new InvalidOperationException((operation ?? "This operation") + " must run on the UI thread");
        }

        public static void NotOnUIThread()
        {
            var uiThread = GetUIThread();
            if (uiThread != null && uiThread == Thread.CurrentThread)
                throw new InvalidOperationException("This operation must not run on the UI thread");
        }

        /// <summary>
        /// The WPF application's thread, or null when no WPF application runs (WPF is not even
        /// loaded under a test runner or Mono), in which case there is no UI thread to check.
        /// </summary>
        static Thread GetUIThread()
        {
            var wpfLoaded = AppDomain.CurrentDomain.GetAssemblies()
                .Any(a => a.FullName.StartsWith("PresentationFramework,", StringComparison.Ordinal));
            return wpfLoaded ? GetApplicationThread() : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Thread GetApplicationThread()
        {
            var application = System.Windows.Application.Current;
            return application == null ? null : application.Dispatcher.Thread;
        }
    }
}
