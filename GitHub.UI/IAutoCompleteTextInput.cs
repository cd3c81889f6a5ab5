using System.Windows;

namespace GitHub.UI
{
    /// <summary>
    /// The text box inside an AutoCompleteBox, whatever its kind: the control (to focus), its text
    /// and the selection.
    /// </summary>
    public interface IAutoCompleteTextInput
    {
        UIElement Control { get; }
        string Text { get; }
        void Select(int position, int length);
    }
}
