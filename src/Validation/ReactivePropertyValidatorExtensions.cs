using System;
using System.IO;
using System.Linq;
using GitHub.Primitives;

namespace GitHub.Validation
{
    /// <summary>
    /// Rules for text and path values.
    /// </summary>
    public static class ReactivePropertyValidatorExtensions
    {
        public static ReactivePropertyValidator<string> IfNullOrEmpty(this ReactivePropertyValidator<string> validator, string errorMessage)
        {
            return validator.IfTrue(String.IsNullOrEmpty, errorMessage);
        }

        public static ReactivePropertyValidator<string> IfContainsInvalidPathChars(this ReactivePropertyValidator<string> validator, string errorMessage)
        {
            return validator.IfTrue(value => value != null && value.IndexOfAny(Path.GetInvalidPathChars()) >= 0, errorMessage);
        }

        public static ReactivePropertyValidator<string> IfPathNotRooted(this ReactivePropertyValidator<string> validator, string errorMessage)
        {
            // Path.IsPathRooted throws on invalid characters; such a value counts as not rooted.
            return validator.IfFalse(value => value != null && value.IndexOfAny(Path.GetInvalidPathChars()) < 0 && Path.IsPathRooted(value), errorMessage);
        }

        /// <summary>
        /// Fails unless the value names an existing directory.
        /// </summary>
        public static ReactivePropertyValidator<string> DirectoryExists(this ReactivePropertyValidator<string> validator, string errorMessage)
        {
            return validator.IfFalse(Directory.Exists, errorMessage);
        }

        /// <summary>
        /// Empty passes; any other value fails when it holds white space.
        /// </summary>
        public static ReactivePropertyValidator<string> IfHasValueWhichContainsWhiteSpace(this ReactivePropertyValidator<string> validator, string errorMessage)
        {
            return validator.IfTrue(value => !String.IsNullOrEmpty(value) && value.Any(Char.IsWhiteSpace), errorMessage);
        }

        /// <summary>
        /// Empty passes; any other value fails unless git could use it as a remote: an absolute
        /// URL or an scp-style address such as git@host:owner/repo.git.
        /// </summary>
        public static ReactivePropertyValidator<string> IfNotEmptyAndValidRemoteUri(this ReactivePropertyValidator<string> validator, string errorMessage)
        {
            return validator.IfTrue(value =>
            {
                if (String.IsNullOrEmpty(value))
                    return false;
                var uri = new UriString(value);
                return !uri.IsValidUri && !uri.IsValidSshAddress;
            }, errorMessage);
        }
    }
}
