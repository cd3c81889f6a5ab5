/*
 * Read-only branch contract that is equatable with other branch models. It exposes the name in
 * several forms, tracking details and the tip commit.
 */
using System;

namespace GitHub.Models
{
    public interface IBranchModel : IEquatable<IBranchModel>
    {
        string Name { get; }
        string CanonicalName { get; }
        string RemoteCanonicalName { get; }
        string DisplayName { get; }
        string RemoteName { get; }
        string ShortName { get; }
        bool IsDefaultBranch { get; }
        bool IsTracking { get; }
        /// <summary>
        /// Upstream branch details, read alongside the IsTracking flag.
        /// </summary>
        ITrackingBranch TrackedBranch { get; }
        Sha TipSha { get; }
    }
}
