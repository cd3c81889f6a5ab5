/*
 * Holds shared constant values: an error message for signatures whose name or email contains angle
 * brackets, and length limits for repository names, directories and file paths.
 */
using GitHub.Helpers;
using GitHub.Models;

namespace GitHub
{
    public static class Constants
    {
        public const string NoAngleBracketsErrorMessage = "Failed to parse signature - Neither `name` nor `email` should contain angle brackets chars.";
        public const int MaxRepositoryNameLength = 100;
        public const int MaxDirectoryLength = 200;
        public const int MaxFilePathLength = 260;
    }
}
