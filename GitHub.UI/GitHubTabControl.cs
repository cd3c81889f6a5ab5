/*
 * Creates a GitHubTabItem for each item that is not one already, and provides an attached bool
 * property whose change callback shows or hides that tab's header bubble. On any element other
 * than a GitHubTabItem the value is stored but changes nothing on screen.
 */
using System.Windows;
using System.Windows.Controls;

namespace GitHub.UI
{
    /// <summary>
    /// A tab control whose tabs can show a notification bubble on their header
    /// (ShowHeaderNotificationBubble, set on a GitHubTabItem).
    /// </summary>
    public class GitHubTabControl : TabControl
    {
        public static readonly DependencyProperty ShowHeaderNotificationBubbleProperty = DependencyProperty.RegisterAttached(
            "ShowHeaderNotificationBubble", typeof(bool), typeof(GitHubTabControl),
            new PropertyMetadata(false, OnShowHeaderNotificationBubbleChanged));

        public static bool GetShowHeaderNotificationBubble(DependencyObject element)
        {
            return (bool)element.GetValue(ShowHeaderNotificationBubbleProperty);
        }

        public static void SetShowHeaderNotificationBubble(DependencyObject element, bool value)
        {
            element.SetValue(ShowHeaderNotificationBubbleProperty, value);
        }

        static void OnShowHeaderNotificationBubbleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only GitHubTabItem has a bubble, so the callback ignores other elements.
            var item = d as GitHubTabItem;
            if (item != null)
                item.ShowBubble((bool)e.NewValue);
        }

        /// <summary>
        /// Tabs made from plain data items get a GitHubTabItem container, so they support the
        /// bubble and UserExplicitlySelected.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GitHubTabItem();
        }

        /// <summary>
        /// A GitHubTabItem placed directly in Items is used as its own container; any other item is
        /// wrapped in a new GitHubTabItem.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is GitHubTabItem;
        }
    }
}
