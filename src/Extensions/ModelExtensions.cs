/*
 * Null-tolerant helpers over the models: reading a commit's full SHA, formatting branch and
 * repository details as invariant-culture log strings, and comparing two SSH keys by the data
 * token of their public-key text instead of the whole string.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.Primitives;
using Octokit;

namespace GitHub.Extensions
{
    public static class ModelExtensions
    {
        /// <summary>
        /// Returns null instead of throwing when the commit or its Sha is missing.
        /// </summary>
        public static string GetCommitShaSafe(this CommitModel commit)
        {
            if (commit == null || commit.Sha == null)
                return null;

            return commit.Sha.FullSha;
        }

        /// <summary>
        /// Unlike the CommitModel overload, an empty FullSha also yields null, so callers get
        /// either a non-empty string or null.
        /// </summary>
        public static string GetCommitShaSafe(this ICommitIdentity commit)
        {
            if (commit == null || commit.Sha == null || string.IsNullOrEmpty(commit.Sha.FullSha))
                return null;

            return commit.Sha.FullSha;
        }

        public static string LogInfo(this IOldBranchModel branch)
        {
            if (branch == null)
                return "Branch is {null}";

            // Invariant culture keeps the boolean and text output the same across user locales.
            return String.Format(CultureInfo.InvariantCulture,
                "Name: '{0}'. CanonicalName: '{1}'. RemoteCanonicalName: '{2}'. IsHead: '{3}'. HasLocal: '{4}'.",
                branch.Name,
                branch.CanonicalName,
                branch.RemoteCanonicalName,
                branch.IsHead,
                branch.HasLocal);
        }

        public static string LogInfo(this IRepositoryModel repository)
        {
            // Each field but LocalDotGitPath shows (null) when missing; a null LocalDotGitPath is
            // passed as is, which String.Format renders as empty text.
            return String.Format(CultureInfo.InvariantCulture,
                "Name: '{0}'. Owner: '{1}'. NameWithOwner: '{2}'. CloneUrl: '{3}'. LocalDotGitPath: '{4}'.",
                repository.Name ?? "(null)",
                repository.Owner ?? "(null)",
                repository.NameWithOwner ?? "(null)",
                repository.CloneUrl ?? "(null)",
                repository.LocalDotGitPath);
        }

        /// <summary>
        /// Captures the whitespace-free token after a type such as rsa or dss as data, and the rest
        /// of the line as name; only data is used for comparison.
        /// </summary>
        static readonly Regex sshKeyRegex = new Regex(@"ssh-[rd]s[as] (?<data>\S+) ?(?<name>.*)$", RegexOptions.Compiled);

        public static bool HasSameDataAs(this SshKey key, SshKey otherKey)
        {
            Ensure.ArgumentNotNull(key, "key");

            if (otherKey == null)
                return false;

            var dataA = GetKeyData(key);
            // Keys that fail to parse never count as equal, even to each other, because a null
            // dataA returns false. Two keys with the same data but different trailing names are
            // equal.
            return dataA != null && dataA == GetKeyData(otherKey);
        }

        static string GetKeyData(SshKey sshKey)
        {
            if (sshKey == null)
                return null;

            var key = sshKey.Key;
            if (key == null)
                return null;

            var match = sshKeyRegex.Match(key);
            if (!match.Success)
                return null;

            // Yields null when the key text is null or does not match the expected prefix.
            return match.Groups["data"].Value;
        }
    }
}
