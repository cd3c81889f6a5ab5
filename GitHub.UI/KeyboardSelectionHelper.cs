using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace GitHub.UI
{
    public static class KeyboardSelectionHelper
    {
        /// <summary>
        /// Moves a list's selection with the Up and Down keys (stopping at the first and last item)
        /// while focus is elsewhere in the popup, and marks those keys handled. With
        /// scrollIntoView the newly selected item is brought into view (for long lists).
        /// </summary>
        public static void DoKeyboardShortcuts(ListBox listBox, KeyEventArgs e, bool scrollIntoView)
        {
            if (listBox == null || listBox.Items.Count == 0)
                return;

            int index;
            switch (e.Key)
            {
                case Key.Down:
                    index = Math.Min(listBox.SelectedIndex + 1, listBox.Items.Count - 1);
                    break;
                case Key.Up:
                    index = Math.Max(listBox.SelectedIndex - 1, 0);
                    break;
                default:
                    return;
            }

            listBox.SelectedIndex = index;
            if (scrollIntoView)
                listBox.ScrollIntoView(listBox.SelectedItem);
            e.Handled = true;
        }
    }
}
