/*
 * Full commit data layered on the identity: parent SHAs, author, message and display strings.
 */
using System;
using System.Collections.Generic;

namespace GitHub.Models
{
    public interface ICommitModel : ICommitIdentity
    {
        IEnumerable<Sha> ParentShas { get; }

        string Author { get; }
        CommitMessage Message { get; }
        string Email { get; }
        string FriendlyDate { get; }
        bool IsMergeCommit { get; }
        bool IsPublished { get; }
        /// <summary>
        /// Both dates are nullable DateTimeOffset values, so either can be absent.
        /// </summary>
        DateTimeOffset? AuthorDate { get; }
        DateTimeOffset? CommitterDate { get; }
        string ToolTip { get; }
    }
}
