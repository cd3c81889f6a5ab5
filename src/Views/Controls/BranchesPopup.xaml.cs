/*
 * Code-behind for a branch-picking popup. Each time its visibility changes, it realigns Arrow with
 * the owning RepositoryView's branch selection and tools buttons. Hovering an item selects it, key
 * presses go to KeyboardSelectionHelper for BranchesListBox, and clearing the filter refocuses
 * FilterTextBox.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GitHub.Extensions;
using GitHub.UI;

namespace GitHub.Views.Controls
{
    public partial class BranchesPopup
    {
        public BranchesPopup()
        {
            InitializeComponent();

            IsVisibleChanged += (s, e) => {
                // find the branch button
                var repo = this.Parent.FindVisualParent<RepositoryView>();
                if (repo == null) return;
                // The right margin is the two buttons' widths minus 5, e.g. 120 + 30 - 5 = 145;
                // the bottom margin of -7 lets the arrow extend below the popup.
                Arrow.Margin = new Thickness(0, 0, repo.branchSelection.ActualWidth + repo.ToolsButton.ActualWidth - 5, -7);
            };
        }

        void ClearFilterButtonClick(object sender, RoutedEventArgs e)
        {
            FilterTextBox.EnsureFocus();
        }

        void ListBoxMouseMove(object sender, MouseEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb == null) return;

            var lbi = UI.WpfHelper.FindVisualParent<ListBoxItem>((DependencyObject)e.OriginalSource);
            if (lbi == null) return;

            // Selection follows the pointer, so keyboard and mouse act on the same item.
            lb.SelectedIndex = lb.ItemContainerGenerator.IndexFromContainer(lbi);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            KeyboardSelectionHelper.DoKeyboardShortcuts(BranchesListBox, e, true);
        }
    }
}
