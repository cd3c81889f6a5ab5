/*
 * Hands a URL to the operating system shell so that the program registered for its scheme opens
 * it. Each URL is logged first.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using NLog;

namespace GitHub.Helpers
{
    /// <summary>
    /// Opens links in the user's default browser (whatever handles the URL's scheme).
    /// </summary>
    [Export(typeof(IBrowser))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class Browser : IBrowser
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        public void OpenUrl(Uri url)
        {
            Ensure.ArgumentNotNull(url, "url");

            log.Info(CultureInfo.InvariantCulture, "Opening '{0}' in the browser", url);
            // The absolute URI is used as the file name. Process.Start may return null when no new
            // process starts, and using accepts that. Any process it does return is disposed at
            // once, since nothing waits on it.
            using (Process.Start(new ProcessStartInfo(url.AbsoluteUri) { UseShellExecute = true }))
            {
            }
        }
    }
}
