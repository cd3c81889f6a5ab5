/*
 * Treats any string ending in a colon as an emoji token.
 */
using System;

namespace GitHub.Helpers
{
    static class EmojiExtensions
    {
        internal static bool IsEmoji(this string s)
        {
            return s.EndsWith(":", StringComparison.OrdinalIgnoreCase);
        }
    }
}
