/*
 * Tells whether a sequence has no elements.
 */
using System.Collections.Generic;
using System.Linq;

namespace GitHub.Helpers
{
    public static class CollectionExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            // Any stops at the first element it finds, so a long sequence is not walked to the
            // end.
            return !source.Any();
        }
    }
}
