/*
 * Builds Optional<T> values for reference types and combines them. Some passes its value through
 * Ensure.ArgumentNotNull before wrapping it, while None wraps default(T), which is null for a
 * class, and the one-argument ToOptional wraps any value, including null. The transform overloads
 * of ToOptional skip the transform for a null source. Zip and Merge are built on Optional's own
 * SelectMany, Select and If.
 */
using System;
using GitHub.Helpers;

namespace GitHub.Helpers
{
    public static class Optional
    {
        public static Optional<T> Some<T>(T value) where T : class
        {
            Ensure.ArgumentNotNull(value, nameof(value));

            return new Optional<T>(value);
        }

        public static Optional<T> None<T>() where T : class
        {
            return new Optional<T>(default(T));
        }

        public static Optional<T> ToOptional<T>(this T value) where T : class
        {
            return new Optional<T>(value);
        }

        public static Optional<TRet> ToOptional<TSource, TRet>(this TSource value, Func<TSource, TRet> transform) where TRet : class
        {
            Ensure.ArgumentNotNull(transform, nameof(transform));

            // The cast picks the Optional-returning overload, so the null check lives in one place
            // and a null source yields None without calling transform.
            return value.ToOptional<TSource, TRet>((Func<TSource, Optional<TRet>>)(x => new Optional<TRet>(transform(x))));
        }

        public static Optional<TRet> ToOptional<TSource, TRet>(this TSource value, Func<TSource, Optional<TRet>> transform) where TRet : class
        {
            Ensure.ArgumentNotNull(transform, nameof(transform));

            // TSource is unconstrained, so for a value type this test is false and transform
            // always runs.
            if (value == null)
            {
                return None<TRet>();
            }

            return transform(value);
        }

        public static Optional<TRet> Zip<T1, T2, TRet>(this Optional<T1> a, Optional<T2> b, Func<T1, T2, TRet> transform) where T1 : class where T2 : class where TRet : class
        {
            return a.SelectMany(x => b.Select(y => transform(x, y)));
        }

        public static Optional<T> Merge<T>(this Optional<T> a, Optional<T> b) where T : class
        {
            return a.If(x => a, () => b);
        }
    }
}
