/*
 * Code-behind for a pop-up options menu. It takes keyboard focus when shown so that
 * OnPreviewKeyDown gets key presses for the menu list, and it makes the list selection follow the
 * mouse. The two alignment methods switch which arrow is visible and where it sits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GitHub.UI;

namespace GitHub.Views.Controls
{
    /// <summary>
    /// Interaction logic for OptionsMenu.xaml
    /// </summary>
    public partial class OptionsMenu
    {
        public OptionsMenu()
        {
            InitializeComponent();

            IsVisibleChanged += (s, e) =>
            {
                // Focus is taken only when the menu becomes visible. Without it the menu would not
                // get key presses.
                if (IsVisible)
                    Keyboard.Focus(this);
            };
        }

        void ListBoxMouseMove(object sender, MouseEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox == null)
                return;
            // Walks up from the element under the mouse to the ListBoxItem that holds it, so
            // hovering over text or icons inside an item still selects that item.
            var item = WpfHelper.FindVisualParent<ListBoxItem>((DependencyObject)e.OriginalSource);
            if (item == null)
                return;
            listBox.SelectedIndex = listBox.ItemContainerGenerator.IndexFromContainer(item);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Every key press is passed to the helper for the menu list box. The false argument is
            // passed as it stands.
            KeyboardSelectionHelper.DoKeyboardShortcuts(MenutItemsListBox, e, false);
        }

        public void SetRightAligned()
        {
            MainGrid.HorizontalAlignment = HorizontalAlignment.Right;
            ArrowRight.Visibility = Visibility.Visible;
            ArrowLeft.Visibility = Visibility.Collapsed;
            ArrowLeft.Margin = new Thickness(0, 0, 38, -7);
        }

        public void SetLeftAligned(double offset)
        {
            MainGrid.HorizontalAlignment = HorizontalAlignment.Left;
            ArrowRight.Visibility = Visibility.Collapsed;
            ArrowLeft.Visibility = Visibility.Visible;
            // The arrow is placed from the caller's offset minus 48. For example, an offset of 100
            // gives a left margin of 52.
            ArrowLeft.Margin = new Thickness(offset - 48, 0, 0, -7);
        }
    }
}
