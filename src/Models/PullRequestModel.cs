/*
 * Holds a pull request's id, URL, compare branch and that branch's repository as a data contract,
 * so these four members serialize. It also defines value equality over exactly those four members.
 */
using System;
using System.Runtime.Serialization;
using GitHub.Extensions;
using GitHub.Validation;
using Octokit;
using ReactiveUI;
using User = Octokit.User;

namespace GitHub.Models
{
    [DataContract (Name = "PullRequestModel")]
    public class PullRequestModel : ReactiveObject, IEquatable<PullRequestModel>
    {
        #region Data Members

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string CompareBranch { get; set; }

        [DataMember]
        public string CompareRepositoryNameWithOwner { get; set; }

        #endregion

        #region IEquatable<PullRequestModel>

        /// <inheritdoc/>
        public bool Equals(PullRequestModel other)
        {
            if (ReferenceEquals(this, other))
                return true;
            // Reference equality is checked first, so reaching here with null means only the
            // argument is null, which is never equal.
            if (ReferenceEquals(other, null))
                return false;
            // Static string.Equals treats two null strings as equal, so models with unset branches
            // still match when the other members agree.
            return Equals(Id, other.Id) &&
                string.Equals(Url, other.Url) &&
                string.Equals(CompareBranch, other.CompareBranch) &&
                string.Equals(CompareRepositoryNameWithOwner, other.CompareRepositoryNameWithOwner);
        }

        #endregion
    }
}
