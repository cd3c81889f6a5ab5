/*
 * Helpers for a CefSharp WPF browser that set page zoom from the monitor's DPI, run script inside
 * error reporting and expose load events as Rx observables. Events wraps the browser in
 * WebBrowserEvents. Each property getter there builds a new FromEventPattern observable that
 * attaches to the browser event on subscribe and detaches on dispose.
 */
using CefSharp;
using CefSharp.Wpf;
using GitHub.Helpers;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace GitHub.Extensions
{
    public static class WebBrowserExtensions
    {
        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The browser must already be in a visual tree with a PresentationSource. If not, the
        /// method logs, breaks into any attached debugger and leaves the zoom unchanged.
        /// </summary>
        public static void ScaleToDeviceDpi(this ChromiumWebBrowser browser)
        {
            var ps = System.Windows.PresentationSource.FromVisual(browser);
            if (ps == null)
            {
                log.Error("Unable to resolve PresentationSource for browser");
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
                return;
            }
            if (ps.CompositionTarget == null)
            {
                log.Error("Unable to resolve CompositionTarget for given PresentationSource");
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
                return;
            }

            // TransformToDevice maps device-independent units to pixels, so M11 is the horizontal
            // scale factor, for example 1.5 at 150% scaling.
            var m = ps.CompositionTarget.TransformToDevice;
            var dpiTransform = new System.Windows.Media.ScaleTransform(1.0/m.M11, 1.0/m.M22);
            // The transform inverts M11 and this line inverts it back, so dpi equals M11; M22 has
            // no effect on the result.
            double dpi = 1.0 / dpiTransform.ScaleX;
            // Zoom is taken as a power of 1.2: a scale of 1.0 gives level 0, and 1.5 gives log
            // base 1.2 of 1.5, about 2.22.
            var zoomLevel = Math.Log(dpi, 1.2);

            browser.ZoomLevel = zoomLevel;
        }

        /// <summary>
        /// Runs the script without waiting for a result. On error, the page shows an alert and
        /// throws again with the source attached. In the copy placed inside the single-quoted
        /// message literal, backslashes, carriage returns and newlines become spaces and single
        /// quotes become double quotes, so the literal stays well formed.
        /// </summary>
        public static void RunJsAsync(this ChromiumWebBrowser browser, string source)
        {
            browser.ExecuteScriptAsync("try{"
                    + source
                    + "}catch(e){alert(''+e.name+': '+e.message); throw new Error('' + e.message + ' (in source:\\n"
                    + source.Replace('\\', ' ').Replace('\'', '"').Replace('\r', ' ').Replace('\n', ' ')
                    + "\\n)');}");
        }

        public static WebBrowserEvents Events(this ChromiumWebBrowser browser)
        {
            return new WebBrowserEvents(browser);
        }
    }

    public class WebBrowserEvents
    {
        /// <summary>
        /// This is the browser whose events every observable attaches to, and the constructor
        /// rejects null.
        /// </summary>
        readonly ChromiumWebBrowser browser;
        public WebBrowserEvents(ChromiumWebBrowser browser)
        {
            Ensure.ArgumentNotNull(browser, "browser");
            this.browser = browser;
        }

        public IObservable<LoadErrorEventArgs> LoadError
        {
            get
            {
                // Select drops the sender and keeps only the event args; FrameLoadEnd and
                // FrameLoadStart follow the same pattern.
                return Observable.FromEventPattern<EventHandler<LoadErrorEventArgs>, LoadErrorEventArgs>(
                    x => browser.LoadError += x,
                    x => browser.LoadError -= x).Select(x => x.EventArgs);
            }
        }

        public IObservable<FrameLoadEndEventArgs> FrameLoadEnd
        {
            get
            {
                return Observable.FromEventPattern<EventHandler<FrameLoadEndEventArgs>, FrameLoadEndEventArgs>(
                    x => browser.FrameLoadEnd += x,
                    x => browser.FrameLoadEnd -= x).Select(x => x.EventArgs);
            }
        }

        public IObservable<FrameLoadStartEventArgs> FrameLoadStart
        {
            get
            {
                return Observable.FromEventPattern<EventHandler<FrameLoadStartEventArgs>, FrameLoadStartEventArgs>(
                    x => browser.FrameLoadStart += x,
                    x => browser.FrameLoadStart -= x).Select(x => x.EventArgs);
            }
        }
    }
}
