/*
 * Declares an observable stream of autocomplete suggestions paired with a read-only string Prefix.
 */
using System;
using GitHub.UI;

namespace GitHub.Helpers
{
    public interface IAutoCompleteSource
    {
        IObservable<AutoCompleteSuggestion> GetSuggestions();

        string Prefix { get; }
    }
}
