using System;
using System.Globalization;
using System.IO;

namespace GitHub.Helpers
{
    /// <summary>
    /// One path pattern that an attributes file hands to Git LFS, as `git lfs track` writes it:
    /// "*.psd filter=lfs diff=lfs merge=lfs -text". Two entries are the same when they name the
    /// same attributes file and pattern (ignoring case, as Windows paths do).
    /// </summary>
    public class GitLfsAttributeEntry : IEquatable<GitLfsAttributeEntry>
    {
        public GitLfsAttributeEntry(string workingDirectory, string relativeAttributesFileName, string pathSpec)
        {
            Ensure.ArgumentNotNullOrEmptyString(workingDirectory, nameof(workingDirectory));
            Ensure.ArgumentNotNullOrEmptyString(relativeAttributesFileName, nameof(relativeAttributesFileName));
            Ensure.ArgumentNotNullOrEmptyString(pathSpec, nameof(pathSpec));

            RelativeAttributesFileName = relativeAttributesFileName;
            AttributesFileFullName = Path.GetFullPath(Path.Combine(workingDirectory, relativeAttributesFileName));
            PathSpec = pathSpec;
        }

        public string AttributesFileFullName { get; private set; }
        public string RelativeAttributesFileName { get; private set; }
        public string PathSpec { get; private set; }

        public string ToAttributesEntry()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} filter=lfs diff=lfs merge=lfs -text", PathSpec);
        }

        public bool Equals(GitLfsAttributeEntry other)
        {
            return other != null
                && string.Equals(AttributesFileFullName, other.AttributesFileFullName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(PathSpec, other.PathSpec, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GitLfsAttributeEntry);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(AttributesFileFullName) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(PathSpec);
        }
    }
}
