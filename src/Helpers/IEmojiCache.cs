/*
 * Declares emoji lookups: the full suggestion list, a try-pattern that maps a name to a cache-key
 * Uri, and loading a bitmap from a relative path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using GitHub.Models;

namespace GitHub.Helpers
{
    public interface IEmojiCache
    {
        IReadOnlyList<SuggestionItem> GetEmojis();
        bool TryGetEmojiImage(string emojiName, out Uri cacheKey);
        BitmapSource LoadEmojiResource(string relativePath);
    }
}
