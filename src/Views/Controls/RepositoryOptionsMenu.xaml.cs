/*
 * Options menu that takes keyboard focus whenever it becomes visible and selects the item under
 * the pointer on mouse move. Key presses go to KeyboardSelectionHelper for MenutItemsListBox with
 * false as the last argument, where BranchesPopup passes true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GitHub.Extensions;
using GitHub.UI;

namespace GitHub.Views.Controls
{
    public partial class RepositoryOptionsMenu
    {
        public RepositoryOptionsMenu()
        {
            InitializeComponent();

            IsVisibleChanged += (s, e) => {
                // The event also fires on hide, so focus is only taken when shown.
                if (IsVisible)
                    Keyboard.Focus(this);
            };
        }

        void ListBoxMouseMove(object sender, MouseEventArgs e)
        {
            var lb = sender as ListBox;
            if (lb == null) return;

            var lbi = UI.WpfHelper.FindVisualParent<ListBoxItem>((DependencyObject)e.OriginalSource);
            if (lbi == null) return;

            // Mouse hover drives the same selection the keyboard helper moves.
            lb.SelectedIndex = lb.ItemContainerGenerator.IndexFromContainer(lbi);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            KeyboardSelectionHelper.DoKeyboardShortcuts(MenutItemsListBox, e, false);
        }
    }
}
