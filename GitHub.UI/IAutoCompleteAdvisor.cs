using System;

namespace GitHub.UI
{
    /// <summary>
    /// Finds the completions for the word that ends at the caret of a text (for example an
    /// @mention or an :emoji: being typed) for AutoCompleteBox.
    /// </summary>
    public interface IAutoCompleteAdvisor
    {
        /// <summary>
        /// Yields the suggestions, or a result without suggestions when there is nothing to
        /// complete at the caret.
        /// </summary>
        IObservable<AutoCompleteResult> GetAutoCompletionSuggestions(string text, int caretPosition);
    }
}
