// Stand-in for CefSharp.Wpf's ChromiumWebBrowser and the load events' argument types (CefSharp and its Chromium build
// are not served here). A plain WPF control with no browser engine: it loads nothing, so its load events are never
// raised, and a script given to it is not run.
using System;
using System.Windows.Controls;

namespace CefSharp
{
    public class LoadErrorEventArgs : EventArgs
    {
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control
    {
#pragma warning disable 67
        public event EventHandler<LoadErrorEventArgs> LoadError;
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
#pragma warning restore 67

        public double ZoomLevel { get; set; }

        public void ExecuteScriptAsync(string script)
        {
        }
    }
}
