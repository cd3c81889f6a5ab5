/*
 * Holds the canonical name, remote name, short name and tip SHA of an upstream branch, set once
 * from either an IBranchModel or a LibGit2Sharp branch. For a LibGit2Sharp branch, the remote name
 * is the text before the first slash of the friendly name. The short name is that friendly name
 * with the "remote/" prefix removed.
 */
using System;
using GitHub.Helpers;
using GitHub.Primitives;
using LibGit2Sharp;
using NLog;

namespace GitHub.Models
{
	public class TrackingBranch : ITrackingBranch
	{
		static readonly Logger log = LogManager.GetCurrentClassLogger();

		readonly string canonicalName;

		public string CanonicalName { get { return canonicalName; } }

		readonly Sha tipSha;

		public Sha TipSha { get { return tipSha; } }

		readonly string remoteName;

		public string RemoteName { get { return remoteName; } }

		readonly string shortName;

		public string ShortName { get { return shortName; } }

		public TrackingBranch(IBranchModel trackedBranch)
		{
			Ensure.ArgumentNotNull(trackedBranch, nameof(trackedBranch));

			canonicalName = trackedBranch.CanonicalName;
			tipSha = trackedBranch.TipSha;
			remoteName = trackedBranch.RemoteName;
			// A ShortName that already lacks the remote prefix comes back unchanged from
			// GetShortName.
			shortName = GetShortName(trackedBranch.ShortName, remoteName);
		}

		public TrackingBranch(Branch trackedBranch)
		{
			Ensure.ArgumentNotNull(trackedBranch, nameof(trackedBranch));
			
			canonicalName = trackedBranch.CanonicalName;
			// This must follow the canonicalName assignment, because GetRemoteName logs
			// CanonicalName when no slash is found.
			remoteName = GetRemoteName(trackedBranch.FriendlyName);
			shortName = GetShortName(trackedBranch.FriendlyName, RemoteName);

			var reference = trackedBranch.Reference.ResolveToDirectReference();
			tipSha = (Sha)(reference == null
				? null
				: reference.TargetIdentifier);
		}

		string GetRemoteName(string name)
		{
			var index = name.IndexOf("/", StringComparison.Ordinal);
			if (index == -1)
			{
				log.Warn("Failed to find a remote name when creating tracking branch: " + CanonicalName);
				// An empty remote name, not null, is returned here. GetShortName then looks for a
				// bare "/" prefix, which a friendly name without a slash cannot have, so the full
				// name is kept.
				return "";
			}

			return name.Substring(0, index);
		}

		static string GetShortName(string branchName,
			string remoteName)
		{
			if (remoteName == null)
			{
				return branchName;
			}
			var remotePrefix = remoteName + '/';
			var remote = branchName.StartsWith(remotePrefix, StringComparison.Ordinal);
			if (!remote)
			{
				return branchName;
			}
			return branchName.Remove(0, remotePrefix.Length);
		}
	}
}
