/*
 * Places the popup's arrow under the RepositoryView toolbar buttons each time the popup is shown
 * or hidden, and focuses the description box when it is shown.
 */
using System.Windows;
using System.Windows.Controls;

namespace GitHub.Views.Controls
{
    public partial class PushToGitHubPopup
    {
        public PushToGitHubPopup()
        {
            InitializeComponent();

            IsVisibleChanged += (s, e) =>
            {
                var parent = UI.WpfHelper.FindVisualParent<RepositoryView>(Parent);
                // Outside a RepositoryView this returns early, so neither the arrow is moved nor
                // focus set.
                if (parent == null)
                    return;
                // The right margin is the sum of the three button widths minus 1. For example,
                // widths of 80, 100 and 40 give 219.
                Arrow.Margin = new Thickness(0, 0,
                    parent.SwitchBranchesButton.ActualWidth +
                    parent.PushToGitHubButton.ActualWidth +
                    parent.ToolsButton.ActualWidth - 1, -7);
                if (IsVisible)
                    Extensions.FocusHelper.EnsureFocus(DescriptionTextBox);
            };
        }
    }
}
