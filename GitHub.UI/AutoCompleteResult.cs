using System.Collections.Generic;

namespace GitHub.UI
{
    public class AutoCompleteResult
    {
        /// <param name="offset">Where the text that a chosen suggestion replaces (up to the caret)
        /// starts, prefix included.</param>
        public AutoCompleteResult(int offset, IReadOnlyList<AutoCompleteSuggestion> suggestions)
        {
            Offset = offset;
            Suggestions = suggestions;
        }

        public int Offset { get; private set; }

        public IReadOnlyList<AutoCompleteSuggestion> Suggestions { get; private set; }
    }
}
