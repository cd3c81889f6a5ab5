/*
 * Pairs a remote name with a branch name under value equality, so pairs can be compared or used as
 * keys in sets and dictionaries. Both strings are compared ordinally, and a null remote equals
 * only another null remote.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive;
using System.Reactive.Linq;
using LibGit2Sharp;
using NLog;
using GitHub.Api;
using GitHub.Extensions;
using GitHub;
using System.Reactive.Disposables;
using System.Security.Cryptography;
using UserErrorResult = ReactiveUI.Xaml.RecoveryOptionResult;

namespace GitHub.Services
{
    /// <summary>
    /// Represents a git config entry
    /// </summary>
    public class RemoteAndBranchName : IEquatable<RemoteAndBranchName>
    {
        public string RemoteName { get; private set; }

        public string BranchName { get; private set; }

        public RemoteAndBranchName(string remoteName, string branchName)
        {
            // Only the branch is required, because RemoteName may be null and both GetHashCode and
            // Equals allow for that.
            Ensure.ArgumentNotNull(branchName, nameof(branchName));

            RemoteName = remoteName;
            BranchName = branchName;
        }

        public override int GetHashCode()
        {
            // A null remote contributes 0, leaving the branch hash alone. XOR gives ("a","b") and
            // ("b","a") the same hash, but Equals still tells them apart.
            var hash = RemoteName != null ? RemoteName.GetHashCode() : 0;
            return hash ^ BranchName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as RemoteAndBranchName;

            if (other == null)
            {
                return false;
            }

            return Equals(other);
        }

        public bool Equals(RemoteAndBranchName other)
        {
            return other != null && RemoteName == other.RemoteName && BranchName == other.BranchName;
        }
    }
}
