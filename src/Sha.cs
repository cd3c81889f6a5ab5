/*
 * Wraps a commit id string so that equality, hashing and the == operator all compare its text
 * ordinally, ignoring case, which lets ids that differ only in letter case act as the same
 * dictionary key. It converts implicitly to its full text, and explicitly from text, with null
 * mapping to null both ways.
 */
using System;

namespace GitHub
{
    /// <summary>
    /// A commit id. Two ids are equal when their hex text is, ignoring case; it converts to its
    /// full hex text wherever a string is expected.
    /// </summary>
    public class Sha : IEquatable<Sha>
    {
        /// <summary>
        /// ShortSha keeps this many leading characters, and an id of seven or fewer characters
        /// comes back whole; e.g. "1a2b3c4d5e" gives "1a2b3c4", and "abc12" stays "abc12".
        /// </summary>
        const int shortShaLength = 7;

        public Sha(string sha)
        {
            Ensure.ArgumentNotNullOrEmptyString(sha, nameof(sha));
            FullSha = sha;
        }

        public string FullSha { get; private set; }

        public string ShortSha
        {
            get { return FullSha.Length > shortShaLength ? FullSha.Substring(0, shortShaLength) : FullSha; }
        }

        public override string ToString()
        {
            return FullSha;
        }

        public bool Equals(Sha other)
        {
            return !ReferenceEquals(other, null) && string.Equals(FullSha, other.FullSha, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Sha);
        }

        public override int GetHashCode()
        {
            // Uses the same ignore-case comparer as Equals, so "ABC" and "abc" hash alike, as
            // equal keys must.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(FullSha);
        }

        public static bool operator ==(Sha left, Sha right)
        {
            // A null left side equals only a null right side; otherwise Equals runs and returns
            // false for a null right side.
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(Sha left, Sha right)
        {
            return !(left == right);
        }

        public static implicit operator string(Sha sha)
        {
            return sha == null ? null : sha.FullSha;
        }

        public static explicit operator Sha(string sha)
        {
            return sha == null ? null : new Sha(sha);
        }
    }
}
