/*
 * Repository HEAD: current branch, display name, detached flag and tip SHA.
 */
using System;

namespace GitHub.Models
{
    public interface IHeadModel : IEquatable<IHeadModel>
    {
        IBranchModel Branch { get; }
        string DisplayName { get; }
        bool IsDetached { get; }
        Sha TipSha { get; }
    }
}
