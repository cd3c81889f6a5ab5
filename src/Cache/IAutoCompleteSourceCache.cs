/*
 * Declares an observable lookup that yields read-only lists of suggestion items for a repository
 * model.
 */
using System;
using System.Collections.Generic;
using GitHub.Models;

namespace GitHub.Cache
{
    public interface IAutoCompleteSourceCache
    {
        IObservable<IReadOnlyList<SuggestionItem>> RetrieveSuggestions(IRepositoryModel repositoryModel);
    }
}
