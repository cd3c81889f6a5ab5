using System;
using System.Collections;
using System.Collections.Generic;

namespace GitHub.Helpers
{
    /// <summary>
    /// Decorates a typed comparer with the non-generic comparer interface.
    /// This should be used when you're trying to sort a list of objects implementing
    /// <see cref="IComparable"/> (so there is always a fallback to <see cref="IComparable"/>)
    /// and you want to use the more specialized generic comparer implementation.
    /// </summary>
    /// <typeparam name="T">The typed comparer type</typeparam>
    public class FakeNonGenericComparer<T> : IComparer
    {
        readonly IComparer<T> comparer;

        public FakeNonGenericComparer(IComparer<T> comparer)
        {
            this.comparer = comparer;
        }

        public int Compare(object x, object y)
        {
            // Throws InvalidCastException when either argument is not a T. For value types a null
            // argument throws while unboxing, and for reference types null reaches the typed
            // comparer.
            return comparer.Compare((T)x, (T)y);
        }
    }

    public static class FakeNonGenericComparer
    {
        /// <summary>
        /// Fake an <see cref="IComparer"/> from an instance of <see cref="IComparer{T}"/>.
        /// </summary>
        /// <typeparam name="T">The typed comparer type</typeparam>
        /// <param name="comparer">The generic comparer instance</param>
        /// <returns>A general comparer instance</returns>
        public static FakeNonGenericComparer<T> From<T>(IComparer<T> comparer)
        {
            // Lets T be inferred from the argument instead of being spelled out.
            return new FakeNonGenericComparer<T>(comparer);
        }
    }
}
