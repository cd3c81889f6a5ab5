using System;
using System.Collections.Generic;
using System.Linq;

namespace GitHub.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The one item that matches, or default when none or more than one match.
        /// </summary>
        public static T OnlyOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            var matches = source.Where(predicate).Take(2).ToList();
            return matches.Count == 1 ? matches[0] : default(T);
        }

        /// <summary>
        /// Like FirstOrDefault, but a null sequence gives default instead of throwing.
        /// </summary>
        public static T FirstOrDefaultSafe<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source == null ? default(T) : source.FirstOrDefault(predicate);
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// The action gets each item with its position.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            var index = 0;
            foreach (var item in source)
            {
                action(item, index++);
            }
        }

        /// <summary>
        /// The first item of each key, in order.
        /// </summary>
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            return source.Where(item => seen.Add(keySelector(item)));
        }

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source)
        {
            return source.Where(x => x != null);
        }

        /// <summary>
        /// A list that is already read-only-listable is returned as it is; anything else is copied.
        /// </summary>
        public static IReadOnlyList<T> AsReadOnlyList<T>(this IEnumerable<T> source)
        {
            return source as IReadOnlyList<T> ?? source.ToList();
        }

        /// <summary>
        /// The factor that makes the largest value <paramref name="maxValue"/>; 0 when there is no
        /// value above 0.
        /// </summary>
        public static double GetScale(IEnumerable<double> values, double maxValue)
        {
            var max = values.DefaultIfEmpty(0).Max();
            return max > 0 ? maxValue / max : 0;
        }
    }
}
