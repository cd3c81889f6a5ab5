/*
 * Raises UserExplicitlySelected after a left click or an access key that leaves the tab selected,
 * which happens only through user input; selection made by code does not raise it. An 8-pixel
 * ellipse is drawn in the top-right corner as an overlay and stays collapsed until
 * GitHubTabControl's attached property calls ShowBubble.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace GitHub.UI
{
    /// <summary>
    /// A tab that tells apart the user selecting it (click or access key: UserExplicitlySelected)
    /// from code selecting it, and that can show a notification bubble on its header.
    /// </summary>
    public class GitHubTabItem : TabItem
    {
        /// <summary>
        /// Added as an overlay rather than put into the header content, so the header keeps its own
        /// content and layout.
        /// </summary>
        readonly Ellipse bubble = new Ellipse
        {
            Width = 8,
            Height = 8,
            Margin = new Thickness(0, 2, 2, 0),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Fill = GitHubBrushes.NewChangeBrush,
            Visibility = Visibility.Collapsed,
        };

        public GitHubTabItem()
        {
            OverlayAdorner.Attach(this, bubble);
        }

        public event EventHandler UserExplicitlySelected;

        internal void ShowBubble(bool show)
        {
            bubble.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // The base handler runs first and selects the tab, so IsSelected is already true here;
            // a click on the tab that is already selected raises the event too.
            if (IsSelected)
                OnUserExplicitlySelected();
        }

        protected override void OnAccessKey(AccessKeyEventArgs e)
        {
            base.OnAccessKey(e);
            // As with a click, the base handler runs first and selects the tab before IsSelected
            // is checked.
            if (IsSelected)
                OnUserExplicitlySelected();
        }

        void OnUserExplicitlySelected()
        {
            // Copied into a local so that a handler removed between the null check and the call
            // cannot make the call fail.
            var handler = UserExplicitlySelected;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
