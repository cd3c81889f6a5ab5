/*
 * Wraps a LibGit2Sharp Commit as a read-only snapshot for history display. The constructor copies
 * the SHA, parsed message, parent SHAs, and author and committer data, and precomputes a friendly
 * date and a tooltip; every later read comes from those fields. Equality and hashing use only the
 * SHA, so two models built from the same commit compare equal. Json.NET attributes hide most
 * properties and expose the SHA and parent SHAs as strings under "sha" and "parentSHAs". Date and
 * ParentCount-style values are read through their own properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using LibGit2Sharp;

namespace GitHub.Models
{
    /// <summary>
    /// This is a Model class for commit (History) handling
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class CommitModel : ICommitModel, IEquatable<CommitModel>
    {
        readonly IEnumerable<Sha> parentShas;
        readonly string author;
        readonly string email;
        readonly CommitMessage message;
        readonly int parentCount;
        readonly Sha sha;
        readonly bool isMergeCommit;
        readonly string friendlyDate;
        readonly DateTimeOffset? authorDate;
        readonly DateTimeOffset? committerDate; // we should usually sort based off committerDate, not authorDate. (authorDate is useful for showing.)
        readonly string toolTip;

        /// <summary>
        /// For JSON deserializer
        /// </summary>
        public CommitModel()
        { }

        public CommitModel(Commit commit, bool isPublished = true)
        {
            Ensure.ArgumentNotNull(commit, "commitModel");
            sha = new Sha(commit.Sha);
            message = new CommitMessage(commit.Message);
            // The parent count is stored on its own so ParentCount does not have to walk the
            // parent list again.
            parentCount = commit.Parents.Count();
            // ToList copies the parent SHAs once, so later reads of ParentShas never go back to
            // commit.Parents.
            parentShas = commit.Parents.Select(p => new Sha(p.Sha)).ToList();
            // This reads ParentCount, so it must run after parentCount is assigned. For example, a
            // commit with 2 parents is a merge, while a root commit with 0 parents and a normal
            // commit with 1 parent are not.
            isMergeCommit = ParentCount > 1;
            IsPublished = isPublished;

            // With no author, both author and friendlyDate become "(unknown)", while email and
            // authorDate stay null.
            if (commit.Author == null)
            {
                // stash commits can lack author signature info
                author = friendlyDate = "(unknown)";
            }
            else
            {
                author = commit.Author.Name;
                email = commit.Author.Email;
                friendlyDate = commit.Author.When.ToFriendlyDate();
                authorDate = commit.Author.When;
            }

            if (commit.Committer != null)
            {
                committerDate = commit.Committer.When;
            }

            // The tooltip reads the Author property, so author must already be set. A missing
            // signature falls back to DateTimeOffset.MinValue. The "g" format gives the culture's
            // short date and time, and "%K" appends the offset.
            if (commit.AuthorIsSameAsCommitter())
            {
                toolTip = String.Format(CultureInfo.CurrentCulture, "By {0} on {1:g} {1:%K}",
                    Author, commit.Author != null ? commit.Author.When : DateTimeOffset.MinValue);
            }
            else
            {
                // This produces a two-line tooltip separated by CRLF. It is used whenever the
                // author and committer are not treated as the same, and a missing committer shows
                // as "(unknown)".
                toolTip = String.Format(CultureInfo.CurrentCulture,
                    "Authored by {0} on {1:g} {1:%K}\r\nCommited by {2} on {3:g} {3:%K}",
                    Author, commit.Author != null ? commit.Author.When : DateTimeOffset.MinValue,
                    commit.Committer != null ? commit.Committer.Name : "(unknown)",
                    commit.Committer != null ? commit.Committer.When : DateTimeOffset.MinValue);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public IEnumerable<Sha> ParentShas
        {
            get { return parentShas; }
        }

        /// <summary>
        /// This is recomputed on every read by projecting each Sha to its full string form.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "parentSHAs")]
        public IEnumerable<string> ParentShaStrings
        {
            get { return ParentShas.Select(x => x.FullSha); }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string Author
        {
            get { return author; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string Email
        {
            get { return email; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public CommitMessage Message
        {
            get { return message; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public int ParentCount
        {
            get { return parentCount; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Sha Sha
        {
            get { return sha; }
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "sha")]
        public string ShaString { get { return this.Sha.FullSha; } }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsMergeCommit
        {
            get { return isMergeCommit; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string FriendlyDate
        {
            get { return friendlyDate; }
        }

        /// <summary>
        /// When the work was originally authored.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DateTimeOffset? AuthorDate
        {
            get { return authorDate; }
        }

        /// <summary>
        /// When the work was committed.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DateTimeOffset? CommitterDate
        {
            get { return committerDate; }
        }


        [Newtonsoft.Json.JsonIgnore]
        /// <summary>
        /// Is this commit pushed to a remote.
        /// (Default to true as we default to showing a commit before its state can be determined.)
        /// </summary>
        public bool IsPublished { get; private set; }

        /// <summary>
        /// A date used for sorting commits. This should be the time when the work was added - NOT when the work was given to other people.
        /// </summary>
        public DateTime Date
        {
            // A missing committer date becomes default(DateTimeOffset), so Date is
            // DateTime.MinValue and such commits sort as the oldest.
            get { return CommitterDate.GetValueOrDefault().UtcDateTime; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string ToolTip
        {
            get { return toolTip; }
        }

        [Newtonsoft.Json.JsonIgnore]
        internal string DebuggerDisplay
        {
            get
            {
                // InvariantCulture keeps the debugger text the same whatever the UI culture is.
                return String.Format(CultureInfo.InvariantCulture, "SHA: {0}, Title: {1}, Author: {2}",
                    this.Sha, Message.Summary, Author);
            }
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a CommitModel, null included, is unequal.
            if (ReferenceEquals(null, obj)) return false;
            var other = obj as CommitModel;
            return other != null && Equals(other);
        }

        public bool Equals(CommitModel other)
        {
            // This compares only the SHAs, using Sha's == operator. The message, author and dates
            // are ignored.
            return other != null && Sha == other.Sha;
        }

        public override int GetHashCode()
        {
            // A model with no Sha, such as one from the parameterless constructor, hashes to 0.
            // This matches Equals, which depends only on Sha.
            return this.Sha == null ? 0 : this.Sha.GetHashCode();
        }
    }
}
