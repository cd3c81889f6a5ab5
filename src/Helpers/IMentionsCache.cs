using System;
using System.Collections.Generic;
using GitHub.Api;
using GitHub.Models;

namespace GitHub.Helpers
{
    /// <summary>
    /// The accounts that can be @mentioned in a repository, kept per repository in its host's cache.
    /// </summary>
    public interface IMentionsCache
    {
        IObservable<IReadOnlyList<SuggestionItem>> RetrieveUsers(IRepositoryModel repository);
        IObservable<IReadOnlyList<AccountMention>> GetOrFetchCachedMentionables(IRepositoryModel repositoryModel);
    }
}
