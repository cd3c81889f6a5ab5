namespace GitHub.Extensions
{
    /// <summary>
    /// Used so the IndexedCollections know how to index their items
    /// </summary>
    /// <typeparam name="TPrimary"></typeparam>
    /// <typeparam name="TSecondary"></typeparam>
    public interface IIndexable<out TPrimary, out TSecondary>
    {
        /// <summary>
        /// The primary way to look up items in the IndexedCollection
        /// </summary>
        TPrimary Index { get; }

        /// <summary>
        /// The secondary way to look up items in the IndexedCollection
        /// </summary>
        /// <remarks>
        /// Used for look ups in levels below the primary group.
        /// e.g. GitHub.com/libgit2sharp would use the user name
        /// as an index2 and then "libgit2sharp" as an index1.
        /// </remarks>
        TSecondary Index2 { get; } // used for items that will end up as accounts
    }
}
