/*
 * Wraps a reference that may be null, treating null as "no value", so callers branch through If
 * rather than testing for null. HasValue, Select, SelectMany, Or and equality all go through If,
 * keeping the null test in one place. Select wraps the transform's result in a new Optional, so a
 * transform that returns null gives an empty result. Two empty Optionals are equal, and two with
 * values are compared with object.Equals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace GitHub.Helpers
{
    public struct Optional<T> : IEquatable<Optional<T>>
        where T : class
    {
        readonly T value;

        public Optional(T value)
        {
            this.value = value;
        }

        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates")]
        public static implicit operator Optional<T>(T value)
        {
            return new Optional<T>(value);
        }

        /// <summary>
        /// The value, or null when there is none.
        /// </summary>
        public T Value
        {
            get { return value; }
        }

        public bool HasValue
        {
            get { return If(_ => true, () => false); }
        }

        public TRet If<TRet>(Func<T, TRet> ifSome, Func<TRet> ifNone)
        {
            Ensure.ArgumentNotNull(ifSome, "ifSome");
            Ensure.ArgumentNotNull(ifNone, "ifNone");
            return value == null ? ifNone() : ifSome(value);
        }

        public Optional<TRet> Select<TRet>(Func<T, TRet> transform)
            where TRet : class
        {
            Ensure.ArgumentNotNull(transform, "transform");
            // If transform returns null, the new Optional holds null and so has no value.
            return SelectMany(x => new Optional<TRet>(transform(x)));
        }

        public Optional<TRet> SelectMany<TRet>(Func<T, Optional<TRet>> transform)
            where TRet : class
        {
            Ensure.ArgumentNotNull(transform, "transform");
            return If(transform, Optional.None<TRet>);
        }

        public T Or(T other)
        {
            return If(x => x, () => other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // Only a boxed Optional of the same T can match, so a bare T is never equal here even
            // though it converts implicitly.
            return obj is Optional<T> && Equals((Optional<T>)obj);
        }

        public override int GetHashCode()
        {
            // An empty Optional hashes like a null T, so all empty instances share one hash code.
            return EqualityComparer<T>.Default.GetHashCode(value);
        }

        public bool Equals(Optional<T> other)
        {
            // An empty Optional equals another only when that one is empty too.
            return If(
                x => other.If(y => Equals(x, y), () => false),
                () => !other.HasValue);
        }

        public static bool operator ==(Optional<T> value, Optional<T> other)
        {
            return value.Equals(other);
        }

        public static bool operator !=(Optional<T> value, Optional<T> other)
        {
            return !value.Equals(other);
        }
    }
}
