/*
 * Feeds the autocomplete one suggestion per cached emoji, starting on a colon. Each suggestion
 * carries the emoji's name, its description and an icon that is loaded lazily.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using GitHub.UI;

namespace GitHub.Helpers
{
    /// <summary>
    /// The :emoji: names that ship with the program, for the commit message's completion.
    /// </summary>
    [Export(typeof(IAutoCompleteSource))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class EmojiAutoCompleteSource : IAutoCompleteSource
    {
        readonly IEmojiCache emojiCache;

        [ImportingConstructor]
        public EmojiAutoCompleteSource(IEmojiCache emojiCache)
        {
            this.emojiCache = emojiCache;
        }

        public string Prefix { get { return ":"; } }

        public IObservable<AutoCompleteSuggestion> GetSuggestions()
        {
            // Defer holds back LoadEmojiResource until something subscribes to that suggestion's
            // image. Building the list therefore loads no icons, and each new subscription loads
            // the icon again.
            return emojiCache.GetEmojis()
                .Select(x => new AutoCompleteSuggestion(x.Name, x.Description,
                    Observable.Defer(() => Observable.Return(emojiCache.LoadEmojiResource(x.IconKey.ToString()))), Prefix, Prefix))
                .ToObservable();
        }
    }
}
