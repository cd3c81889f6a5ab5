using System.Windows.Input;

namespace GitHub.UI
{
    /// <summary>
    /// The filter box above a list. Escape clears a non-empty filter and is consumed; with an empty
    /// filter Escape goes on to the view (which may close itself).
    /// </summary>
    public class FilterTextBox : PromptTextBox
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape && !string.IsNullOrEmpty(Text))
            {
                Clear();
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
    }
}
