/*
 * Turns the user list cached for the repository currently selected in the source list into
 * completion suggestions. Each user becomes one suggestion carrying the user's name, description,
 * an avatar observable and the "@" prefix.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Windows.Media.Imaging;
using GitHub.Cache;
using GitHub.UI;
using GitHub.ViewModels;

namespace GitHub.Helpers
{
    /// <summary>
    /// The accounts that can be @mentioned in the repository selected in the source list, for the
    /// commit message's completion.
    /// </summary>
    [Export(typeof(IAutoCompleteSource))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MentionsAutoCompleteSource : IAutoCompleteSource
    {
        readonly IMentionsCache mentionsCache;
        /// <summary>
        /// Lazy, so the source list view model is resolved only on the first GetSuggestions call.
        /// </summary>
        readonly Lazy<ISourceListViewModel> sourceList;
        readonly IImageCache imageCache;

        [ImportingConstructor]
        public MentionsAutoCompleteSource(IMentionsCache mentionsCache, Lazy<ISourceListViewModel> sourceList, IImageCache imageCache)
        {
            this.mentionsCache = mentionsCache;
            this.sourceList = sourceList;
            this.imageCache = imageCache;
        }

        public string Prefix { get { return "@"; } }

        public IObservable<AutoCompleteSuggestion> GetSuggestions()
        {
            var repository = sourceList.Value.SelectedRepository;
            if (repository == null)
            {
                // With no repository selected, the completion gets a sequence that ends at once
                // with no suggestions.
                return Observable.Empty<AutoCompleteSuggestion>();
            }

            // Take(1) keeps only the first list the cache yields, so the sequence ends after one
            // batch, which SelectMany flattens into one suggestion per user. A user without an
            // IconKey gets an empty image sequence instead of an image-cache lookup.
            return mentionsCache.RetrieveUsers(repository)
                .Take(1)
                .SelectMany(users => users)
                .Select(user => new AutoCompleteSuggestion(user.Name, user.Description,
                    user.IconKey == null ? Observable.Empty<BitmapSource>() : imageCache.GetImage(user.IconKey), Prefix, ""));
        }
    }
}
