/*
 * Holds an autocompletion search prefix and its offset, set once; the constructor checks through
 * Ensure that the prefix is not null and the offset not negative, so zero is allowed.
 */
namespace GitHub.Helpers
{
    public class AutoCompletionToken
    {
        public AutoCompletionToken(string searchPrefix, int offset)
        {
            Ensure.ArgumentNotNull(searchPrefix, "searchPrefix");
            Ensure.ArgumentNonNegative(offset, "offset");
            SearchSearchPrefix = searchPrefix;
            Offset = offset;
        }

        public string SearchSearchPrefix { get; private set; }
        public int Offset { get; private set; }
    }
}
