/*
 * Keeps a remote link's text and reads its host, owner, repository name and any branch, file or
 * pull request from it. The constructor tries an absolute URI first and tries the scp-like regex
 * only when that fails. Both routes hand the path to ParsePath, and only HTTP(S) links go on to
 * ParseQuery, so a query value overrides one taken from the path. Equality, hashing, serialization
 * and the string conversions all use the text as given, so two links that parse alike but differ
 * in text are not equal.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace GitHub.Primitives
{
    /// <summary>
    /// A git remote or clone link as the user or the service gave it: an HTTP(S) or ssh:// URL, or
    /// the scp-like form "git@host:owner/repo.git". The text is kept as given; the parts are read
    /// from it. A web link may also name a branch, a file or a pull request, either in its path
    /// (owner/repo/tree/branch, owner/repo/blob/branch/path, owner/repo/pull/12) or in its query
    /// (?branch=...&amp;filepath=...&amp;pr=...).
    /// </summary>
    [Serializable]
    public class UriString : IEquatable<UriString>, ISerializable
    {
        static readonly Regex sshAddressRegex = new Regex(@"^(?<user>[^@/\s]+)@(?<host>[^:/\s]+):(?<path>[^\\\s].*)$", RegexOptions.Compiled);

        readonly string value;
        readonly Uri uri;

        public UriString(string uriString)
        {
            Ensure.ArgumentNotNull(uriString, nameof(uriString));

            value = uriString;
            // An absolute URI of another scheme, such as file, keeps both
            // IsHypertextTransferProtocol and IsValidSshAddress false but still has its host and
            // path parsed when it has a host.
            IsValidUri = Uri.TryCreate(uriString, UriKind.Absolute, out uri);
            if (IsValidUri)
            {
                IsHypertextTransferProtocol = uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
                IsValidSshAddress = uri.Scheme == "ssh";
                // A URI with no host, such as a local file path, leaves Host, Owner,
                // RepositoryName and the rest null.
                if (!string.IsNullOrEmpty(uri.Host))
                {
                    Host = uri.Host;
                    ParsePath(uri.AbsolutePath);
                    if (IsHypertextTransferProtocol)
                        ParseQuery(uri.Query);
                }
                return;
            }

            var match = sshAddressRegex.Match(uriString);
            if (match.Success)
            {
                IsValidSshAddress = true;
                Host = match.Groups["host"].Value;
                ParsePath(match.Groups["path"].Value);
            }
        }

        /// <summary>
        /// Only the text is stored (see GetObjectData), and this constructor parses it again, so
        /// every part is rebuilt rather than read back.
        /// </summary>
        protected UriString(SerializationInfo info, StreamingContext context)
            : this(info.GetString("uriString"))
        {
        }

        public string Host { get; private set; }
        public string Owner { get; private set; }
        public string RepositoryName { get; private set; }
        public string Branch { get; private set; }
        public string PullRequest { get; private set; }
        public string RelativePathToOpen { get; private set; }

        /// <summary>
        /// "owner/repo", or just the repository name when the link has no owner.
        /// </summary>
        public string NameWithOwner
        {
            get { return Owner == null ? RepositoryName : Owner + "/" + RepositoryName; }
        }

        public bool IsValidUri { get; private set; }
        public bool IsValidSshAddress { get; private set; }
        public bool IsHypertextTransferProtocol { get; private set; }

        /// <summary>
        /// Host names are compared case-insensitively; the port is not part of the host.
        /// </summary>
        public bool IsSameHost(UriString other)
        {
            // False when this link has no host, so two links without hosts never count as the same
            // host.
            return other != null && Host != null && string.Equals(Host, other.Host, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsSameHost(Uri other)
        {
            return other != null && Host != null && string.Equals(Host, other.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The parsed URL, or null for a string that is no absolute URI (such as git@host:owner/repo).
        /// </summary>
        public Uri ToUri()
        {
            return uri;
        }

        void ParsePath(string path)
        {
            // Empty segments are dropped, so "/owner//repo/" gives ["owner", "repo"]; unescaping
            // comes after the split, so an escaped slash stays inside its segment.
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString)
                .ToArray();
            if (segments.Length == 0)
                return;

            if (segments.Length == 1)
            {
                RepositoryName = TrimGitSuffix(segments[0]);
                return;
            }

            Owner = segments[0];
            RepositoryName = TrimGitSuffix(segments[1]);

            // Only a path with at least four segments can name a branch, file or pull request;
            // "owner/repo/tree" alone sets none of them.
            if (segments.Length < 4)
                return;

            var rest = segments.Skip(3);
            // Any other third segment, such as "issues", leaves Branch, PullRequest and
            // RelativePathToOpen null.
            switch (segments[2])
            {
                case "tree":
                    // Every segment after "tree" is joined back, so "o/r/tree/feature/x" gives the
                    // branch "feature/x".
                    Branch = string.Join("/", rest);
                    break;
                case "blob":
                    // Only the one segment after "blob" becomes the branch and the rest form the
                    // file: "o/r/blob/main/src/a.cs" gives branch "main" and path "src/a.cs".
                    Branch = segments[3];
                    if (segments.Length > 4)
                        RelativePathToOpen = string.Join("/", rest.Skip(1));
                    break;
                case "pull":
                    PullRequest = segments[3];
                    break;
            }
        }

        void ParseQuery(string query)
        {
            // Pairs without '=' or with an empty value are skipped, so "?branch=&pr=7" sets only
            // PullRequest.
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Splitting into at most two parts keeps any further '=' inside the value.
                var parts = pair.Split(new[] { '=' }, 2);
                if (parts.Length < 2 || parts[1].Length == 0)
                    continue;
                // '+' becomes a space before unescaping, so "a+b" gives "a b" while "%2B" still
                // gives a literal '+'.
                var partValue = Uri.UnescapeDataString(parts[1].Replace('+', ' '));
                // Keys match case-sensitively, unknown keys are ignored, and a key given twice
                // keeps its last value.
                switch (parts[0])
                {
                    case "branch":
                        Branch = partValue;
                        break;
                    case "filepath":
                        RelativePathToOpen = partValue;
                        break;
                    case "pr":
                        PullRequest = partValue;
                        break;
                }
            }
        }

        static string TrimGitSuffix(string name)
        {
            // The suffix is matched ignoring case, so "Repo.GIT" becomes "Repo"; only one trailing
            // ".git" is removed.
            return name.EndsWith(".git", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 4) : name;
        }

        public override string ToString()
        {
            return value;
        }

        public bool Equals(UriString other)
        {
            return !ReferenceEquals(other, null) && value == other.value;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UriString);
        }

        public override int GetHashCode()
        {
            // Hashes the same text that Equals compares, so equal values hash alike.
            return value.GetHashCode();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("uriString", value);
        }

        public static bool operator ==(UriString left, UriString right)
        {
            // Two nulls are equal, and a null on one side is unequal to any instance.
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(UriString left, UriString right)
        {
            return !(left == right);
        }

        public static implicit operator UriString(string value)
        {
            // A null string gives a null UriString instead of failing the constructor's null
            // check.
            return value == null ? null : new UriString(value);
        }

        public static implicit operator string(UriString uriString)
        {
            return uriString == null ? null : uriString.value;
        }
    }
}
