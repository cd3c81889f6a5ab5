using System;
using System.Windows.Controls;

namespace GitHub.UI
{
    /// <summary>
    /// A scroll viewer that raises OnScrollHitBottom when the user scrolls down to (near) the end
    /// of its content, so the view can load more.
    /// </summary>
    public class InfiniteScrollViewer : ScrollViewer
    {
        const double BottomMargin = 20;

        public event EventHandler OnScrollHitBottom;

        protected override void OnScrollChanged(ScrollChangedEventArgs e)
        {
            base.OnScrollChanged(e);
            if (e.VerticalChange > 0 && VerticalOffset >= ScrollableHeight - BottomMargin)
            {
                var handler = OnScrollHitBottom;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }
    }
}
