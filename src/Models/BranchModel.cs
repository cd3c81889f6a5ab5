/*
 * Builds a read-only snapshot of a LibGit2Sharp branch. The constructor reads the names, remote,
 * default flag, upstream and tip commit once and exposes them through properties with private
 * setters. DisplayName and ShortName come from two static helpers that trim the remote prefix from
 * the friendly name. A resolvable upstream is wrapped in a TrackingBranch. Equality and hashing
 * use only canonical name, remote name, default flag and tip SHA, so two snapshots of one branch
 * differ once its tip moves.
 */
using System;
using System.Globalization;
using System.Reactive;
using GitHub.Helpers;
using GitHub.Primitives;
using LibGit2Sharp;

namespace GitHub.Models
{
	[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class BranchModel : IBranchModel, IEquatable<IBranchModel>
	{
		public BranchModel(Branch libgit2Branch, string upstreamRemoteName, bool isDefaultBranch)
		{
			Ensure.ArgumentNotNull(libgit2Branch, "branch");

			Name = libgit2Branch.FriendlyName;
			CanonicalName = libgit2Branch.CanonicalName;
			RemoteName = libgit2Branch.RemoteName;
			RemoteCanonicalName = GetRemoteCanonicalName(libgit2Branch);
			IsDefaultBranch = isDefaultBranch;

			var trackedBranch = libgit2Branch.TrackedBranch;

			// The branch counts as tracking only when an upstream exists and its reference
			// resolves to a direct reference; otherwise IsTracking is false and TrackedBranch is
			// null.
			var tracking = trackedBranch != null && trackedBranch.Reference.ResolveToDirectReference() != null;
			if (tracking)
			{
				IsTracking = true;
				TrackedBranch = new TrackingBranch(libgit2Branch.TrackedBranch);
			}
			else
			{
				IsTracking = false;
				TrackedBranch = null;
			}

			DisplayName = GetDisplayName(Name, RemoteName, upstreamRemoteName);
			ShortName = GetShortName(Name, RemoteName);

			// Resolving follows symbolic references to the direct one; when none is found, null is
			// passed to the Sha conversion instead of a target identifier.
			var reference = libgit2Branch.Reference.ResolveToDirectReference();
			TipSha = (Sha)(reference == null ? null
				: reference.TargetIdentifier);
		}

		/// <summary>
		/// This uses LibGit2Sharp's own IsTracking rather than the resolved-reference check above,
		/// so RemoteCanonicalName can be set while IsTracking is false. A local branch with no
		/// upstream that is not remote gets null.
		/// </summary>
		static string GetRemoteCanonicalName(Branch branch)
		{
			if (branch.IsTracking)
			{
				return branch.TrackedBranch.CanonicalName;
			}
			else if (branch.IsRemote)
			{
				return branch.CanonicalName;
			}
			return null;
		}

		/// <summary>
		/// The full friendly name is kept when the branch belongs to the upstream remote; for
		/// example, remote "upstream" with upstreamRemoteName "upstream" keeps "upstream/main". A
		/// null remoteName never takes this path, even when upstreamRemoteName is also null.
		/// </summary>
		static string GetDisplayName(string branchName, string remoteName, string upstreamRemoteName)
		{
			if (remoteName != null && remoteName == upstreamRemoteName)
			{
				return branchName;
			}
			return GetShortName(branchName, remoteName);
		}

		/// <summary>
		/// Only an "origin/" prefix is stripped. For example, "origin/feature" becomes "feature",
		/// but "fork/feature" with remote "fork" stays as it is, and a null remote returns the name
		/// unchanged.
		/// </summary>
		static string GetShortName(string branchName, string remoteName)
		{
			if (remoteName?.Equals("origin", StringComparison.Ordinal) != true)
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

		public string ShortName { get; private set; }

		public string CanonicalName { get; private set; }

		public string RemoteCanonicalName { get; private set; }

		public string DisplayName { get; private set; }

		public string RemoteName { get; private set; }

		public string Name { get; private set; }

		public bool IsDefaultBranch { get; private set; }

		public bool IsTracking { get; private set; }

		public ITrackingBranch TrackedBranch { get; private set; }

		public Sha TipSha { get; private set; }

		/// <summary>
		/// The tuple compares its four items with their default equality, so ShortName, DisplayName
		/// and tracking data play no part in Equals or GetHashCode.
		/// </summary>
		static System.Collections.IStructuralEquatable GetStructuralEquatable(IBranchModel model)
		{
			return Tuple.Create(model.CanonicalName, model.RemoteName, model.IsDefaultBranch, model.TipSha);
		}

		public bool Equals(IBranchModel other)
		{
			if (ReferenceEquals(other, null)) return false;
			if (ReferenceEquals(this, other)) return true;
			return GetStructuralEquatable(this).Equals(GetStructuralEquatable(other));
		}

		public override int GetHashCode()
		{
			return GetStructuralEquatable(this).GetHashCode();
		}

		/// <summary>
		/// An object that is not an IBranchModel becomes null here and so compares unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			return Equals(obj as IBranchModel);
		}

		string DebuggerDisplay
		{
			get
			{
				// The output reads as an optional "(default) " prefix, the short name, then "→
				// upstream canonical name - short tip" when tracking or just the short tip
				// otherwise.
				var defaultPrefix = IsDefaultBranch ? "(default) " : "";
				var tip = String.Format(CultureInfo.InvariantCulture, "{0}", TipSha.ShortSha);
				if (IsTracking)
					return String.Format(CultureInfo.InvariantCulture, "{0}{1} → {2} - {3}", defaultPrefix, ShortName, TrackedBranch.CanonicalName, tip);
				else
					return String.Format(CultureInfo.InvariantCulture, "{0}{1} {2}", defaultPrefix, ShortName, tip);
			}
		}
	}
}
