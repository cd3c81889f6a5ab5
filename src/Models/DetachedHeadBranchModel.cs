/*
 * Models a checked-out commit that is not on any branch. Every name property reports the literal
 * HEAD, the remote and tracking members report null or false, and only the tip SHA differs between
 * instances. Equality and hashing both rest on that SHA, so two detached heads at the same commit
 * compare equal, while an IBranchModel that is not a DetachedHeadBranchModel never equals one.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using GitHub.Helpers;

namespace GitHub.Models
{
    /// <summary>
    /// Represents the <see cref="IBranchModel"/> when the current head is detached from a branch.
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class DetachedHeadBranchModel : IBranchModel, IEquatable<IBranchModel>
    {
        /// <summary>
        /// Checked by Ensure.ArgumentNotNull before it is stored; DisplayName, TipSha, hashing and
        /// equality all read it.
        /// </summary>
        private readonly Sha tipSha;

        /// <summary>
        /// Initializes a new instance of the <see cref="DetachedHeadBranchModel"/> class.
        /// </summary>
        /// <param name="tipSha">The tip SHA.</param>
        public DetachedHeadBranchModel(Sha tipSha)
        {
            Ensure.ArgumentNotNull(tipSha, "tipSha");

            this.tipSha = tipSha;
        }

        /// <inheritdoc/>
        public string Name
        {
            get { return "HEAD"; }
        }

        /// <inheritdoc/>
        public string CanonicalName
        {
            get { return "HEAD"; }
        }

        /// <inheritdoc/>
        public string RemoteCanonicalName
        {
            get { return null; }
        }

        /// <inheritdoc/>
        public string DisplayName
        {
            // Only the short form of the SHA appears in this text; equality below compares the Sha
            // itself, not this string.
            get { return "Detached head: " + tipSha.ShortSha; }
        }

        /// <inheritdoc/>
        public string RemoteName
        {
            get { return null; }
        }

        /// <inheritdoc/>
        public string ShortName
        {
            get { return "HEAD"; }
        }

        /// <inheritdoc/>
        public bool IsDefaultBranch
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public bool IsTracking
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public ITrackingBranch TrackedBranch
        {
            get { return null; }
        }

        /// <inheritdoc/>
        public Sha TipSha
        {
            get { return tipSha; }
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Built from the full SHA string, matching Equals, which likewise looks only at the
            // tip SHA.
            return tipSha.FullSha.GetHashCode();
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as IBranchModel);
        }

        /// <inheritdoc/>
        public bool Equals(IBranchModel other)
        {
            // A null argument, or an IBranchModel of another kind such as a named branch, becomes
            // null here and is reported unequal.
            var item = other as DetachedHeadBranchModel;

            if (ReferenceEquals(item, null))
                return false;

            if (ReferenceEquals(item, this))
                return true;

            return item.tipSha.Equals(tipSha);
        }

        /// <summary>
        /// Backs the DebuggerDisplay attribute on the class; invariant culture keeps the debugger
        /// text the same under any locale.
        /// </summary>
        private string DebuggerDisplay
        {
            get
            {
                return String.Format(
                    CultureInfo.InvariantCulture,
                    "Detached head: {0}",
                    tipSha.ShortSha);
            }
        }
    }
}
