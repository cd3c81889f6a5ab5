using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GitHub.UI
{
    /// <summary>
    /// An editable combo box whose list shrinks, while the user types, to the items whose text
    /// contains the typed text (ignoring case). An item's text is its DisplayMemberPath property,
    /// or its ToString() when none is set. Choosing an item shows the whole list again.
    /// </summary>
    public class FilteredComboBox : ComboBox
    {
        public FilteredComboBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
            StaysOpenOnEdit = true;
            AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnEditTextChanged));
        }

        void OnEditTextChanged(object sender, TextChangedEventArgs e)
        {
            var text = Text;
            if (string.IsNullOrEmpty(text) || (SelectedItem != null && text == ItemText(SelectedItem)))
            {
                Items.Filter = null;
                return;
            }

            Items.Filter = item => (ItemText(item) ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
            if (IsKeyboardFocusWithin)
                IsDropDownOpen = true;
        }

        string ItemText(object item)
        {
            if (item == null)
                return null;
            if (string.IsNullOrEmpty(DisplayMemberPath))
                return item.ToString();
            var property = item.GetType().GetProperty(DisplayMemberPath);
            var value = property == null ? null : property.GetValue(item);
            return value == null ? null : value.ToString();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem != null)
                Items.Filter = null;
        }
    }
}
