using System.Windows.Controls;

namespace GitHub.UI.Helpers
{
    public static class ListBoxExtensions
    {
        /// <summary>
        /// Selects the item at index, brings it into view and gives its row keyboard focus (so
        /// arrow keys go on from there). Does nothing for an index outside the list.
        /// </summary>
        public static void SelectAndFocusItem(this ListBox listBox, int index)
        {
            if (index < 0 || index >= listBox.Items.Count)
                return;

            listBox.SelectedIndex = index;
            listBox.ScrollIntoView(listBox.SelectedItem);
            listBox.UpdateLayout();
            var container = listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
            if (container != null)
                container.Focus();
        }
    }
}
