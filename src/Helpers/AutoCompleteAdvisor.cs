using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using GitHub.UI;

namespace GitHub.Helpers
{
    /// <summary>
    /// Completes the word that ends at the caret from the source whose prefix the word starts with
    /// (":" for emoji, "@" for mentions): the suggestions whose name starts with what follows the prefix.
    /// </summary>
    [Export(typeof(IAutoCompleteAdvisor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AutoCompleteAdvisor : IAutoCompleteAdvisor
    {
        readonly IReadOnlyList<IAutoCompleteSource> sources;

        [ImportingConstructor]
        public AutoCompleteAdvisor([ImportMany] IEnumerable<IAutoCompleteSource> sources)
        {
            this.sources = sources.ToList();
        }

        public IObservable<AutoCompleteResult> GetAutoCompletionSuggestions(string text, int caretPosition)
        {
            var start = caretPosition;
            while (start > 0 && !char.IsWhiteSpace(text[start - 1]))
                start--;
            var word = text.Substring(start, caretPosition - start);

            var source = sources.FirstOrDefault(x => word.StartsWith(x.Prefix, StringComparison.Ordinal));
            if (source == null)
                return Observable.Return(new AutoCompleteResult(caretPosition, new AutoCompleteSuggestion[0]));

            var typed = word.Substring(source.Prefix.Length);
            return source.GetSuggestions()
                .Where(x => x.Name.StartsWith(typed, StringComparison.OrdinalIgnoreCase))
                .ToList()
                .Select(x => new AutoCompleteResult(start, x.ToList()));
        }
    }
}
