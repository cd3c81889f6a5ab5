/*
 * Builds, once per process, a sorted list of emoji suggestions from the PNG entries under
 * images/emoji/ in the application assembly's compiled resources, plus a name-to-URI lookup
 * derived from that list. Both are lazy statics, so all instances share them and the resource scan
 * runs on the first call to GetEmojis or TryGetEmojiImage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Media.Imaging;
using GitHub.Extensions;
using GitHub.Models;
using NLog;

namespace GitHub.Helpers
{
    /// <summary>
    /// Emoji cache service.
    /// </summary>
    [Export(typeof(IEmojiCache))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class EmojiCache : IEmojiCache
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        const string emojiResourceSubdirectory = "images/emoji/";

        static readonly Assembly emojiAssembly = typeof(App).Assembly;
        /// <summary>
        /// Key of the compiled resource blob; an assembly named X gives "X.g.resources".
        /// </summary>
        static readonly string resourceDictionaryKey = $"{emojiAssembly.GetName().Name}.g.resources";

        static readonly Lazy<IReadOnlyList<SuggestionItem>> emoji =
            new Lazy<IReadOnlyList<SuggestionItem>>(GetEmbeddedEmojis);

        /// <summary>
        /// ToDictionary throws on duplicate names, e.g. images/emoji/a.png and images/emoji/b/a.png
        /// both yield "a".
        /// </summary>
        static readonly Lazy<IReadOnlyDictionary<string, Uri>> emojiImageDictionary =
            new Lazy<IReadOnlyDictionary<string, Uri>>(
                () => emoji.Value.ToDictionary(e => e.Name, e => e.IconKey));

        [ImportingConstructor]
        public EmojiCache()
        {
        }

        public IReadOnlyList<SuggestionItem> GetEmojis()
        {
            return emoji.Value;
        }

        public bool TryGetEmojiImage(string emojiName, out Uri cacheKey)
        {
            return emojiImageDictionary.Value.TryGetValue(emojiName, out cacheKey);
        }

        public BitmapSource LoadEmojiResource(string relativePath)
        {
            // relativePath is expected in the IconKey form, e.g. "images/emoji/smile.png",
            // appended to a pack URI into the GitHub assembly.
            return App.CreateBitmapImage("pack://application:,,,/GitHub;component/" + relativePath);
        }

        static IReadOnlyList<SuggestionItem> GetEmbeddedEmojis()
        {
            // WhereNotNull drops resources whose item creation failed and returned null.
            var suggestions = GetEmojiResourceNames()
                .Select(CreateSuggestionItem)
                .WhereNotNull();

            return new ReadOnlyCollection<SuggestionItem>(
                suggestions.OrderBy(e => e.Name).ToList());
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "resourceStream is not owned by this method")]
        static IEnumerable<string> GetEmojiResourceNames()
        {
            using (var resourceStream = emojiAssembly.GetManifestResourceStream(resourceDictionaryKey))
            {
                var reader = new ResourceReader(resourceStream);
                // ToList reads every name before the using block disposes the stream; a deferred
                // query would enumerate a closed stream.
                return reader.Cast<DictionaryEntry>()
                    .Select(res => (string)res.Key)
                    .Where(ResourceIsEmoji)
                    .ToList();
            }
        }

        static bool ResourceIsEmoji(string resourceName)
        {
            // Ordinal comparison is case-sensitive, so "images/emoji/x.PNG" is not treated as an
            // emoji.
            return resourceName.StartsWith(emojiResourceSubdirectory, StringComparison.Ordinal) &&
                   resourceName.EndsWith(".png", StringComparison.Ordinal);
        }

        static SuggestionItem CreateSuggestionItem(string resourceName)
        {
            // "images/emoji/smile.png" gives the name "smile".
            var emojiName = Path.GetFileNameWithoutExtension(resourceName);

            try
            {
                var cacheKey = new Uri(resourceName, UriKind.Relative);

                return new SuggestionItem(emojiName, cacheKey);
            }
            catch (Exception ex)
            {
                // Logging and returning null skips one bad resource instead of failing the whole
                // list.
                log.Error(string.Format(CultureInfo.InvariantCulture, "ERROR: Could not load emoji from resource '{0}'", resourceName), ex);

                return null;
            }
        }
    }
}
