using System;
using System.Windows;
using System.Windows.Controls;

namespace GitHub.UI
{
    public static class ScrollViewerShadowHelper
    {
        /// <summary>
        /// The shadow over the top of scrolled content fades in over the first 10 pixels scrolled:
        /// hidden at the top, fully shown from 10 down.
        /// </summary>
        public static void SetShadowOpacity(UIElement shadow, ScrollChangedEventArgs e)
        {
            shadow.Opacity = e.VerticalOffset > 0 ? Math.Min(1, e.VerticalOffset / 10) : 0;
        }

        public static void ShowShadowOnScroll(this ScrollViewer scrollViewer, UIElement shadow)
        {
            shadow.Opacity = 0;
            scrollViewer.ScrollChanged += (s, e) => SetShadowOpacity(shadow, e);
        }
    }
}
