using System.Windows.Controls;

namespace GitHub.UI
{
    /// <summary>
    /// The history list. Selecting an item brings it into view, also when the selection comes
    /// from the view model.
    /// </summary>
    public class ListBoxEx : ListBox
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem != null)
                ScrollIntoView(SelectedItem);
        }
    }
}
