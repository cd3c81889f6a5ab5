/*
 * Supplies @-mention autocomplete suggestions for a repository from a member list cached on the
 * local machine. Requests for a repository pass through a SerializedObservableProvider, which
 * calls GetOrFetchCachedMentionablesImpl. That method reads the "<NameWithOwner>:members" cache
 * entry and supplies the API fetch used to fill it. RetrieveUsers and RetrieveSuggestions map each
 * AccountMention to a SuggestionItem with a parsed avatar Uri. The class is exported as a shared
 * MEF part under both interfaces, so one instance serves both.
 */
namespace GitHub.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using GitHub.Api;
    using GitHub.Cache;
    using GitHub.Extensions;
    using GitHub.Models;
    using Octokit;
    using ReactiveUI;

    /// <summary>
    /// Caches user objects for a repository. The implementation uses Akavache to store the cached results.
    /// </summary>
    [Export(typeof(IMentionsCache))]
    [Export(typeof(IAutoCompleteSourceCache))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MentionsCache : ReactiveObject, IMentionsCache, IAutoCompleteSourceCache
    {
        readonly SerializedObservableProvider<IRepositoryModel, IReadOnlyList<AccountMention>> serializedMentionables;

        [ImportingConstructor]
        public MentionsCache()
        {
            // The provider is keyed by repository and receives the Impl method as its fetch
            // function.
            serializedMentionables = new SerializedObservableProvider<IRepositoryModel, IReadOnlyList<AccountMention>>(GetOrFetchCachedMentionablesImpl);
        }

        public IObservable<IReadOnlyList<SuggestionItem>> RetrieveUsers(IRepositoryModel repository)
        {
            Ensure.ArgumentNotNull(repository, "repository");

            return GetOrFetchCachedMentionables(repository)
                .SelectMany(GetUsersWithImage);
        }

        // Prefetched when a repository is selected in the source list.
        public IObservable<IReadOnlyList<SuggestionItem>> RetrieveSuggestions(IRepositoryModel repositoryModel)
        {
            return RetrieveUsers(repositoryModel);
        }

        static IObservable<IReadOnlyList<SuggestionItem>> GetUsersWithImage(IEnumerable<AccountMention> users)
        {
            // ToList waits for every user before emitting, so the result is one collection; no
            // users gives a single empty collection.
            return users.ToObservable()
                .Select(user => new SuggestionItem(user.Login, user.Name, GetUrlSafe(user.AvatarUrl)))
                    .ToList()
                    .Select(list => new ReadOnlyCollection<SuggestionItem>(list));
        }

        /// <summary>
        /// Returns the cached mentionables, fetching them when needed.
        /// </summary>
        public IObservable<IReadOnlyList<AccountMention>> GetOrFetchCachedMentionables(IRepositoryModel repositoryModel)
        {
            Ensure.ArgumentNotNull(repositoryModel, "repositoryModel");

            return serializedMentionables.Get(repositoryModel);
        }

        IObservable<IReadOnlyList<AccountMention>> GetOrFetchCachedMentionablesImpl(IRepositoryModel repositoryModel)
        {
            // Defer postpones the cache lookup until subscription, so the host's current cache is
            // read each time.
            return Observable.Defer(() =>
            {
                var cache = repositoryModel.RepositoryHost?.Cache;

                if (cache == null)
                {
                    // Empty completes without emitting, so subscribers receive no list at all, not
                    // an empty one.
                    return Observable.Empty<IReadOnlyList<AccountMention>>();
                }

                // The subject keeps only the latest list. Multicast plus PermaRef connect the
                // cache request once and keep it running, and Take(1) hands callers only the first
                // list emitted and then completes.
                var subject = new ReplaySubject<List<AccountMention>>(1);
                // Catch turns any cache or fetch error into an empty list, so callers see an empty
                // result instead of an error.
                Observable.Catch(
                        cache.LocalMachine.GetAndRefreshObject(
                            repositoryModel.NameWithOwner + ":members",
                            () => GetCacheableMentionables(repositoryModel),
                            TimeSpan.FromHours(12),
                            TimeSpan.FromDays(30)),
                        Observable.Return<List<AccountMention>>(new List<AccountMention>()))
                    .Multicast(subject)
                    .PermaRef();

                return subject.Take(1);
            });
        }

        static IObservable<List<AccountMention>> GetCacheableMentionables(IRepositoryModel repository)
        {
            var client = repository.RepositoryHost?.ApiClient;
            if (client == null)
            {
                // With no API client this completes without a value.
                return Observable.Empty<List<AccountMention>>();
            }

            return client
                .GetMentionables(repository.Owner, repository.Name)
                .ToList().Select(users => new List<AccountMention>(users));
        }

        static Uri GetUrlSafe(string url)
        {
            Uri uri;
            // TryCreate leaves uri null for a null, relative or malformed string, such as
            // "avatar.png", so a bad avatar URL gives a null Uri instead of an exception.
            Uri.TryCreate(url, UriKind.Absolute, out uri);
            return uri;
        }
    }
}
